/*
 * Drives PalNet against stub pal and user32 libraries, with the pens listed in PAL_PENS as name:id
 * pairs. Plugging or unplugging through the stub posts a notification, and the delegates fire only
 * once DispatchMessages pumps the queue on the test's thread. The outcomes are read back through
 * the stubs' query calls.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

// PalNet and the stand-ins keep one pen manager's state per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Calbelia.Pen.Tests
{
    public class PalNetTests
    {
        // The stand-ins' calls for tests (stubs/pal.c, stubs/user32.c), and the host's message loop.
        [DllImport("pal")] static extern int PalStub_Plug(string name, ulong id);
        [DllImport("pal")] static extern int PalStub_Unplug(string name);
        [DllImport("pal")] static extern int PalStub_AutoPowerOffDelay(string name);
        [DllImport("pal")] static extern int PalStub_OpenHandles();
        [DllImport("user32")] static extern int User32Stub_WindowCount();
        [DllImport("user32")] static extern int PeekMessageA(byte[] msg, IntPtr window, uint filterMin, uint filterMax, uint remove);
        [DllImport("user32")] static extern int DispatchMessageA(byte[] msg);

        static PalNet Open(string pens)
        {
            // The variable is set before the PalNet is constructed, which is when the manager
            // populates its pens.
            Environment.SetEnvironmentVariable("PAL_PENS", pens);
            return new PalNet();
        }

        static void DispatchMessages()
        {
            byte[] msg = new byte[64];
            // Passing 1 as remove takes each message off the queue, and the loop runs until the
            // queue is empty. The 64-byte buffer holds a MSG on either pointer size.
            while (PeekMessageA(msg, IntPtr.Zero, 0, 0, 1) != 0)
            {
                DispatchMessageA(msg);
            }
        }

        [Fact]
        public void Round10GivesTheNearestTenWithinZeroToHundred()
        {
            using (PalNet palNet = Open(""))
            {
                Assert.Equal(50, palNet.Round10(47));
                // A value ending in 5 rounds up, and 255 is held at 100.
                Assert.Equal(50, palNet.Round10(45));
                Assert.Equal(40, palNet.Round10(44));
                Assert.Equal(0, palNet.Round10(4));
                Assert.Equal(100, palNet.Round10(96));
                Assert.Equal(100, palNet.Round10(255));
            }
        }

        [Fact]
        public void OpenKnowsThePensPresent()
        {
            using (PalNet palNet = Open("alpha:1,beta:2"))
            {
                // The pens listed are seen as connected without any messages being dispatched.
                Assert.True(palNet.IsConnected());
            }
            using (PalNet palNet = Open(""))
            {
                Assert.False(palNet.IsConnected());
            }
        }

        [Fact]
        public void AutoPowerOffReachesTheFirstConnectedPenOnly()
        {
            using (PalNet palNet = Open("alpha:1,beta:2"))
            {
                palNet.SetAutoPowerOffForFirstConnectedPen(30);
                // alpha is listed first, so only alpha receives the delay.
                Assert.Equal(30, PalStub_AutoPowerOffDelay("alpha"));
                Assert.Equal(0, PalStub_AutoPowerOffDelay("beta"));
            }
        }

        [Fact]
        public void PenEventsReachTheirDelegates()
        {
            using (PalNet palNet = Open("alpha:1,beta:2"))
            {
                int disconnected = 0, reconnected = 0, added = 0;
                palNet.m_onPenDisconnect = () => disconnected++;
                palNet.m_onPenReconnect = () => reconnected++;
                palNet.m_onNewPen = () => added++;

                PalStub_Unplug("alpha");
                // alpha's removal has not been dispatched yet, so the delay is set before the
                // manager knows, and it does not land on alpha.
                palNet.SetAutoPowerOffForFirstConnectedPen(20);
                Assert.Equal(0, PalStub_AutoPowerOffDelay("alpha"));
                DispatchMessages();
                Assert.Equal(1, disconnected);
                palNet.SetAutoPowerOffForFirstConnectedPen(40);
                Assert.Equal(40, PalStub_AutoPowerOffDelay("beta"));

                // The same id 1 makes this a reconnect, not an addition.
                PalStub_Plug("alpha", 1);
                DispatchMessages();
                Assert.Equal(1, reconnected);
                Assert.Equal(0, added);

                // The new id 3 adds a pen.
                PalStub_Plug("gamma", 3);
                DispatchMessages();
                Assert.Equal(1, added);

                PalStub_Unplug("alpha");
                PalStub_Unplug("beta");
                PalStub_Unplug("gamma");
                DispatchMessages();
                // The earlier removal plus these three make 4, and with no open pen, the delay of
                // 50 reaches no pen.
                Assert.Equal(4, disconnected);
                Assert.False(palNet.IsConnected());
                palNet.SetAutoPowerOffForFirstConnectedPen(50);
                Assert.Equal(0, PalStub_AutoPowerOffDelay("alpha"));
                Assert.Equal(40, PalStub_AutoPowerOffDelay("beta"));
            }
        }

        [Fact]
        public void DisposeReleasesEveryHandleAndTheWindow()
        {
            PalNet palNet = Open("alpha:1,beta:2");
            PalStub_Unplug("alpha");
            // Replugging alpha makes the reconnect path replace its handle before Dispose has to
            // release everything.
            PalStub_Plug("alpha", 1);
            DispatchMessages();
            palNet.Dispose();
            Assert.Equal(0, PalStub_OpenHandles());
            Assert.Equal(0, User32Stub_WindowCount());
        }
    }
}

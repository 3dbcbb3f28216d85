/*
 * Wraps a native pen manager and its event notifier behind a disposable managed object. The
 * constructor builds the notifier in natively allocated memory, creates it against the DLL
 * instance, builds the manager on top of it, then drains pending window messages. Later calls
 * query the manager for open pens, and Dispose frees the manager before the notifier.
 */
using System;
using System.Runtime.InteropServices;

namespace Calbelia.Pen
{
    public delegate void PenEventHandler();
    
    public unsafe partial class PalNet : System.IDisposable
    {
        public PenEventHandler m_onPenReconnect;
        public PenEventHandler m_onPenDisconnect;
        public PenEventHandler m_onNewPen;
        /// <summary>
        /// Points at the most recently constructed instance; Dispose does not clear it.
        /// </summary>
        public static PalNet m_ptrPalNet;

        private LManager* m_pPenManager;
        private pal.CEventNotifier* m_notifier;

        public PalNet()
        {
            m_ptrPalNet = this;
            m_notifier = Module.NotifierConstruct((pal.CEventNotifier*)Module.@new((uint)sizeof(pal.CEventNotifier)));
            Module.NotifierCreate(m_notifier, Module.DllInstance);
            m_pPenManager = Module.ManagerConstruct((LManager*)Module.@new((uint)sizeof(LManager)), m_notifier);

            tagMSG msg;
            // The notifier's first int is used as the window handle; the remove flag empties the
            // queue, so the loop ends once nothing is pending.
            while(Module.PeekMessageA(&msg, (HWND__*)*(int*)m_notifier, 0, 0, 1) != 0)
            {
                Module.DispatchMessageA(&msg);
            }
        }

        public void Dispose()
        {
            // The null checks make repeated Dispose calls harmless.
            if(null != m_pPenManager)
            {
                Module.ManagerDelete(m_pPenManager);
                m_pPenManager = null;
            }
            if(null != m_notifier)
            {
                Module.NotifierDelete(m_notifier, 1);
                m_notifier = null;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsConnected()
        {
            if(Module.ManagerOpenPenCount(m_pPenManager) == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Does nothing when no pen is open; a negative value wraps, so -1 becomes 65535.
        /// </summary>
        public void SetAutoPowerOffForFirstConnectedPen(short autoPowerOff)
        {
            LPen* pPen = Module.ManagerFirstOpenPen(m_pPenManager);
            
            if(null != pPen)
            {
                Module.PenSetAutoPowerOffDelay((pal.CPen*)pPen, (ushort)autoPowerOff);
                // Blocks the caller for half a second after each change.
                Module.Sleep(500);
            }
        }

        /// <summary>
        /// Rounds half up to a multiple of ten, capped at 100: 44 gives 40, 45 gives 50, 95 gives
        /// 100.
        /// </summary>
        public byte Round10(byte val)
        {
            if(val >= 100)
            {
                return 100;
            }
            if(val <= 0)
            {
                return 0;
            }
            
            if(val % 10 >= 5)
            {
                val = (byte)(val/10 + 1);
            }
            else
            {
                val = (byte)(val/10);
            }
            return (byte)(val*10);
        }
    }
}

using System;

namespace Calbelia.Pen.Example
{
    // A client app's part with PalNet: opens the pen manager, prints its pens' events, sets the
    // first connected pen's auto power off delay and rounds a value to the nearest ten.
    public static class Program
    {
        public static int Main(string[] args)
        {
            if(args.Length != 2)
            {
                Console.Error.WriteLine("usage: PalNet.Example.exe <auto power off delay> <value to round>");
                return 2;
            }
            using(PalNet palNet = new PalNet())
            {
                palNet.m_onNewPen = () => Console.WriteLine("a new pen arrived");
                palNet.m_onPenDisconnect = () => Console.WriteLine("a pen went away");
                palNet.m_onPenReconnect = () => Console.WriteLine("a pen came back");
                Console.WriteLine(palNet.IsConnected() ? "a pen is connected" : "no pen is connected");
                palNet.SetAutoPowerOffForFirstConnectedPen(short.Parse(args[0]));
                Console.WriteLine("Round10({0}) = {1}", args[1], palNet.Round10(byte.Parse(args[1])));
            }
            return 0;
        }
    }
}

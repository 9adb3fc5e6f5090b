// Stand-in for the RenriVio planning service: runs it from the command line until Ctrl+C.
using System;
using System.Threading;

namespace RenriVioServer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: mono RenriVioServer.exe PORT DATAFILE.json");
                return 2;
            }
            using (var service = new RenriVioService(port, args[1]))
            {
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                service.Start();
                Console.WriteLine("RenriVio stand-in listening on " + service.BaseUrl);
                stop.WaitOne();
            }
            return 0;
        }
    }
}

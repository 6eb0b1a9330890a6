// Stand-in for the NXT node and the wallet maker's payment service: a console program serving both
// until it is stopped (Ctrl+C or a signal). Usage: dotnet run --project stubs/nxt [-- --port 7876] [--genesis FILE]
using System;
using System.Threading;

namespace nxt
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 7876;
            string genesis = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length)
                    port = int.Parse(args[++i]);
                else if (args[i] == "--genesis" && i + 1 < args.Length)
                    genesis = args[++i];
                else
                {
                    Console.Error.WriteLine("usage: nxt [--port PORT] [--genesis FILE]");
                    return 2;
                }
            }
            using (var server = new NodeServer(port, genesis))
            {
                Console.WriteLine("NXT stand-in node listening on " + server.Url + "/nxt (and http://localhost:" + server.Port + "/nxt)");
                Console.WriteLine("payment stand-in on " + server.Url + "/payment");
                var stop = new ManualResetEventSlim(); // stdin is never read: runs until killed
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
                stop.Wait();
            }
            return 0;
        }
    }
}

// Stand-in for the sync server and relay service process: parses the command line and runs SyncServer.
using System;
using System.Collections.Generic;
using System.Threading;

namespace SyncServerStub
{
    public static class Program
    {
        private const string Usage = "usage: --port N --data DIR --key GLOBALKEY --account PROJECT:USER:PASSWORD [--account ...] [--machine-id ID]";

        public static int Main(string[] args)
        {
            int port = -1;
            string data = null;
            string key = null;
            string machineId = null;
            List<string> accounts = new List<string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--data": data = args[i + 1]; break;
                    case "--key": key = args[i + 1]; break;
                    case "--account": accounts.Add(args[i + 1]); break;
                    case "--machine-id": machineId = args[i + 1]; break;
                    default: Console.Error.WriteLine(Usage); return 2;
                }
            }
            if (args.Length % 2 != 0 || port < 0 || data == null || key == null || accounts.Count == 0)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            SyncServer server = new SyncServer(data, key, accounts, machineId);
            server.Start(port);
            Console.WriteLine("server: listening on port " + server.Port + (machineId != null ? ", relay for " + machineId : ""));

            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
            stop.WaitOne();
            server.Stop();
            return 0;
        }
    }
}

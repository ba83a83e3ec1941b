// Stand-in for SQL Server. It speaks the TDS protocol that SqlClient uses on 127.0.0.1 and runs
// the SQL on SQLite. Settings: --port (or SQLSERVER_STANDIN_PORT, default 14330), --database (an
// SQLite file; a new temporary one when not given) and --script (files of batches split by GO,
// run at start; may be given more than once). It prints "listening on 127.0.0.1:<port>" when
// ready.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = int.Parse(Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_PORT") ?? "14330");
            string database = null;
            List<string> scripts = new List<string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--database": database = args[i + 1]; break;
                    case "--script": scripts.Add(args[i + 1]); break;
                    default:
                        Console.Error.WriteLine("unknown setting " + args[i]);
                        return 2;
                }
            }
            if (database == null)
            {
                database = Path.Combine(Path.GetTempPath(), "sqlserver-standin-" + Guid.NewGuid().ToString("N") + ".db");
            }

            Engine engine = new Engine(database);
            foreach (string script in scripts)
            {
                engine.RunScript(File.ReadAllText(script));
            }

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new Session(client, engine).Run()) { IsBackground = true }.Start();
            }
        }
    }
}

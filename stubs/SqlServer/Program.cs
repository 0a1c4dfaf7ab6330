// Stand-in for SQL Server: serves the TDS stand-in on 127.0.0.1 over a SQLite file (--port N --db FILE [--script SCRIPT.sql]).
using System;
using System.IO;
using System.Threading;

namespace QuameNex.Stubs.SqlServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 1433; string db = null, script = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--db") db = args[i + 1];
                else if (args[i] == "--script") script = args[i + 1];
            }
            if (db == null) { Console.Error.WriteLine("usage: --port N --db FILE [--script SCRIPT.sql]"); return 2; }
            if (script != null)
            {
                File.Delete(db);
                TSqlEngine.LoadScript(db, File.ReadAllText(script));
            }
            var server = new TdsServer(db, port);
            server.Start();
            Console.WriteLine("listening on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}

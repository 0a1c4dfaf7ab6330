/*
 * Sets up one database for the whole test run: the first Start call loads the solution's SQL
 * script into a new file under the temp folder, starts a TdsServer on it and points the global
 * connection that the Bll classes use at it. Later calls return at once, and the lock keeps two
 * first calls from racing.
 */
using System;
using System.IO;
using System.Text;
using QuameNex.Common.Data;
using QuameNex.Stubs.SqlServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuameNex.Tests
{
    /// <summary>Starts the SQL Server stand-in once, on a fresh database loaded from the project's script, and points DataBaseCom._db at it.</summary>
    public static class TestDb
    {
        static readonly object Lock = new object();
        static TdsServer _server;

        public static string Root
        {
            get
            {
                var dir = AppContext.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "QuameNex.sln"))) dir = Path.GetDirectoryName(dir);
                return dir;
            }
        }

        public static void Start()
        {
            lock (Lock)
            {
                if (_server != null) return;
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                string db = Path.Combine(Path.GetTempPath(), "quamenex-test-" + Guid.NewGuid().ToString("N") + ".db");
                TSqlEngine.LoadScript(db, File.ReadAllText(Path.Combine(Root, "QuameNex.Dal", "db", "QuameNex.sql")));
                // Port 0 is passed, and the connection string reads the Port property that the
                // server then reports.
                _server = new TdsServer(db, 0);
                _server.Start();
                DataBaseCom._db = new SqlServerDatabase(string.Format("Data Source=127.0.0.1,{0};Initial Catalog=QuameNex;User ID=sa;Password=x;Encrypt=False;TrustServerCertificate=True", _server.Port));
            }
        }
    }
}

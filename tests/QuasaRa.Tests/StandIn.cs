using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using QuasaRa.Stubs;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace QuasaRa.Tests
{
    // Starts the SQL Server stand-in once, on a free loopback port, and points the library at it
    public static class StandIn
    {
        private static SqlServerStandIn server;

        public static void Start()
        {
            if (server == null)
            {
                server = new SqlServerStandIn(0, Path.Combine(Path.GetTempPath(), "quasara-tests-" + Guid.NewGuid() + ".db"));
                Sql_Connection_.ConnectionString = "Data Source=127.0.0.1," + server.Port + ";User ID=sa;Password=stand-in;";
            }
            Sql_Connection_.KEY = "tests' key";
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}

// Stand-in for SQL Server for this project's tests and start: a TDS server on 127.0.0.1:1433 that
// hands what it receives to PostgreSQL. Usage: mono SqlServerStandIn.exe [pgconnstring] [port]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Npgsql;

namespace SqlServerStandIn
{
    static class Program
    {
        const string DefaultPg = "Host=127.0.0.1;Port=5432;Database=zentara;Username=zentara;Password=zentara";

        static int Main(string[] args)
        {
            var pg = args.Length > 0 ? args[0] : DefaultPg;
            var port = args.Length > 1 ? int.Parse(args[1]) : 1433;
            try
            {
                RunSetup(pg);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("SQL Server stand-in: setup on PostgreSQL failed: " + e.Message);
                return 1;
            }
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                client.NoDelay = true;
                var session = new Session(client, pg);
                new Thread(session.Run) { IsBackground = true }.Start();
            }
        }

        /// <summary>Creates the compat functions and operators (setup.sql next to the program).</summary>
        static void RunSetup(string pg)
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "setup.sql");
            using (var conn = new NpgsqlConnection(pg))
            {
                conn.Open();
                using (var cmd = new NpgsqlCommand(File.ReadAllText(path), conn)) cmd.ExecuteNonQuery();
            }
        }
    }
}

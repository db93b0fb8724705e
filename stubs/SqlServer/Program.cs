// Stand-in for SQL Server: listens on 127.0.0.1, speaks to SqlClient the part of TDS that the SQL
// helpers use (prelogin without encryption, login, SQL batches, sp_executesql, transactions) and
// hands every statement to SQLite. Each database named at login is one SQLite database, shared by
// all connections and kept for as long as the stand-in runs.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 14330;
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                var session = new Session(client.GetStream());
                new Thread(() =>
                {
                    try { session.Run(); }
                    catch (Exception ex) when (ex is IOException || ex is EndOfStreamException) { }
                    finally { session.Dispose(); client.Close(); }
                }) { IsBackground = true }.Start();
            }
        }
    }
}

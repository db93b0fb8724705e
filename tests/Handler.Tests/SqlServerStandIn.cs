/*
 * Launches a stub server process and blocks until it accepts TCP connections, then kills it on
 * disposal. xUnit creates one instance for the "sqlserver" collection and shares it across every
 * test class in that collection. Checkout.Folder finds the stub's build output by climbing parent
 * directories from the test binaries.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Handler.Tests
{
    /// <summary>Starts the SQL Server stand-in (stubs/SqlServer, built with the tests) on 127.0.0.1:14330 and stops it after.</summary>
    public sealed class SqlServerStandIn : IDisposable
    {
        /// <summary>
        /// The stub receives this port as its only command-line argument, and the readiness probe
        /// connects to the same port.
        /// </summary>
        const int Port = 14330;
        readonly Process process;

        public SqlServerStandIn()
        {
            // Searches every subfolder of the bin tree and picks the most recently written
            // SqlServer.dll; First throws if no build is found.
            string server = Directory.GetFiles(Checkout.Folder("stubs", "SqlServer", "bin"), "SqlServer.dll", SearchOption.AllDirectories)
                .OrderByDescending(File.GetLastWriteTimeUtc).First();
            process = Process.Start(new ProcessStartInfo("dotnet", "\"" + server + "\" " + Port) { UseShellExecute = false, RedirectStandardOutput = true });
            // Polls up to 100 times with a 100 ms pause, about ten seconds in all, and returns on
            // the first successful connection. The probe connection is closed straight away.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port)) return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("the SQL Server stand-in did not start");
        }

        public void Dispose()
        {
            // Waiting after Kill ensures the process has exited by the time Dispose returns.
            process.Kill();
            process.WaitForExit();
        }
    }

    internal static class Checkout
    {
        /// <summary>A folder of this checkout, found upwards from the tests' bin folder.</summary>
        public static string Folder(params string[] parts)
        {
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Moves up one parent per pass. If no ancestor contains the path, Parent becomes null
            // and the next FullName access throws NullReferenceException.
            while (!Directory.Exists(Path.Combine(folder.FullName, Path.Combine(parts))))
            {
                folder = folder.Parent;
            }
            return Path.Combine(folder.FullName, Path.Combine(parts));
        }
    }

    /// <summary>
    /// Classes marked [Collection("sqlserver")] share one SqlServerStandIn, built before their
    /// first test and disposed after their last.
    /// </summary>
    [CollectionDefinition("sqlserver")]
    public class SqlServerCollection : ICollectionFixture<SqlServerStandIn>
    {
    }
}

// Starts the SQL Server stand-in (stubs/SqlServer, built by build.sh) on a free port and stops it.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using beltavia.MsCrm.Core.Settings;
using Xunit;

namespace beltavia.Tests.Sql
{
    /// <summary>
    /// Starts the SQL server program from the stubs directory on a free port for the "SqlServer"
    /// collection, and stops it on Dispose.
    /// </summary>
    public sealed class SqlServerFixture : IDisposable
    {
        private readonly Process _server = new Process();

        /// <summary>Organization "Test": databases Test_beltavia and Test_MSCRM of stubs/SqlServer/SqlServer.data.</summary>
        public readonly SQLLoginSettings Settings;

        public SqlServerFixture()
        {
            // Walks up from the test binaries until it reaches the folder that contains stubs.
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            // Port 0 lets the OS pick a free port. The listener is stopped again so the server
            // program can bind to that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var ready = new ManualResetEventSlim();
            _server.StartInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "stubs/SqlServer/bin/Debug/net48/SqlServer.exe") + "\" " + port)
                { UseShellExecute = false, RedirectStandardOutput = true };
            // Any first output line is taken as the signal that the server is ready.
            _server.OutputDataReceived += (s, e) => ready.Set();
            _server.Start();
            _server.BeginOutputReadLine();
            // Waits up to 30 seconds for that line.
            if (!ready.Wait(30000)) throw new TimeoutException("SQL Server stand-in did not start");
            // "host,port" is the SQL Server form for giving an explicit port.
            Settings = new SQLLoginSettings("Test", "127.0.0.1," + port, "Test_MSCRM", "SQL", "", "beltavia", "Secret1");
        }

        public void Dispose()
        {
            // WaitForExit after Kill makes sure the process is gone before its handle is released.
            _server.Kill();
            _server.WaitForExit();
            _server.Dispose();
        }
    }

    /// <summary>
    /// Every class in the "SqlServer" collection shares this one fixture, and those classes do not
    /// run in parallel.
    /// </summary>
    [CollectionDefinition("SqlServer")]
    public class SqlServerCollection : ICollectionFixture<SqlServerFixture> { }
}

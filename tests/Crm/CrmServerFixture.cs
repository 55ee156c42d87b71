using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using beltavia.MsCrm.Core;
using beltavia.MsCrm.Core.Settings;
using beltavia.MsCrm.MsCrmInterop;
using Xunit;

namespace beltavia.Tests.Crm
{
    // Starts the CRM 4.0 server stand-in (stubs/CrmServer) on a free port and an organization context on it;
    // its address-checker endpoint checks against the sample data (stubs/native/data). Shared by the
    // collection "CrmServer" (or taken as a class fixture).
    public sealed class CrmServerFixture : IDisposable
    {
        private readonly Process _server;
        private readonly string _config;
        public readonly CacheObjectsSetOrganization Org;
        /// <summary>Base URL of both services (CRMLogin @MSCRMServer, @MSCRMServices).</summary>
        public readonly string Url;

        // Starts the stand-in on a free port; its address-checker endpoint uses the given QAC.ini.
        public static Process Start(string qacIni, out int port)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var start = new ProcessStartInfo("mono", "CrmServer.exe " + port + " " + qacIni)
                { WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory, UseShellExecute = false, RedirectStandardOutput = true };
            start.EnvironmentVariables["windir"] = Path.GetDirectoryName(qacIni);
            Process server = Process.Start(start);
            server.StandardOutput.ReadLine();
            return server;
        }

        public CrmServerFixture()
        {
            int port;
            _server = Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "QAC.ini"), out port);
            _config = Path.Combine(Path.GetTempPath(), "crm" + port + ".config");
            string url = Url = "http://127.0.0.1:" + port + "/";
            File.WriteAllText(_config, "<configuration><org Name='org'><CRMSettings><CRMLogin User='admin' Password='' Domain='crm' " +
                                      "MSCRMServer='" + url + "' MSCRMServices='" + url + "'/></CRMSettings></org></configuration>");
            Org = new CacheObjectsSetOrganization(MsCrmOrganizationNameManager.Get("org", new CRMConfigFile(_config)), _config, true, null);
        }

        public void Dispose()
        {
            _server.Kill();
            File.Delete(_config);
        }
    }

    [CollectionDefinition("CrmServer")]
    public class CrmServerCollection : ICollectionFixture<CrmServerFixture> { }
}

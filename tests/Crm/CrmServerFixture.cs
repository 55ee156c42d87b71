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

        public CrmServerFixture()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string dir = AppDomain.CurrentDomain.BaseDirectory, data = Path.Combine(dir, "data");
            var start = new ProcessStartInfo("mono", "CrmServer.exe " + port + " " + Path.Combine(data, "QAC.ini"))
                { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true };
            start.EnvironmentVariables["windir"] = data;
            _server = Process.Start(start);
            _server.StandardOutput.ReadLine();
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

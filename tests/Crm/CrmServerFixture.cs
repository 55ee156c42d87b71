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
    // one for every test class of the collection "CrmServer".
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
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            _server = Process.Start(new ProcessStartInfo("mono", "CrmServer.exe " + port)
                { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true });
            _server.StandardOutput.ReadLine();
            _config = Path.Combine(Path.GetTempPath(), "crm" + port + ".config");
            Url = "http://127.0.0.1:" + port + "/";
            File.WriteAllText(_config, "<configuration><org Name='org'><CRMSettings><CRMLogin User='admin' Password='' Domain='crm' " +
                                      "MSCRMServer='" + Url + "' MSCRMServices='" + Url + "'/></CRMSettings></org></configuration>");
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

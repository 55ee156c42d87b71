/*
 * Tests reading, writing and resolving organization settings from XML configuration. Org builds a
 * body with a qDefaults block, a global CRMSettings and one Org element whose own CRMSettings
 * holds the CRM and SQL logins. File parses such a body from text, while TestEnv.Config writes it
 * to %windir%\beltavia.config for code that locates the file itself. The cases cover fallbacks for
 * bad values, SQL connection strings, module switches, per-organization logins,
 * code-page-preserving saves, reloads, error codes, and finding an organization by element name,
 * display name or web request.
 */
using System;
using System.IO;
using System.Linq;
using beltavia.MsCrm.Core;
using beltavia.MsCrm.Core.Settings;
using Xunit;

namespace beltavia.Tests.Core
{
    public class SettingsTests
    {
        /// <summary>
        /// Passwords are stored encoded in the config, so the settings under test must decode them
        /// back to pw.
        /// </summary>
        static readonly string Pw = Encoder.EncodeStr("pw");

        /// <summary>
        /// sql replaces the SQLLogin authentication attributes and pooling sets the global
        /// SQLPooling. The Org element carries non-numeric values and a space-padded License path
        /// so that the fallbacks can be checked.
        /// </summary>
        static string Org(string inner, string sql = "AuthMode='sql' User='sa'", string pooling = "false")
        {
            return "<qDefaults><CRMSettings CRMServer='http://127.0.0.1:5555'/></qDefaults>"
                + "<CRMSettings SQLPooling='" + pooling + "'/>"
                + "<Org Name='Org Display' License=' lic.txt '>"
                + "<CRMSettings ProcessDeactivatedRecords='YES' CashingInterval='abc' BulkSizeForSQL='x'>"
                + "<CRMLogin User='u' Password='" + Pw + "' MSCRMServices='http://127.0.0.1:5555/svc'/>"
                + "<SQLLogin Server='127.0.0.1' MSCRMDatabase='Org_MSCRM' Password='" + Pw + "' " + sql + "/>"
                + "</CRMSettings>" + inner + "</Org>";
        }

        static CRMConfigFile File(string body) => new CRMConfigFile("<configuration>" + body + "</configuration>", false);

        [Fact]
        public void CrmSettingsAreReadFromWindirConfig()
        {
            TestEnv.Config(Org("<GridSettings qResultEntityTypeCode='9999'/>"));
            // With null, SettingsManager finds the file through windir, which TestEnv.Config has
            // just set. The discovery URL is taken from qDefaults, the License path is trimmed,
            // and YES counts as true.
            CRMSettings s = new SettingsManager(null, "Org").CrmSettings;

            // bad numbers fall back to 5 and 100, a grid code below 10000 is ignored, the services URL gets its '/'
            Assert.Equal("Org Display|http://127.0.0.1:5555|lic.txt|True|5|100|-1|pw|http://127.0.0.1:5555/svc/", string.Join("|",
                s.OrganizationDisplayName, s.DiscoveryServerUrl, s.LicensePath, s.ProcessDeactivatedRecords, s.CashingInterval,
                s.BulkSizeForSQL, s.GridSettings.QResultEntityTypeCode, s.CRMLogin.Password, s.CRMLogin.ServicesServer));
        }

        /// <summary>
        /// With SQL authentication the string ends with the user, the decoded password and
        /// Pooling=False from the global setting. With Windows authentication it ends with
        /// Integrated Security=SSPI. The second connection string uses the catalog Org_beltavia.
        /// </summary>
        [Theory]
        [InlineData("AuthMode='sql' User='sa'", "false", "User Id=sa;Password=pw;Pooling=False")]
        [InlineData("AuthMode='Windows' Pooling='yes'", "false", "Integrated Security=SSPI")]
        public void SqlConnectionStringFollowsAuthModeAndPooling(string sql, string globalPooling, string tail)
        {
            SQLLoginSettings s = new CRMSettings("Org", File(Org("", sql, globalPooling))).SQLLogin;
            Assert.EndsWith("Initial Catalog=Org_MSCRM;Connect Timeout=600;" + tail, s.GetCRMConnString());
            Assert.Contains("Initial Catalog=Org_beltavia;", s.GetQConnString());
        }

        [Fact]
        public void BrokenSqlSectionIsSwallowedAndKeepsPooling()
        {
            // This SQLLogin lacks the database and credentials, yet the constructor does not
            // throw, pooling stays on, and the catalog is still built from the organization name
            // as Org_beltavia.
            SQLLoginSettings s = new SQLLoginSettings("Org", File("<Org><CRMSettings><SQLLogin Server='127.0.0.1'/></CRMSettings></Org>"));
            Assert.True(s.PoolingEnabled);
            Assert.Equal("Org_beltavia", s.QInitialCatalog);
        }

        /// <summary>
        /// In the first row TS has no section and stays off, while DC is on because PHSettings is
        /// present. In the second row DisableModule='on' on ACSettings and PHSettings turns AC and
        /// DC off.
        /// </summary>
        [Theory]
        [InlineData("<ACSettings/><BPSettings/><PHSettings/>", "AC BP DC")]
        [InlineData("<ACSettings DisableModule='on'/><TSSettings/><BPSettings DisableModule='on'/><PHSettings DisableModule='on'/>", "TS BP")]
        public void ModulesAreOnlyEnabledByTheirSection(string sections, string enabled)
        {
            QATSettings s = new QATSettings("Org", new CRMSettings("Org", File(Org(sections + "<CountryList>DEU AUT</CountryList>"))));
            string got = (s.AC.Enabled ? "AC " : "") + (s.TS.Enabled ? "TS " : "") + (s.BP.Enabled ? "BP " : "") + (s.DC.Enabled ? "DC" : "");
            Assert.Equal(enabled, got.Trim());
            // The CountryList text is split at spaces.
            Assert.Equal(new[] { "DEU", "AUT" }, s.CountryList);
        }

        [Fact]
        public void EachOrganizationKeepsItsOwnLogin()
        {
            // Two organizations in one file each get their own CRMLogin, and each services URL
            // gains a trailing slash.
            CRMConfigFile f = File("<A><CRMSettings><CRMLogin User='a' MSCRMServices='http://127.0.0.1/a'/></CRMSettings></A>"
                + "<B><CRMSettings><CRMLogin User='b' MSCRMServices='http://127.0.0.1/b'/></CRMSettings></B>");
            CRMSettings a = new SettingsManager(f, "A").CrmSettings, b = new SettingsManager(f, "B").CrmSettings;
            Assert.Equal("a http://127.0.0.1/a/ b http://127.0.0.1/b/",
                string.Join(" ", a.CRMLogin.User, a.CRMLogin.ServicesServer, b.CRMLogin.User, b.CRMLogin.ServicesServer));
        }

        [Fact]
        public void SavedFilesKeepTheirCodePage()
        {
            string path = Path.Combine(TestEnv.NewDir(), "c.config");
            // Code page 1252 stores each umlaut as a single byte. The test expects Müller and
            // Zürich to read back unchanged after a settings update and a plain save.
            System.IO.File.WriteAllText(path, "<configuration><Org Name='Müller'/></configuration>", System.Text.Encoding.GetEncoding(1252));
            QCrmSettingsFile s = new QCrmSettingsFile(path, true, false);
            s.SetSingleAttribute("Org", "City", "Zürich", true);
            s.Update();
            new CRMConfigFile(path).Save();
            CRMConfigFile r = new CRMConfigFile(path);
            Assert.Equal("Müller Zürich", r.GetValue("Org", "Name") + " " + r.GetValue("Org", "City"));
        }

        [Fact]
        public void SettingsManagerRefusesEmptyOrganization() =>
            Assert.Throws<QCrmArgumentException>(() => new SettingsManager(File(""), ""));

        [Fact]
        public void SettingsFileReadsWritesAndReloads()
        {
            TestEnv.Config("<Org Name='N'><LogSettings Level='1'/></Org>");
            // By the time the second file object has been read, the first one has raised Reloaded
            // exactly once.
            QCrmSettingsFile f = new QCrmSettingsFile(true, false);
            int reloads = 0;
            f.Reloaded += (s, e) => reloads++;

            f.SetSingleAttribute("Org/LogSettings", "Folder", "c:\\logs", true);
            f.Update();

            QCrmSettingsFile r = new QCrmSettingsFile(true);
            Assert.Equal(1, reloads);
            Assert.Equal("c:\\logs", r.GetSingleAttribute("Org/LogSettings", "Folder"));
            // A missing node gives an empty string, and LogSettings now holds two attributes,
            // Level and Folder.
            Assert.Equal("", r.GetSingleAttribute("Org/Missing", "Folder"));
            Assert.Equal(2, r.GetAttributes("Org/LogSettings").Count);
            Assert.Equal(259u, Assert.Throws<QCrmException>(() => r.SetInnerText("Org", "x")).ErrorCode);

            // a failed reload keeps the settings read before
            System.IO.File.WriteAllText(r.FullPath, "<configuration>");
            // The unclosed root makes Reload fail with 514.
            Assert.Equal(514u, Assert.Throws<QCrmException>(() => r.Reload()).ErrorCode);
            Assert.Equal("c:\\logs", r.GetSingleAttribute("Org/LogSettings", "Folder"));
        }

        [Fact]
        public void LogSettingsUpdateCreatesTheOrganizationNode()
        {
            TestEnv.Config("<Org Name='N'/>");
            QCrmSettingsFile f = new QCrmSettingsFile(true, false);
            // Update on QCrmLogSettings adds the missing New node and its values to the file
            // object. The file's own Update then saves them, and a fresh file object reads back
            // True, the folder and level 2.
            new QCrmLogSettings(f, "New") { Enabled = true, Folder = "c:\\logs", Level = 2 }.Update();
            f.Update();
            QCrmLogSettings r = new QCrmLogSettings(new QCrmSettingsFile(true), "New");
            Assert.Equal("True c:\\logs 2", r.Enabled + " " + r.Folder + " " + r.Level);
        }

        /// <summary>
        /// A missing file gives 513 and malformed XML 514. A well-formed file gives 258 when loaded
        /// and 259 when not loaded.
        /// </summary>
        [Theory]
        [InlineData(null, true, 513u)]
        [InlineData("<configuration>", true, 514u)]
        [InlineData("<configuration><Org/></configuration>", true, 258u)]
        [InlineData("<configuration><Org/></configuration>", false, 259u)]
        public void SettingsFileErrors(string text, bool load, uint code)
        {
            string path = text == null ? Path.Combine(TestEnv.NewDir(), "x.config") : TestEnv.File("x.config", text);
            Assert.Equal(code, Assert.Throws<QCrmException>(() => new QCrmSettingsFile(path, load, false).SetSingleAttribute("Org", "A", "v", false)).ErrorCode);
        }

        [Theory]
        [InlineData("Org", "Org Display (Org)")]
        [InlineData("Org Display", "Org Display (Org)")]
        [InlineData("NoName", "QCrmConfigurationException")]
        [InlineData("O'Org", "QCrmException")]
        public void OrganizationIsResolvedByElementOrName(string name, string expected)
        {
            // Org is found either by its element name or by its Name attribute, and it prints as
            // the display name followed by the internal name in brackets. NoName has no Name
            // attribute and raises QCrmConfigurationException, and a name containing an apostrophe
            // raises QCrmException.
            CRMConfigFile f = File("<Org Name='Org Display'/><NoName/><O2 Name=\"O'Org\"/>");
            string got;
            try { got = MsCrmOrganizationNameManager.Get(name, f).ToString(); } catch (Exception e) { got = e.GetType().Name; }
            Assert.Equal(expected, got);
        }

        [Fact]
        public void OrganizationsAreTheElementsBesideDefaults() =>
            Assert.Equal(new[] { "Org" }, File("<!-- note --><qDefaults/><Org/>").GetOrganizations().Select(n => n.Name));

        /// <summary>
        /// With an OrgName query value the organization comes from the query. Without one, it comes
        /// from the Org segment of the URL path.
        /// </summary>
        [Theory]
        [InlineData("http://127.0.0.1/x/page.aspx", "OrgName=Org")]
        [InlineData("http://127.0.0.1/Org/page.aspx", "")]
        public void OrganizationFromRequest(string url, string query)
        {
            TestEnv.Config("<Org Name='Org Display'/>");
            var request = new System.Web.HttpRequest("", url, query);
            Assert.Equal("Org", MsCrmOrganizationNameManager.Get(request).InternalName);
            Assert.True(MsCrmOrganizationNameManager.Get(request, out MsCrmOrgName name));
            Assert.Equal("Org Display", name.DisplayName);
        }
    }
}

/*
 * Tests AcModule, DcModule and TsModule against the ini files found under %windir%, and the
 * address checker in web-service mode against the CRM fixture's server. Each test points %windir%
 * at a folder first, because the modules look up their ini files there. The Native collection
 * keeps these tests from running at the same time as others that change %windir% or the engines.
 * Login is built once, as the organization cache builds it, and passed to every Initialize call. A
 * refused licence leaves a module uninitialized; a missing ini or a false fourth argument leaves
 * it initialized but disabled.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using beltavia.garmebex;
using beltavia.garmebex.AC;
using beltavia.MsCrm.Core;
using beltavia.MsCrm.QLibInterop;
using beltavia.Tests.Core;
using beltavia.Tests.Crm;
using Xunit;

namespace beltavia.Tests.Modules
{
    // The engines and %windir% are process-wide.
    [Collection("Native")]
    public class ModuleTests : IClassFixture<CrmServerFixture>
    {
        /// <summary>
        /// With this folder as %windir%, the modules reach their engines, which refuse the licence.
        /// </summary>
        static readonly string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
        readonly string _url;

        public ModuleTests(CrmServerFixture crm)
        {
            _url = crm.Url;
        }

        // As CacheObjectsSetOrganization.QServerLoginData builds it.
        static readonly string Login = new QServerMsCrmLoginRequest("beltavia.lic", "<license/>")
            { CrmSdkServicePath = "http://127.0.0.1/MSCrmServices/2007/CrmService.asmx", ClientFlag1 = "", OrgDispName = "Org", OrgName = "org" };

        /// <summary>
        /// QAC.ini gives an AcModule, QPH.ini a DcModule, and any other name a TsModule.
        /// </summary>
        static ModuleBase Module(string ini)
        {
            return ini == "QAC.ini" ? new AcModule() : ini == "QPH.ini" ? (ModuleBase)new DcModule("org") : new TsModule();
        }

        [Theory]
        [InlineData("QAC.ini", 4353)]
        [InlineData("QPH.ini", ModId.DC)]
        [InlineData("QTS.ini", 4355)]
        public void RefusedLoginLeavesTheModuleUninitialized(string ini, int moduleId)
        {
            Environment.SetEnvironmentVariable("windir", Data);
            ModuleBase module = Module(ini);
            for (int i = 0; i < 2; i++)     // a failed Initialize may be tried again
            {
                var e = Assert.Throws<QCrmQLibException>(() => module.Initialize(ini, Login, 4.0, true));
                // ErrorCode holds the module's own code, and QatErrorCode holds the engine's
                // ACCESS_DENIED.
                Assert.Equal((uint)moduleId, e.ErrorCode);
                Assert.Equal((uint)EQATErrorCode.ACCESS_DENIED, e.QatErrorCode);
                Assert.Contains("licence was refused", e.Details);
            }
            // After both refusals the module is neither initialized nor enabled, and LockSession
            // throws QCrmNotInitializedException.
            Assert.False(module.IsInitialized);
            Assert.False(module.Enabled);
            Assert.Throws<QCrmNotInitializedException>(() => module.LockSession());
        }

        [Fact]
        public void MissingIniOrDisabledSettingTurnsTheModuleOffSilently()
        {
            // An empty new folder has no QAC.ini, so Initialize succeeds but leaves the module
            // disabled.
            Environment.SetEnvironmentVariable("windir", TestEnv.NewDir());
            var ac = new AcModule();
            ac.Initialize("QAC.ini", Login, 4.0, true);
            Assert.True(ac.IsInitialized);
            Assert.False(ac.Enabled);
            // Locking a disabled module throws a licence validation exception with code 4611.
            Assert.Equal(4611u, Assert.Throws<QCrmLicenseValidationException>(() => ac.LockSession()).ErrorCode);
            // A second Initialize on an initialized module throws, also with the extra false
            // argument.
            Assert.Throws<QCrmAlreadyInitializedException>(() => ac.Initialize("QAC.ini", Login, 4.0, true, false));

            Environment.SetEnvironmentVariable("windir", Data);
            var ts = new TsModule();
            // An empty login string is rejected with QCrmArgumentException.
            Assert.Throws<QCrmArgumentException>(() => ts.Initialize("QTS.ini", "", 4.0, true));
            ts.Initialize("QTS.ini", Login, 4.0, false);     // the engine is not asked
            Assert.True(ts.IsInitialized);
            Assert.False(ts.Enabled);
        }

        // The web-service ini stores the password as hex pairs, each char XOR'ed with "123".
        static string EncodePassword(string s)
        {
            // Each character is XORed with the matching character of "123", cycling, and the low
            // byte is written as two hex digits. For example, 's' (0x73) XOR '1' (0x31) is 0x42,
            // giving "42", and '3' (0x33) XOR '2' (0x32) gives "01".
            return string.Concat(s.Select((c, i) => ((c ^ "123"[i % 3]) & 0xFF).ToString("X2")));
        }

        /// <summary>
        /// The address is cleared, then given country DEU and the three fields, and only the status
        /// is returned.
        /// </summary>
        static EQACStatus Check(int session, string zip, string city, string street)
        {
            var a = new QACADDRESS();
            a.Clear();
            a.Country = "DEU";
            a.ZIP = zip;
            a.City = city;
            a.Street = street;
            QACADDRESS result;
            EQACStatus status;
            AddressChecker.CheckAddress(session, a, out result, out status);
            return status;
        }

        [Fact]
        public void AddressCheckerInWebModeChecksThroughTheService()
        {
            // The web ini lists one service at the fixture URL plus AddressChecker.asmx, with the
            // user and encoded password, and QAC.ini points QACConfig at that file.
            string config = TestEnv.File("QACWeb.ini", "[AddressChecker]\nUseWebServices=True\nWebServicesCount=1\n[WebService1]\nUrl=" + _url +
                                                       "AddressChecker.asmx\nUser=qac\nPassword=" + EncodePassword("s3cret") + "\n");
            AddressChecker.Initialize(TestEnv.File("QAC.ini", "[System]\nQACConfig=" + config + "\n"));
            try
            {
                // The checker is held in the private static m_oQAC, and its m_aoWebAC array holds
                // one service per configured entry.
                object web = typeof(AddressChecker).GetField("m_oQAC", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                var services = (WebAddressChecker[])web.GetType().GetField("m_aoWebAC", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(web);
                // The credentials carry the password decoded back from the hex pairs.
                Assert.Equal("s3cret", ((NetworkCredential)services.Single().Credentials).Password);

                int session;
                AddressChecker.CreateSession(out session);
                // A lower-case city still checks as CORRECT through the service.
                Assert.Equal(EQACStatus.CORRECT, Check(session, "10115", "berlin", "Invalidenstrasse"));
                Assert.Equal(EQACStatus.NOTFOUND, Check(session, "99999", "Nowhere", "Nostreet"));
                // The session's keep-alive thread asks the service for the tolerance level.
                EQACToleranceLevel level;
                AddressChecker.SetToleranceLevel(session, EQACToleranceLevel.IDENT);
                AddressChecker.GetToleranceLevel(session, out level);
                Assert.Equal(EQACToleranceLevel.IDENT, level);
                AddressChecker.CloseSession(session);
                // Sessions created at the same time each get a slot of their own.
                int[] sessions = new int[8];
                // Eight threads create sessions at once; each lambda gets its own index n, so each
                // thread writes only its own element.
                var threads = sessions.Select((_, n) => new System.Threading.Thread(() => AddressChecker.CreateSession(out sessions[n]))).ToList();
                threads.ForEach(t => t.Start());
                threads.ForEach(t => t.Join());
                // Every session id is different, so no two threads got the same slot.
                Assert.Equal(sessions.Length, sessions.Distinct().Count());
            }
            finally
            {
                AddressChecker.Deinitialize();     // stops its service-checking thread
            }
        }
    }
}

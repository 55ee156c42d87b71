/*
 * Drives PluginSdk and QatSdk against the shared CRM server fixture, using configuration that
 * TestEnv.Config writes before each test, and checks the error codes and inner exceptions in their
 * results rather than thrown exceptions. The first test shows that an uninitialized PluginSdk
 * reports QCrmNotInitializedException in its result, and that after Initialize every call stops at
 * the licence check. The second test supplies a login through the organization's ItemInstantiating
 * hook, so QatSdk reaches the engines, which then deny access. The CrmServer collection keeps
 * these tests from running in parallel with other classes that share the fixture.
 */
using System;
using System.IO;
using System.Net;
using beltavia.Common;
using beltavia.garmebex;
using beltavia.garmebex.AC;
using beltavia.garmebex.PH;
using beltavia.MsCrm.Core;
using beltavia.MsCrm.MsCrmInterop;
using beltavia.MsCrm.QLibInterop;
using beltavia.MsCrm.Sdk;
using beltavia.Tests.Core;
using beltavia.Tests.Crm;
using Microsoft.Crm.Sdk;
using Xunit;

namespace beltavia.Tests.Sdk
{
    // Jobs 1 and 2 as an add-on runs them: %windir%\beltavia.config names the CRM stand-in, the modules are on,
    // no licence file exists and the engine stand-ins refuse every login.
    [Collection("CrmServer")]
    public class SdkTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test starts from this
        /// two-field entity.
        /// </summary>
        private readonly DynamicEntity _entity = new DynamicEntity("account");

        public SdkTests(CrmServerFixture crm)
        {
            // The org name must match the one given to Initialize below. License names a file the
            // tests never write, so licence validation is where PluginSdk's calls end.
            TestEnv.Config("<org Name='Org One' License='missing.lic'><CRMSettings><CRMLogin User='admin' Password='' Domain='crm' MSCRMServer='" +
                           crm.Url + "' MSCRMServices='" + crm.Url + "'/></CRMSettings><ACSettings/><PHSettings/></org>");
            _entity["name"] = "Muster GmbH";
            _entity["address1_city"] = "Berlin";
        }

        [Fact]
        public void CheckAndSearchEndInTheLicenceError()
        {
            var sdk = new PluginSdk();
            // Before Initialize, CheckAddress does not throw; the failure travels as the result's
            // InnerException.
            Assert.IsType<QCrmNotInitializedException>(sdk.CheckAddress(_entity).InnerException);
            sdk.Initialize("Org One", new NetworkCredential("admin", "", "crm"));

            PluginSdk.AcProcessingResult check = sdk.CheckAddress(_entity);
            Assert.Equal(4356, check.ErrorCode);
            // A failed check still hands back the very entity instance it was given.
            Assert.Same(_entity, check.ResultDynamicEntity);
            Assert.Equal(513u, ((QGenericException)check.InnerException).ErrorCode);   // licence file not found
            Assert.Equal(4356, sdk.CheckAddress(_entity).ErrorCode);   // again the licence, not a half-built module kept
            // Duplicate search fails with a different code than the address check, so callers must
            // not treat the two codes as interchangeable.
            Assert.Equal(4353, sdk.SearchDuplicates(_entity).ErrorCode);

            // A QatSdk built from an organization name alone puts the licence error's code
            // directly into ErrorCode, where PluginSdk wraps it in its own code.
            var qat = new QatSdk("org");
            Assert.Equal(513, qat.CheckAddress(new QACADDRESS { City = "Berlin" }, new AcProcessingOptions()).ErrorCode);
            Assert.Equal(4353, qat.SearchDuplicates(1, Guid.Empty, new QPHDBADDRESS(), new DcProcessingOptions()).ErrorCode);
        }

        [Fact]
        public void EnginesRefuseTheLogin()
        {
            // Backslashes become '/' so that Path.Combine builds usable paths on a host that
            // separates with '/'.
            string windir = Environment.GetEnvironmentVariable("windir").Replace('\\', '/');
            // The address engine reads its reference data from a one-row CSV that this ini names.
            File.WriteAllText(Path.Combine(windir, "QAC.ini"), "[Database]\nReferenceFile=addresses.csv\n");
            File.WriteAllText(Path.Combine(windir, "addresses.csv"), "DEU;10117;Berlin;Friedrichstrasse\n");
            File.WriteAllText(Path.Combine(windir, "QPH.ini"), "[Database]\n");
            // The login the context would build from a licence file, supplied through its own hook.
            string login = (string)new QServerMsCrmLoginRequest("Test", "licence text")
                { CrmSdkServicePath = MsCrmSdkWebService.ServicePath, OrgDispName = "Org One", OrgName = "org" };
            var org = new CacheObjectsSetOrganization(MsCrmOrganizationNameManager.Get("org"), "", true, null);
            // skip is true only for "QServerLoginData", and the handler returns the prepared login
            // for it; for every other item it returns null with skip false.
            org.ItemInstantiating += (string name, out bool skip) => (skip = name == "QServerLoginData") ? login : null;
            var qat = new QatSdk(org);

            var check = qat.CheckAddress(new QACADDRESS { City = "Berlin" }, new AcProcessingOptions());
            Assert.Equal(4353, check.ErrorCode);
            // ACCESS_DENIED from the engine shows the login got past the licence step and reached
            // the engine itself.
            Assert.Equal((uint)EQATErrorCode.ACCESS_DENIED, ((QCrmQLibException)check.InnerException).QatErrorCode);
            var search = qat.SearchDuplicates(1, Guid.Empty, new QPHDBADDRESS(), new DcProcessingOptions());
            Assert.Equal((uint)EQATErrorCode.ACCESS_DENIED, ((QCrmQLibException)search.InnerException).QatErrorCode);
        }
    }
}

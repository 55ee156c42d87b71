/*
 * Exercises CrmObject, CRMObjectQuery and CRMObjectManager against the CRM server fixture that is
 * shared through IClassFixture. Records are created directly through the fixture's SdkService and
 * then read back through the wrapper layers. Ids turns the string ids those layers return into
 * Guids for comparison. Org writes a config with a customization block and loads a new
 * organization from it, for tests that need a field map other than the fixture's own.
 */
using System;
using System.Linq;
using beltavia.MsCrm.Core;
using beltavia.MsCrm.MsCrmInterop;
using beltavia.MsCrm.MsCrmInterop.CrmSdkWeb;
using beltavia.Tests.Core;
using beltavia.Tests.Crm;
using Xunit;
using CrmSdk = Microsoft.Crm.Sdk;

namespace beltavia.Tests.Slips
{
    // Slips of GAPS 6 on the CRM side, through the CRM stand-in.
    public class CrmSlipTests : IClassFixture<CrmServerFixture>
    {
        /// <summary>
        /// All tests in the class share the server's data. The manager test therefore uses
        /// Contains, because other tests also create accounts, while the fetch test can expect
        /// exactly one task because only it creates tasks.
        /// </summary>
        private readonly CrmServerFixture _crm;

        public CrmSlipTests(CrmServerFixture crm)
        {
            _crm = crm;
        }

        // An organization on the stand-in read from %windir%\beltavia.config, with the given field customization.
        private CacheObjectsSetOrganization Org(string customization)
        {
            // The name 'org' must match the name looked up below and the name passed to
            // CRMObjectManager.
            TestEnv.Config("<org Name='org'><CRMSettings><CRMLogin User='admin' Password='' Domain='crm' MSCRMServer='" + _crm.Url +
                           "' MSCRMServices='" + _crm.Url + "'/></CRMSettings><Customization>" + customization + "</Customization></org>");
            return new CacheObjectsSetOrganization(MsCrmOrganizationNameManager.Get("org"), "", true, null);
        }

        private Guid Create(string entity, params Property[] properties)
        {
            // DynamicEntity and Property here are the CrmSdkWeb types. The Microsoft.Crm.Sdk ones
            // are reached only through the CrmSdk alias.
            return _crm.Org.SdkService.Create(new DynamicEntity { Name = entity, Properties = properties });
        }

        private static Guid[] Ids(System.Collections.IEnumerable ids)
        {
            // Every element must be a string in Guid form, otherwise Cast or the Guid constructor
            // throws.
            return ids.Cast<string>().Select(id => new Guid(id)).ToArray();
        }

        // PluginSdk.CheckAddress writes its result through this layer (its success path lies behind the licence check):
        // a name outside the field map has no CRM attribute, so the house number must go into the street line.
        [Fact]
        public void CheckedAddressKeepsItsHouseNumberOnlyInTheStreetLine()
        {
            CrmObject account = _crm.Org.GetCrmObjectWrapper("account");
            CRMFieldsEx outFields = account.InitializeACFields(1);
            outFields["Addr1House"] = "12 b";
            outFields["Addr1Street1"] = "Friedrichstrasse 12 b";
            // The assertion needs exactly one string property containing "12 b", and it must be
            // address1_line1, so Addr1House yields no property of its own. The cast also throws if
            // any returned property is not a StringProperty.
            CrmSdk.Property[] props = account.GetObjectPropertiesFromFieldsSdk(outFields, false);
            Assert.Equal("address1_line1", Assert.Single(props, p => ((CrmSdk.StringProperty)p).Value.Contains("12 b")).Name);
        }

        [Fact]
        public void WillCallOfAnInvoiceIsWrittenAndReadByFieldMap()
        {
            CrmObject invoice = _crm.Org.GetCrmObjectWrapper("invoice");
            CRMFieldsEx fields = invoice.InitializeACFields(2);
            fields["Addr2City"] = "Bonn";
            fields["WillCall"] = "true";
            // Create returns the new record's id as a string. WillCall written as "true" reads
            // back as "1".
            string id = invoice.Create(fields);
            Assert.Equal("1", invoice.Retrieve(id)["WillCall"]);
            // The address name of address 2 stays empty even though its city was set.
            Assert.Equal("", invoice.GetAddressName(id, 2));
        }

        [Fact]
        public void ActivityIdsAreFoundByFetch()
        {
            Guid task = Create("task", new StringProperty { Name = "subject", Value = "Call back" });
            var query = new CRMObjectQuery();
            // The query is bound to the fixture's service. Find then takes it by ref together with
            // a fresh field set.
            query.Initialize(_crm.Org.SdkService, false);
            Assert.Equal(new[] { task }, Ids(query.GetCRMObjectIds("task")));
            CrmObject tasks = _crm.Org.GetCrmObjectWrapper("task");
            Assert.Equal(new[] { task }, Ids(tasks.Find(ref query, tasks.InitializeACFields())));
        }

        [Fact]
        public void FieldIsReadThroughNestedLinkEntities()
        {
            // The XML-escaped SchemaName is a fetch link-entity chain: from the account's
            // primarycontactid to the contact, then from the contact's owninguser to systemuser,
            // reading fullname. PersonName therefore is the full name of the user who owns the
            // primary contact.
            CacheObjectsSetOrganization org = Org("<account><Fields><PersonName Type='reference' SchemaName=\"&lt;link-entity name='contact' " +
                "from='contactid' to='primarycontactid'&gt;&lt;link-entity name='systemuser' from='systemuserid' to='owninguser'&gt;" +
                "&lt;attribute name='fullname'/&gt;&lt;/link-entity&gt;&lt;/link-entity&gt;\"/></Fields></account>");
            Guid contact = Create("contact", new StringProperty { Name = "lastname", Value = "Meier" });
            Guid account = Create("account", new LookupProperty { Name = "primarycontactid", Value = new Lookup { type = "contact", Value = contact } });
            CrmObject accounts = org.GetCrmObjectWrapper("account");
            accounts.InitializeTSFields(1);
            // The expected value is the fullname the server returns for the owning user of the
            // contact created above.
            Assert.Equal("CRM Administrator", accounts.Retrieve(account.ToString())["PersonName"]);
            // An account with no primary contact yields an empty string through the same chain.
            Assert.Equal("", accounts.Retrieve(Create("account").ToString())["PersonName"]);
        }

        [Fact]
        public void ManagerWithExplicitLoginGivesQueriesAndObjects()
        {
            CacheObjectsSetOrganization org = Org("");
            Guid account = Create("account", new StringProperty { Name = "name", Value = "Acme" });
            // The manager gets the same credentials as the config, and reuses the names and
            // metadata already loaded by org.
            var manager = new CRMObjectManager("org", "admin", "", "crm", _crm.Url, org.ObjectsNames, org.ObjectsMetadata);
            Assert.Contains(account, Ids(manager.GetCRMQuery().GetCRMObjectIds("account")));
            // 1 is the CRM entity type code of account.
            Assert.Equal(1, manager.GetCRMObject("account").GetObjectType());
        }
    }
}

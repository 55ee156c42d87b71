/*
 * Integration tests that run a CRM organization cache, taken from a shared fixture, against the
 * server at the fixture's URL. They create, read, update and deactivate account records through
 * internal field names, parse record XML, and check user, version and metadata values. They also
 * filter duplicate hits by access rights and by a user's fetch. The constructor copies the
 * fixture's organization and URL into read-only fields, so every test works on the same
 * organization object. The "CrmServer" collection makes xUnit run these tests one after another.
 * CreateAccount and Hit are helpers that build an account record and a duplicate hit.
 */
using System;
using System.Net;
using System.Reflection;
using beltavia.MsCrm.Core;
using beltavia.MsCrm.MsCrmInterop;
using beltavia.MsCrm.MsCrmInterop.CrmSdkWeb;
using beltavia.MsCrm.QLibInterop;
using beltavia.garmebex.PH;
using beltavia.Tests.Core;
using Xunit;

namespace beltavia.Tests.Crm
{
    [Collection("CrmServer")]
    public class CrmServerTests
    {
        private readonly CacheObjectsSetOrganization _org;
        private readonly string _url;

        public CrmServerTests(CrmServerFixture fixture)
        {
            _org = fixture.Org;
            _url = fixture.Url;
        }

        /// <summary>
        /// Creates an account with the given city and a fixed street through a fresh account
        /// wrapper, and returns the id string from Create. Callers pass that string to new Guid, so
        /// any other format throws there.
        /// </summary>
        private string CreateAccount(string city)
        {
            CrmObject account = _org.GetCrmObjectWrapper("account");
            // InitializeACFields hands back the field map that Create takes, keyed by internal
            // names such as Addr1City rather than CRM attribute names.
            CRMFieldsEx fields = account.InitializeACFields();
            fields["Addr1City"] = city;
            fields["Addr1Street1"] = "Friedrichstrasse 1";
            return account.Create(fields);
        }

        [Fact]
        public void RecordIsWrittenAndReadByFieldMap()
        {
            CrmObject account = _org.GetCrmObjectWrapper("account");
            // The map returned here is not used; the call only prepares this wrapper for the reads
            // that follow.
            account.InitializeACFields();
            string id = CreateAccount("Berlin");
            // BulkRetrieve takes an array of ids and returns one field map per record, so the
            // single id gives element 0.
            Assert.Equal("Berlin", account.BulkRetrieve(new[] { new Guid(id) })[0]["Addr1City"]);
            CRMFieldsEx read = account.Retrieve(id);
            // The street is written as Addr1Street1 but read back as Addr1Street, so the write and
            // read names differ.
            Assert.Equal("Friedrichstrasse 1", read["Addr1Street"]);
            read["Addr1City"] = "Bonn";
            // Update sends the whole map that was read, with only the city changed.
            account.Update(id, read);
            Assert.Equal("Bonn", account.Retrieve(id)["Addr1City"]);
            Assert.Equal("0", account.Retrieve(id)["StateCode"]);
            // Setting StateCode to "1" and updating deactivates the account, and from then on
            // Retrieve gives empty values instead of throwing.
            read["StateCode"] = "1";
            account.Update(id, read);
            Assert.Equal("", account.Retrieve(id)["Addr1City"]);   // inactive records are not read
        }

        [Fact]
        public void RecordXmlLackingAFieldReadsItEmpty()
        {
            CrmObject account = _org.GetCrmObjectWrapper("account");
            account.InitializeACFields(1);
            // Builds BusinessEntity XML that always has a postal code and has an address1_city
            // property only when city is not null, so xml(null) gives a record without the city.
            Func<string, string> xml = city => "<BusinessEntity xmlns='http://schemas.microsoft.com/crm/2006/WebServices'><Properties>" +
                (city == null ? "" : "<Property Name='address1_city'><Value>" + city + "</Value></Property>") +
                "<Property Name='address1_postalcode'><Value>10115</Value></Property></Properties></BusinessEntity>";
            // The dynamic-entity parser and the plain XML parser both map address1_city to
            // Addr1City and give "" when the property is absent.
            Assert.Equal("Berlin", account.RetrieveFromDynamicEntityXml(xml("Berlin"))["Addr1City"]);
            Assert.Equal("", account.RetrieveFromDynamicEntityXml(xml(null))["Addr1City"]);
            Assert.Equal("Bonn", account.RetrieveFromXml(xml("Bonn"))["Addr1City"]);
            Assert.Equal("", account.RetrieveFromXml(xml(null))["Addr1City"]);
        }

        [Fact]
        public void UnknownRecordReadsEmptyAndDeleteFails()
        {
            // A fresh random Guid matches no existing record.
            Guid id = Guid.NewGuid();
            CrmObject account = _org.GetCrmObjectWrapper("account");
            account.InitializeACFields();
            // Retrieve of an unknown id gives a map of empty strings, while the SDK delete reports
            // the server fault as QCrmWebServiceException.
            Assert.Equal("", account.Retrieve(id.ToString())["Addr1City"]);
            Assert.Throws<QCrmWebServiceException>(() => _org.SdkService.Delete("account", id));
        }

        [Fact]
        public void UserVersionAndMetadataComeFromTheServer()
        {
            // These are the values the test server reports for its admin login.
            Assert.True(_org.User.IsAdmin);
            Assert.Equal("CRM Administrator", _org.User.CrmName);
            Assert.Equal(4.0, _org.CrmVersion.AsNumber);
            // ObjectsNames maps an entity name to its type code, and that code 2 is then passed
            // with language code 1031 to get the plural display name.
            Assert.Equal(2, _org.ObjectsNames["contact"]);
            Assert.Equal("Contacts", _org.ObjectsMetadata.GetLocDisplayCollectionObjectName(2, 1031));
            // CRMObjectCustomization must be initialized with the metadata service and a language
            // before RetrievePicklist, which keys the options by their value as a string.
            var customization = new CRMObjectCustomization();
            customization.Initialize(_org.MetadataService, "eng");
            Assert.Equal("Female", customization.RetrievePicklist("contact", "gendercode")["2"]);
        }

        [Fact]
        public void AdminRoleIsAskedAgainAfterAFailedQuery()
        {
            // A separate service is created so its proxy URL can be broken without touching the
            // shared organization.
            MsCrmSdkWebService service = MsCrmSdkWebService.CreateService(_url, "org", new NetworkCredential("admin", "", "crm"));
            // The private _coService field is looked up on the generic base type, because
            // reflection does not return a base class's private fields through the derived type.
            var proxy = (CrmService)typeof(MsCrmWebServiceBase<CrmService>).GetField("_coService", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service);
            string url = proxy.Url;
            // A path that does not exist makes the role query fail.
            proxy.Url = url + ".missing";
            var user = new MsCrmUser(service);
            // The failed lookup must not be kept as the answer: once the URL is restored, IsAdmin
            // queries again and returns true.
            Assert.ThrowsAny<Exception>(() => user.IsAdmin);
            proxy.Url = url;
            Assert.True(user.IsAdmin);
        }

        [Fact]
        public void DuplicateHitsAreCheckedAgainstCrmRights()
        {
            Guid account = new Guid(CreateAccount("Berlin"));
            // Creates a customeraddress whose parentid looks up the new account, so the address
            // belongs to a record the admin can reach.
            Guid address = _org.SdkService.Create(new DynamicEntity { Name = "customeraddress", Properties = new Property[]
                { new LookupProperty { Name = "parentid", Value = new Lookup { type = "account", Value = account } } } });
            // The address id goes in a hit of type 1071 and is checked against the combined read
            // and write rights for the admin.
            Assert.True(MsCrmFilters.ByAccessRights(_org, _org.User.Id, Hit(1071, address), AccessRights.ReadAccess | AccessRights.WriteAccess));
            Assert.True(MsCrmFilters.ByUser(_org, _org.User.Id, Hit(1, account)));
            // A user id the server does not know gives false for the same account.
            Assert.False(MsCrmFilters.ByUser(_org, Guid.NewGuid(), Hit(1, account)));
        }

        [Fact]
        public void DuplicateHitsAreFilteredByTheUsersFetch()
        {
            // The user context reads %windir%\beltavia.config.
            TestEnv.Config("<org Name='org'><CRMSettings><CRMLogin User='admin' Password='' Domain='crm' MSCRMServer='" + _url +
                           "' MSCRMServices='" + _url + "'/></CRMSettings></org>");
            // CacheObjectsSetUser.Create reads the config written above and works in a fresh
            // directory.
            CacheObjectsSetUser user = CacheObjectsSetUser.Create(_org, TestEnv.NewDir());
            Guid contact = _org.SdkService.Create(new DynamicEntity { Name = "contact", Properties = new Property[0] });
            // The three hits are a new contact, a random account id with no record behind it, and
            // a new account.
            DcSimilarObject[] hits = { Hit(2, contact), Hit(1, Guid.NewGuid()), Hit(1, new Guid(CreateAccount("Bonn"))) };
            // With Guid.Empty only the hit with no record is dropped, and the order is kept. The
            // admin's id also keeps two hits, and an unknown user's id keeps none.
            Assert.Equal(new[] { hits[0], hits[2] }, MsCrmFiltersByFetch.Filter(_org, user, hits, Guid.Empty));
            Assert.Equal(2, MsCrmFiltersByFetch.Filter(_org, user, hits, _org.User.Id).Length);
            Assert.Empty(MsCrmFiltersByFetch.Filter(_org, user, hits, Guid.NewGuid()));
        }

        /// <summary>
        /// Only AddressType and AddressID are set on the address, and 90 is passed as the second
        /// constructor argument.
        /// </summary>
        private static DcSimilarObject Hit(int type, Guid id)
        {
            return new DcSimilarObject(new QPHDBADDRESS { AddressType = type, AddressID = id }, 90);
        }
    }
}

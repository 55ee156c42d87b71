using System;
using beltavia.MsCrm.Core;
using beltavia.MsCrm.MsCrmInterop;
using beltavia.Tests.Crm;
using Xunit;
using Sdk = Microsoft.Crm.Sdk;

namespace beltavia.Tests.Slips
{
    // Slips of GAPS 6 on the CRM side, through the CRM stand-in.
    public class CrmSlipTests : IClassFixture<CrmServerFixture>
    {
        private readonly CrmServerFixture _crm;

        public CrmSlipTests(CrmServerFixture crm)
        {
            _crm = crm;
        }

        [Fact]
        public void CheckedAddressKeepsItsHouseNumberOnlyInTheStreetLine()
        {
            CrmObject account = _crm.Org.GetCrmObjectWrapper("account");
            CRMFieldsEx outFields = account.InitializeACFields(1);
            outFields["Addr1House"] = "12 b";
            outFields["Addr1Street1"] = "Friedrichstrasse 12 b";
            Sdk.Property[] props = account.GetObjectPropertiesFromFieldsSdk(outFields, false);
            Assert.Equal("address1_line1", Assert.Single(props, p => ((Sdk.StringProperty)p).Value.Contains("12 b")).Name);
        }

        [Fact]
        public void WillCallOfAnInvoiceIsWrittenAndReadByFieldMap()
        {
            CrmObject invoice = _crm.Org.GetCrmObjectWrapper("invoice");
            CRMFieldsEx fields = invoice.InitializeACFields(2);
            fields["Addr2City"] = "Bonn";
            fields["WillCall"] = "true";
            string id = invoice.Create(fields);
            Assert.Equal("1", invoice.Retrieve(id)["WillCall"]);
            Assert.Equal("", invoice.GetAddressName(id, 2));
        }
    }
}

// The library's example: what a CRM add-on does with beltavia. Reads %windir%\beltavia.config.
// Usage: Example.exe [<organisation>]   (bash build.sh example runs it against the stand-ins)
using System;
using System.Net;
using beltavia.MsCrm.Core;
using beltavia.MsCrm.MsCrmInterop;
using beltavia.MsCrm.Sdk;
using Microsoft.Crm.Sdk;

namespace beltavia.Example
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string org = args.Length > 0 ? args[0] : "Test";

            // The organisation's context: CRM services, field maps and settings from the config.
            var context = new CacheObjectsSetOrganization(MsCrmOrganizationNameManager.Get(org), "", true, null);
            Console.WriteLine("Organisation: {0}", context.OrgName);
            Console.WriteLine("CRM version:  {0}", context.CrmVersion.AsString);
            Console.WriteLine("Current user: {0} (admin: {1})", context.User.CrmName, context.User.IsAdmin);

            // An account with an address, written and read back through the field map.
            CrmObject account = context.GetCrmObjectWrapper("account");
            CRMFieldsEx fields = account.InitializeBatchFields();
            fields["CompanyName"] = "Muster GmbH";
            fields["Addr1Country"] = "DEU";
            fields["Addr1ZIP"] = "10117";
            fields["Addr1City"] = "berlin";
            fields["Addr1Street1"] = "Friedrichstr";
            string id = account.Create(fields);
            CRMFieldsEx read = account.Retrieve(id);
            Console.WriteLine("Created account {0}: {1}, {2}, {3} {4}, {5}", id, read["CompanyName"], read["Addr1Street"],
                              read["Addr1ZIP"], read["Addr1City"], read["Addr1Country"]);

            // The same record as a plug-in receives it (the field map gives the accountid key too).
            var entity = new DynamicEntity("account");
            foreach (Property prop in account.GetObjectPropertiesFromFieldsSdk(read, false))
                entity.Properties.Add(prop);

            var sdk = new PluginSdk();
            sdk.Initialize(org, new NetworkCredential("administrator", "", "CRM"));
            Console.WriteLine("PluginSdk initialized for {0}", org);

            PluginSdk.AcProcessingResult check = sdk.CheckAddress(entity);
            if (check.IsError)
                Error("CheckAddress", check.ErrorCode, check.InnerException);
            else
                Console.WriteLine("CheckAddress: {0}, {1} {2}, {3}", check.Status, check.ResultAddress.ZIP,
                                  check.ResultAddress.City, check.ResultAddress.Street);

            PluginSdk.DcProcessingResult search = sdk.SearchDuplicates(entity);
            if (search.IsError)
                Error("SearchDuplicates", search.ErrorCode, search.InnerException);
            else
                foreach (PluginSdk.DcSimilarObject hit in search.SimilarObjects)
                    Console.WriteLine("SearchDuplicates: {0} {1} ({2}%)", hit.Moniker.Name, hit.Moniker.Id, hit.Similarity);
            return 0;
        }

        private static void Error(string call, int code, Exception ex)
        {
            Console.WriteLine("{0}: error {1}: {2}", call, code, ex == null ? "" : ex.Message);
        }
    }
}

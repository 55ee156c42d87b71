/*
 * Integration tests run these data classes against a shared SQL Server fixture and a CRM server
 * fixture: the delayed-delete queue table, the CRM objects view, the import table, the object-id
 * query and the CRM object wrapper's delayed delete. The expected counts and ids match fixed rows
 * in the test database, such as three accounts of which two are active. Every test reaches the
 * database through the fixture's Settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using beltavia.Common.Data;
using beltavia.MsCrm.Core;
using beltavia.MsCrm.Core.Settings;
using beltavia.MsCrm.MsCrmInterop;
using beltavia.MsCrm.SqlInterop;
using beltavia.Tests.Crm;
using Xunit;

namespace beltavia.Tests.Sql
{
    /// <summary>
    /// The SQL fixture is shared by every class in the "SqlServer" collection, while the CRM
    /// fixture is created once for this class.
    /// </summary>
    [Collection("SqlServer")]
    public class SqlTablesTests : IClassFixture<CrmServerFixture>
    {
        private readonly SqlServerFixture _sql;
        private readonly CrmServerFixture _crm;

        public SqlTablesTests(SqlServerFixture sql, CrmServerFixture crm) { _sql = sql; _crm = crm; }

        [Fact]
        public void DelayedDeleteTable_queues_lists_each_object_once_and_removes()
        {
            var table = new DelayedDeleteTable(_sql.Settings);
            var events = new List<SqlEventProcessArgs>();
            table.SqlEventProcessed += (s, e) => events.Add(e);
            Guid a = Guid.NewGuid(), b = Guid.NewGuid(), c = Guid.NewGuid();
            // Counts are checked relative to this baseline, so rows already in the table do not
            // break the test.
            long before = table.GetRecordsCount();
            table.InsertObject(a, "account");
            // The duplicate insert adds a second row (the count rises by 4), yet GetObjects lists
            // this id only once.
            table.InsertObject(a, "account");
            // The apostrophe checks that the name is stored and read back unchanged.
            table.InsertObject(b, "o'brien");
            // A null name is read back as an empty string.
            table.InsertObject(c, null);
            Assert.Equal(before + 4, table.GetRecordsCount());
            var queued = table.GetObjects();
            Assert.Single(queued, o => o.Id == a);
            Assert.Contains(queued, o => o.Id == b && o.ObjName == "o'brien");
            Assert.Contains(queued, o => o.Id == c && o.ObjName == "");
            table.RemoveObject(c);
            table.RemoveObjects(new List<Guid> { a, b });
            // The last event counts the rows that RemoveObjects deleted: two rows for a plus one
            // for b gives 3.
            Assert.Equal(3, events.Last().RecordsProcessed);
            Assert.Equal(before, table.GetRecordsCount());
        }

        [Fact]
        public void CrmObjectsView_counts_all_or_active_records_and_lists_ids()
        {
            var view = new CrmObjectsView(_sql.Settings);
            Assert.Equal(3, view.GetCount("account"));
            // Passing false limits the count to active records, here 2 of the 3 accounts.
            Assert.Equal(2, view.GetCount("account", false));
            Assert.Equal(2, view.GetCount("customeraddress"));   // address numbers 1 and 2 are not counted
            Assert.Equal(2, view.GetCount("customeraddress", false));
            Assert.Equal(new[] { "a0000000-0000-0000-0000-000000000001", "a0000000-0000-0000-0000-000000000002" },
                         view.GetIds("account", "accountid", false));
            Assert.Equal(2, view.GetIds("contact", "contactid").Count);
            // An unknown entity surfaces as a QSqlException instead of a zero count.
            Assert.Throws<QSqlException>(() => view.GetCount("nosuchentity"));
        }

        [Fact]
        public void ImportTable_counts_and_CRMObjectQuery_reads_active_ids_from_the_base_table()
        {
            Assert.Equal(2, new ImportTable(_sql.Settings).GetRecordsCount());
            // Ids come back as braced strings, and only the two active accounts are included.
            Assert.Equal(new object[] { "{a0000000-0000-0000-0000-000000000001}", "{a0000000-0000-0000-0000-000000000002}" },
                         new CRMObjectQuery().GetCRMObjectIds("account", _sql.Settings).ToArray());
            Assert.Equal(new object[] { "{b0000000-0000-0000-0000-000000000001}" }, new CRMObjectQuery().GetCRMObjectIds("task", _sql.Settings).ToArray());
        }

        [Fact]
        public void CrmObject_DeleteDelayed_deactivates_the_record_and_queues_it()
        {
            string config = Path.GetTempFileName();
            try
            {
                // The SQL password is written in its encoded form, as the configuration file
                // expects.
                File.WriteAllText(config, "<configuration><Test Name='Test'><CRMSettings><CRMLogin User='admin' Password='' Domain='crm' " +
                                          "MSCRMServer='" + _crm.Url + "' MSCRMServices='" + _crm.Url + "'/><SQLLogin Server='" + _sql.Settings.Server +
                                          "' MSCRMDatabase='Test_MSCRM' AuthMode='SQL' User='beltavia' Password='" + Encoder.EncodeStr("Secret1") +
                                          "'/></CRMSettings></Test></configuration>");
                var org = new CacheObjectsSetOrganization(MsCrmOrganizationNameManager.Get("Test", new CRMConfigFile(config)), config, true, null);
                CrmObject account = org.GetCrmObjectWrapper("account");
                CRMFieldsEx fields = account.InitializeACFields();
                fields["Addr1City"] = "Berlin";
                string id = account.Create(fields);
                var queue = new DelayedDeleteTable(org.SqlSettings);

                // DeleteDelayed both deactivates the record and adds it to the delayed-delete
                // queue.
                account.DeleteDelayed(new Guid(id));
                Assert.Equal("", account.Retrieve(id)["StateCode"]);   // inactive records are not read by default
                // The true argument makes this wrapper read inactive records, where StateCode is
                // "1".
                CrmObject withInactive = org.GetCrmObjectWrapper("account", true);
                withInactive.InitializeACFields();
                Assert.Equal("1", withInactive.Retrieve(id)["StateCode"]);
                Assert.Contains(queue.GetObjects(), o => o.Id == new Guid(id) && o.ObjName == "account");
                account.RemoveDeleteDelayed(id);
                Assert.DoesNotContain(queue.GetObjects(), o => o.Id == new Guid(id));
            }
            finally
            {
                // The temporary configuration file is removed even when an assertion fails.
                File.Delete(config);
            }
        }
    }
}

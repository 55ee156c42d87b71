/*
 * Calls the native engine wrappers PhoneticHash, AddressChecker and TelephoneSearch directly,
 * against ini and data files that NativeTests prepares in windir. Where the licence or a login
 * blocks the normal path, it also drives TsModule and ClQDCWrapper. Tests follow Initialize,
 * CreateSession, the calls under test, then CloseSession or Deinitialize. One test switches
 * PhoneticHash's static conversion flag and restores it in finally. The Native collection keeps
 * these tests from running in parallel with others in that collection, since the engines are set
 * up through static calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using beltavia.garmebex;
using beltavia.garmebex.AC;
using beltavia.garmebex.PH;
using beltavia.garmebex.TS;
using beltavia.MsCrm.Core;
using beltavia.MsCrm.MsCrmInterop;
using beltavia.MsCrm.QLibInterop;
using beltavia.Tests.Crm;
using beltavia.Tests.Interop;
using beltavia.Tests.Native;
using Xunit;

namespace beltavia.Tests.Slips
{
    // Slips in the engine wrappers and their callers, shown through the call a caller makes or, where
    // that is behind the licence, through the lowest layer reachable.
    [Collection("Native")]
    public class EngineSlipTests : IDisposable
    {
        /// <summary>
        /// xUnit creates this per test instance and calls Dispose after each test, so every test
        /// gets its own prepared directory.
        /// </summary>
        readonly NativeTests env = new NativeTests(); // %windir% with the engines' ini and data files

        public void Dispose()
        {
            env.Dispose();
        }

        [Fact]
        public void PhoneticHash_ReadAddressesTableFillsTheCallersRecords()
        {
            PhoneticHash.Initialize(Path.Combine(env.dir, "QPH.ini"));
            int session;
            PhoneticHash.CreateSession(out session);
            Guid id = Guid.NewGuid();
            // At least this one person is indexed, so the table read below has a row whose id is
            // known.
            PhoneticHash.DBIndexAddress(session, EQPHDBIndexing.INSERT, NativeTests.Person(id, "Ida", "Tablerow"));

            // A hundred record handles are created up front. flags, types and ids start as null,
            // and the read fills them through ref.
            int[] records = PhoneticHash.CreateRecords(session, 100), flags = null, types = null;
            HQPHDBRECORD[] ids = null;
            int next;
            // records.Length is passed as the number of rows to read, starting at row 0.
            int read = PhoneticHash.DBReadAddressesTable(session, 0, records.Length, ref flags, ref types, records, ref ids, out next);
            // The row whose id matches is located in ids, and the record at the same index must
            // hold its last name. This shows the caller's records array is filled in row order.
            int row = Array.FindIndex(ids, r => r.Value == id);
            string name;
            PhoneticHash.GetFieldValue(session, records[row], -1, "LastName", out name);
            Assert.Equal("Tablerow", name);
            // Starting at 0, the next position equals the number of rows read.
            Assert.Equal(read, next);
            // Records are destroyed while their session is still open.
            PhoneticHash.DestroyRecords(session, records);
            PhoneticHash.CloseSession(session);
        }

        [Fact]
        public void PhoneticHash_DeactivatedAddressIsFoundDeactivated()
        {
            PhoneticHash.Initialize(Path.Combine(env.dir, "QPH.ini"));
            int session, count;
            PhoneticHash.CreateSession(out session);
            QPHDBADDRESS address = NativeTests.Person(Guid.NewGuid(), "Olaf", "Inaktiv");
            address.AddressState = EQPHDBAddressState.DEACTIVATED;
            PhoneticHash.DBIndexAddress(session, EQPHDBIndexing.INSERT, address);
            // The search address has Guid.Empty and the same names, so the match comes from the
            // name fields, and the found copy must keep the DEACTIVATED state.
            PhoneticHash.DBSearchDuplicatesAdr(session, EQPHDBSearchFalgs.NONE, NativeTests.Person(Guid.Empty, "Olaf", "Inaktiv"), out count);
            QPHDBADDRESS[] found;
            int[] similarities;
            PhoneticHash.DBGetAddresses(session, out found, out similarities, count);
            Assert.Equal(EQPHDBAddressState.DEACTIVATED, found.Single().AddressState);
            PhoneticHash.CloseSession(session);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void PhoneticHash_RecordAndAddressPathsFindTheSameHits(bool records)
        {
            // The index and search calls of DcModule and ClQDCWrapper, whose own sessions take a login.
            bool old = PhoneticHash.m_bConverAddressesToRecords;
            // The static flag picks the record-conversion path or the address path. The finally
            // block puts the old value back even when an assertion fails.
            PhoneticHash.m_bConverAddressesToRecords = records;
            try
            {
                PhoneticHash.Initialize(Path.Combine(env.dir, "QPH.ini"));
                int session, count;
                PhoneticHash.CreateSession(out session);
                // Each case uses its own surname. other replaces every 'i' with 'y', for example
                // "Grabowski" becomes "Grabowsky" and "Brzezinski" becomes "Brzezynsky".
                string last = records ? "Brzezinski" : "Grabowski", other = last.Replace('i', 'y');
                Guid first = Guid.NewGuid(), second = Guid.NewGuid();
                PhoneticHash.DBIndexAddress(session, EQPHDBIndexing.INSERT, NativeTests.Person(first, "Ola", last));
                PhoneticHash.DBIndexAddress(session, EQPHDBIndexing.INSERT, NativeTests.Person(second, "Ola", other));
                QPHDBADDRESS[] found;
                int[] similarities;
                // EXCLUDE_INPUT_ADDRESS with the first person's id leaves only the second person
                // as a hit.
                PhoneticHash.DBAdvancedSearchAdr(session, EQPHDBSearchFalgs.EXCLUDE_INPUT_ADDRESS, NativeTests.Person(first, "Ola", last), out count);
                PhoneticHash.DBGetAddresses(session, out found, out similarities, count);
                Assert.Equal(second, found.Single().AddressID);
                // With Guid.Empty nothing is excluded. Both persons come back ordered by
                // similarity: 100 for the exact name and 96 for the variant, on both paths.
                PhoneticHash.DBSearchDuplicatesAdr(session, EQPHDBSearchFalgs.NONE, NativeTests.Person(Guid.Empty, "Ola", last), out count);
                PhoneticHash.DBGetAddresses(session, out found, out similarities, count);
                Assert.Equal(new[] { first, second }, found.Select(a => a.AddressID));
                Assert.Equal(new[] { last, other }, found.Select(a => a.LastName));
                Assert.Equal(new[] { 100, 96 }, similarities);
                PhoneticHash.CloseSession(session);
            }
            finally
            {
                PhoneticHash.m_bConverAddressesToRecords = old;
            }
        }

        [Fact]
        public void AddressChecker_WebWildcardCheckWritesTheAddressBack()
        {
            int port;
            // Start runs the fixture's server program with the address checker ini and reports the
            // port it listens on.
            Process server = CrmServerFixture.Start(Path.Combine(env.dir, "QAC.ini"), out port);
            string ini = Path.Combine(env.dir, "QACWeb.ini"), config = Path.Combine(env.dir, "QACWebConfig.ini");
            File.WriteAllText(ini, "[System]\nQACConfig=" + config + "\n");
            // The web config turns on one web service whose Url points at that port.
            File.WriteAllText(config, "[AddressChecker]\nUseWebServices=True\nWebServicesCount=1\n[WebService1]\nUrl=http://127.0.0.1:" + port + "/addresschecker.asmx\nUser=u\n");
            try
            {
                AddressChecker.Initialize(ini);
                try
                {
                    int session, count;
                    EQACStatus status;
                    AddressChecker.CreateSession(out session);
                    var wildcard = NativeTests.Address("DEU", "*", "Berlin", "Fried*");
                    // The wildcard ZIP "*" and street "Fried*" are resolved against the one-row
                    // reference data and written back into the ref struct, with AUTOCORRECTED as
                    // the status.
                    AddressChecker.CheckWildcardAddress(session, ref wildcard, out count, out status);
                    Assert.Equal(EQACStatus.AUTOCORRECTED, status);
                    Assert.Equal("10117", wildcard.ZIP);
                    Assert.Equal("Friedrichstrasse", wildcard.Street);
                }
                finally
                {
                    // Deinitialize runs in the inner finally, before the outer finally kills the
                    // server.
                    AddressChecker.Deinitialize();
                }
            }
            finally
            {
                server.Kill();
            }
        }

        [Fact]
        public void TsModule_BatchSearchOnTheGivenSessionReportsErrorsInItsResult()
        {
            // Every module is behind the licence: here one disabled by its settings, with a plain session.
            TelephoneSearch.Initialize(Path.Combine(env.dir, "QTS.ini"));
            int plain;
            TelephoneSearch.CreateSession(out plain);
            // The pool hands out the plain session given as Next, wrapped in a SessionHandle by
            // Lock.
            var pool = new QLibInteropTests.Pool { Next = plain };
            SessionHandle session = pool.Lock();
            var ts = new TsModule();
            ts.Initialize("QTS.ini", "@product:TS", 4.0, false);
            var record = new QTSRECORD { TelephoneCount = 1, TelephoneNumber1 = "2345678" };
            // Both BatchSearch overloads report the licence failure as the result's InnerException
            // instead of throwing.
            Assert.IsType<QCrmLicenseValidationException>(ts.BatchSearch(session, record, EQTSBatchSearchFlags.SEARCH_RULE_FULL_MATCH, EQTSToleranceLevel.STANDARD, false).InnerException);
            Assert.IsType<QCrmLicenseValidationException>(ts.BatchSearch(session, record, EQTSBatchSearchFlags.SEARCH_RULE_FULL_MATCH, false).InnerException);
            TelephoneSearch.CloseSession(plain);
        }

        [Fact]
        public void ClQDCWrapper_ResponseValueOfANameWithoutColonIsEmpty()
        {
            // The response comes only from a login, which is always refused: it is set here as one would read.
#pragma warning disable 618
            var dc = new ClQDCWrapper("@product:DC", "org");
#pragma warning restore 618
            // Reflection sets the private response as it would be read after a login, as
            // "Name:Value" lines joined by '\n'. The first line mentions BuildLimit without a
            // colon after it, so looking up BuildLimit yields "", while VersionLimit yields "4".
            typeof(ClQDCWrapper).GetField("m_sResponse", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dc, "Info:no BuildLimit set\nVersionLimit:4\n");
            Assert.Equal("4", dc.GetResponceValue("VersionLimit"));
            Assert.Equal("", dc.GetResponceValue("BuildLimit"));
        }
    }
}

/*
 * Tests the native wrappers: ini file access, timing counters, version resources, and the
 * AddressChecker, PhoneticHash and TelephoneSearch engines. The constructor gives each test
 * instance its own temporary folder, sets it as %windir%, and fills it with ini files and CSV
 * reference rows, which the engines read. Dispose removes the folder. Because %windir% and the
 * engines are process-wide, the Native collection turns off parallel runs, and ModuleTests joins
 * it. Each engine test first shows that a login request is refused with ACCESS_DENIED, then works
 * on a plain session.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using beltavia.Common.Diagnostic;
using beltavia.Common.Interop;
using beltavia.garmebex;
using beltavia.garmebex.AC;
using beltavia.garmebex.PH;
using beltavia.garmebex.TS;
using Xunit;

namespace beltavia.Tests.Native
{
    // The stand-in engines and %windir% are process-wide: these tests run alone.
    [CollectionDefinition("Native", DisableParallelization = true)]
    public class NativeCollection { }

    [Collection("Native")]
    public class NativeTests : IDisposable
    {
        /// <summary>
        /// A new Guid in the name gives each test instance a folder of its own.
        /// </summary>
        internal readonly string dir = Path.Combine(Path.GetTempPath(), "beltavia-native-" + Guid.NewGuid().ToString("N"));

        public NativeTests()
        {
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("windir", dir);
            // QAC.ini names QACConfig.ini by full path and addresses.csv by bare name, and the
            // config turns web services off, so checks use the local rows.
            File.WriteAllText(Path.Combine(dir, "QAC.ini"), "[System]\nQACConfig=" + Path.Combine(dir, "QACConfig.ini") + "\n[Database]\nReferenceFile=addresses.csv\n");
            File.WriteAllText(Path.Combine(dir, "QACConfig.ini"), "[AddressChecker]\nUseWebServices=False\n");
            // Each row is country;zip;city;street. The second row also has a company name, which
            // the company-data test reads back.
            File.WriteAllText(Path.Combine(dir, "addresses.csv"), "DEU;10115;Berlin;Invalidenstrasse\nDEU;10117;Berlin;Friedrichstrasse;Muster GmbH\nDEU;10117;Berlin;Unter den Linden\n");
            // ExtendedFields names an extra field that is stored with indexed records and returned
            // by searches.
            File.WriteAllText(Path.Combine(dir, "QPH.ini"), "[Database]\nExtendedFields=EMailAddress1\n");
            File.WriteAllText(Path.Combine(dir, "QTS.ini"), "[Database]\nReferenceFile=" + dir + "\\phonebook.csv\n");
            // Each row holds names, an address, and a telephone code and number in the last two
            // columns.
            File.WriteAllText(Path.Combine(dir, "phonebook.csv"), "Meier;Hans;;DEU;10115;Berlin;Invalidenstrasse;12;1;030;2345678\nSchmidt;Peter;;DEU;10117;Berlin;Unter den Linden;5;1;030;1112223\n");
        }

        public void Dispose()
        {
            // Deletes the folder and everything in it.
            Directory.Delete(dir, true);
        }

        [Fact]
        public void IniFile_ReadsListsWritesAndDeletes()
        {
            var ini = new INIFile(Path.Combine(dir, "test.ini"));
            Assert.True(ini.WriteString("Main", "Name", "Value 1"));
            ini.WriteInteger("Main", "Count", 7);
            ini.WriteBoolean("Other", "On", true);

            // Section and key names are matched without regard to case, so MAIN and name find Main
            // and Name.
            Assert.Equal("Value 1", ini.ReadString("MAIN", "name"));
            Assert.Equal(7, ini.ReadInteger("Main", "Count"));
            Assert.True(ini.ReadBoolean("Other", "On"));
            Assert.Equal("dflt", ini.ReadString("Main", "Missing", "dflt"));
            // Sections and keys are listed in the order they were written.
            Assert.Equal(new[] { "Main", "Other" }, ini.ReadSections().Cast<string>());
            Assert.Equal(new[] { "Name", "Count" }, ini.ReadKeys("Main").Cast<string>());

            Assert.True(ini.DeleteKey("Main", "Name"));
            Assert.True(ini.DeleteSection("Other"));
            Assert.Equal(new[] { "Count" }, ini.ReadKeys("Main").Cast<string>());
            Assert.Equal(new[] { "Main" }, ini.ReadSections().Cast<string>());
            // Values, keys and sections are read back in the system's ANSI code page.
            ini.WriteString("Süd", "Straße", "Zürich");
            Assert.Equal("Zürich", ini.ReadString("Süd", "Straße"));
            Assert.Equal(new[] { "Main", "Süd" }, ini.ReadSections().Cast<string>());
            Assert.Equal(new[] { "Straße" }, ini.ReadKeys("Süd").Cast<string>());
            // A flag written by hand as a number or yes/no; no sections or keys read as empty lists.
            ini.WriteString("Other", "On", "1");
            Assert.True(ini.ReadBoolean("Other", "On"));
            ini.WriteString("Other", "On", "no");
            Assert.False(ini.ReadBoolean("Other", "On", true));
            Assert.Empty(ini.ReadKeys("None"));
            // A key list for a missing section, and a section list for a file that does not exist,
            // are both empty rather than an error.
            Assert.Empty(new INIFile(Path.Combine(dir, "none.ini")).ReadSections());
            // A bare file name is looked for in the Windows folder.
            Assert.Equal("7", new INIFile("test.ini").ReadString("Main", "Count"));
        }

        [Fact]
        public void PerfCounter_MeasuresADelay()
        {
            // The lower bounds sit below the sleep times to allow for timer resolution; the
            // 5-second upper bound only catches values far off.
            Assert.InRange(ExecTimeCounter.AsSeconds(() => Thread.Sleep(200)), 0.15f, 5f);
            // Start returns the counter so it can be chained, and Finish gives the elapsed seconds
            // as a float.
            PerfCounter pc = new PerfCounter().Start();
            Thread.Sleep(50);
            Assert.InRange(pc.Finish(), 0.04f, 5f);
        }

        /// <summary>
        /// Exposes the protected m_bBuffer as UTF-16 text, the encoding of the Win32 version block.
        /// </summary>
        class VersionBlock : NativeVesrionInfo
        {
            public VersionBlock(string file) : base(file) { }
            public string Text { get { return Encoding.Unicode.GetString(m_bBuffer); } }
        }

        [Fact]
        public void NativeVersionInfo_ReadsTheVersionResource()
        {
            var info = new VersionBlock(typeof(INIFile).Assembly.Location);
            Assert.True(info.VersionInfoPresents);
            Assert.Contains("VS_VERSION_INFO", info.Text);
            Assert.Contains(typeof(INIFile).Assembly.GetName().Version.ToString(), info.Text);
            // An ini file has no version resource.
            Assert.False(new NativeVesrionInfo(Path.Combine(dir, "QAC.ini")).VersionInfoPresents);
        }

        internal static QACADDRESS Address(string country, string zip, string city, string street)
        {
            var a = new QACADDRESS();
            // Clear resets every field, so only the four set below carry values.
            a.Clear();
            a.Country = country;
            a.ZIP = zip;
            a.City = city;
            a.Street = street;
            return a;
        }

        static EQACStatus Check(int session, QACADDRESS a, out QACADDRESS result)
        {
            EQACStatus status;
            AddressChecker.CheckAddress(session, a, out result, out status);
            return status;
        }

        [Fact]
        public void AddressChecker_RefusesLoginAndChecksOnAPlainSession()
        {
            AddressChecker.Initialize(Path.Combine(dir, "QAC.ini"));
            string response;
            int session;
            var ex = Assert.Throws<QATException>(() => AddressChecker.CreateSessionByLogin("@product:AC", out response, out session));
            Assert.Equal(EQATErrorCode.ACCESS_DENIED, ex.ErrorCode);
            Assert.Contains("licence was refused", ex.Message);

            AddressChecker.CreateSession(out session);
            QACADDRESS result;
            // Country and city case and a space in the street are tolerated; the result carries
            // the stored spelling.
            Assert.Equal(EQACStatus.CORRECT, Check(session, Address("deu", "10115", "BERLIN", "Invaliden strasse"), out result));
            Assert.Equal("Invalidenstrasse", result.Street);
            // A shortened street gives AUTOCORRECTED and the full street name.
            Assert.Equal(EQACStatus.AUTOCORRECTED, Check(session, Address("DEU", "10115", "Berlin", "Invalidenstr"), out result));
            Assert.Equal("Invalidenstrasse", result.Street);
            Assert.Equal(EQACStatus.NOTFOUND, Check(session, Address("DEU", "99999", "Nowhere", "Nostreet"), out result));

            // An empty street under ZIP 10117 matches two rows.
            Assert.Equal(EQACStatus.MULTIPLERESULTS, Check(session, Address("DEU", "10117", "Berlin", ""), out result));
            int count;
            QACADDRESS[] similar;
            int[] similarities;
            AddressChecker.GetSimilarAddressCount(session, out count);
            // The count from GetSimilarAddressCount sizes the read from index 0, and the addresses
            // come back in file order.
            AddressChecker.GetSimilarAddresses(session, out similar, out similarities, 0, count, out count);
            Assert.Equal(new[] { "Friedrichstrasse", "Unter den Linden" }, similar.Select(a => a.Street));

            var wildcard = Address("DEU", "*", "Berlin", "Fried*");
            EQACStatus status;
            // Wildcards in ZIP and street narrow the rows to one, and the ref address is filled in
            // with its ZIP.
            AddressChecker.CheckWildcardAddress(session, ref wildcard, out count, out status);
            Assert.Equal(1, count);
            Assert.Equal("10117", wildcard.ZIP);

            // At tolerance IDENT nothing is relaxed.
            AddressChecker.SetToleranceLevel(session, EQACToleranceLevel.IDENT);
            // The same shortened street that was autocorrected before is now not found.
            Assert.Equal(EQACStatus.NOTFOUND, Check(session, Address("DEU", "10115", "Berlin", "Invalidenstr"), out result));
            AddressChecker.CloseSession(session);
        }

        [Fact]
        public void AddressChecker_PagedReadsFillTheCallersRecordArrays()
        {
            AddressChecker.Initialize(Path.Combine(dir, "QAC.ini"));
            int session, count;
            AddressChecker.CreateSession(out session);
            QACADDRESS result;
            Check(session, Address("DEU", "10117", "Berlin", ""), out result); // Friedrichstrasse (row 2), Unter den Linden (row 3)
            QACCITYUSERDATA[] city;
            QACZIPCITYUSERDATA[] zip;
            QACSTREETUSERDATA[] street;
            // Reading from index 1 with room for 2 leaves one result, the Unter den Linden row, so
            // its ids are 3. The arrays still have two entries, and the unused zip entry is 0.
            AddressChecker.GetUserData(session, out city, out zip, out street, 1, 2, out count);
            Assert.Equal(new[] { 1, 3, 3, 10117, 0 }, new[] { count, city[0].UserCityID, street[0].UserAddressID, zip[0].PostalCode, zip[1].PostalCode });
            QACCOMPANYDATA[] companies;
            AddressChecker.GetCompanyData(session, 0, out companies, 0, 2, out count);
            // The company record carries both the company name and its street address.
            Assert.Equal("Muster GmbH@Friedrichstrasse", companies[0].CompanyName + "@" + companies[0].StreetAddress.Street);
            QACDATABASEINFO[] info;
            AddressChecker.GetDatabaseInfo(out info, 0, 1, out count);
            // Each database info entry has a 64-element Regions array and names its reference
            // file.
            Assert.Equal(64, info[0].Regions.Length);
            Assert.EndsWith("addresses.csv", info[0].DatabaseName);
            AddressChecker.CloseSession(session);
            AddressChecker.Deinitialize();
        }

        internal static QPHDBADDRESS Person(Guid id, string first, string last)
        {
            // Every person shares the ZIP and street, so matching depends on the names; the e-mail
            // is built from the last name.
            var a = new QPHDBADDRESS { AddressID = id, AddressType = 1, FirstName = first, LastName = last, ZIP = "01234", Street = "Lindenweg" };
            a.ExtendedFields["EMailAddress1"] = last + "@example.org";
            return a;
        }

        [Fact]
        public void PhoneticHash_FindsBothSpellingsOfAPerson()
        {
            PhoneticHash.Initialize(Path.Combine(dir, "QPH.ini"));
            string response;
            int session;
            var ex = Assert.Throws<QATException>(() => PhoneticHash.CreateSessionByConfigAndLogin("DB_org", "@product:DC", out response, out session));
            Assert.Equal(EQATErrorCode.ACCESS_DENIED, ex.ErrorCode);

            PhoneticHash.CreateSession(out session);
            Guid first = Guid.NewGuid(), second = Guid.NewGuid();
            // Indexes two spellings of one name and one unrelated person in the session.
            PhoneticHash.DBIndexAddress(session, EQPHDBIndexing.INSERT, Person(first, "Jan", "Wojciechowski"));
            PhoneticHash.DBIndexAddress(session, EQPHDBIndexing.INSERT, Person(second, "Jan", "Wojciechowsky"));
            PhoneticHash.DBIndexAddress(session, EQPHDBIndexing.INSERT, Person(Guid.NewGuid(), "Anna", "Kowalska"));

            int count;
            // A third spelling is searched, and count gives the number of hits to read.
            PhoneticHash.DBSearchDuplicatesAdr(session, EQPHDBSearchFalgs.NONE, Person(Guid.Empty, "Jan", "Woiciechowski"), out count);
            QPHDBADDRESS[] found;
            int[] similarities;
            PhoneticHash.DBGetAddresses(session, out found, out similarities, count);
            Assert.Equal(new[] { first, second }.OrderBy(g => g), found.Select(a => a.AddressID).OrderBy(g => g));
            Assert.Equal("Wojciechowski@example.org", found.Single(a => a.AddressID == first).ExtendedFields["EMailAddress1"]);
            // Each similarity lies between 1 and 99.
            Assert.All(similarities, s => Assert.InRange(s, 1, 99));

            // The searched address itself is left out.
            PhoneticHash.DBSearchDuplicatesAdr(session, EQPHDBSearchFalgs.EXCLUDE_INPUT_ADDRESS, Person(first, "Jan", "Wojciechowski"), out count);
            PhoneticHash.DBGetAddresses(session, out found, out similarities, count);
            // With EXCLUDE_INPUT_ADDRESS, the record with the searched id is left out and only the
            // other spelling remains.
            Assert.Equal(second, found.Single().AddressID);
            PhoneticHash.CloseSession(session);
        }

        [Fact]
        public void PhoneticHash_SetsFieldArraysComparesAListAndHashesARecord()
        {
            PhoneticHash.Initialize(Path.Combine(dir, "QPH.ini"));
            int session;
            PhoneticHash.CreateSession(out session);
            // CreateRecords returns handles for three empty records in this session, and SetFields
            // fills three named fields of one record.
            int[] recs = PhoneticHash.CreateRecords(session, 3);
            string[] names = { "FirstName", "LastName", "ZIP" };
            PhoneticHash.SetFields(session, recs[0], names, new[] { "Jan", "Wojciechowski", "" }, 3);
            PhoneticHash.SetFields(session, recs[1], names, new[] { "Jan", "Wojciechowsky", "" }, 3);
            PhoneticHash.SetFields(session, recs[2], names, new[] { "Anna", "Kowalska", "" }, 3);
            string zip;
            // A ZIP set to "" reads back as "".
            PhoneticHash.GetFieldValue(session, recs[0], -1, "ZIP", out zip);
            Assert.Equal("", zip);

            int[] list = { recs[1], recs[2] };
            int[] sims;
            int uncertain;
            // sims follows the order of list. The other spelling reaches the uncertain-duplicate
            // threshold, and the unrelated name stays below it.
            PhoneticHash.CompareRecordWithList(session, 0, recs[0], ref list, out sims);
            PhoneticHash.GetUncertainDuplicateThreshold(session, 0, out uncertain);
            Assert.InRange(sims[0], uncertain, 99);
            Assert.InRange(sims[1], 0, uncertain - 1);

#pragma warning disable 618
            // Both spellings share the hash index; its string form converts back.
            QPHHASHINDEX[] first, second;
            QPHHASHSTRING[] strings;
            int count;
            // BuildAllHashIndexes fills the session's index set from one record. The reads ask for
            // up to two indexes from position 0, and one comes back. Warning 618 is turned off
            // around these calls because they are marked obsolete.
            PhoneticHash.BuildAllHashIndexes(session, recs[0]);
            PhoneticHash.GetHashIndexes(session, out first, 0, 2, out count);
            PhoneticHash.GetHashIndexesAsStrings(session, out strings, 0, 2, out count);
            PhoneticHash.BuildAllHashIndexes(session, recs[1]);
            PhoneticHash.GetHashIndexes(session, out second, 0, 2, out count);
            Assert.Equal(1, count);
            Assert.Equal(first[0].m_iHashIndex, second[0].m_iHashIndex);
            QPHHASHINDEX back;
            // Converting the string form back gives the same hash index number.
            PhoneticHash.StringToHashIndex(ref strings[0], out back);
            Assert.Equal(first[0].m_iHashIndex, back.m_iHashIndex);
#pragma warning restore 618
            PhoneticHash.CloseSession(session);
        }

        [Fact]
        public void TelephoneSearch_FindsARowByNumberAndByNameAndCity()
        {
            TelephoneSearch.Initialize(Path.Combine(dir, "QTS.ini"));
            string response;
            int session;
            var ex = Assert.Throws<QATException>(() => TelephoneSearch.CreateSessionByLogin("@product:TS", out response, out session));
            Assert.Equal(EQATErrorCode.ACCESS_DENIED, ex.ErrorCode);

            TelephoneSearch.CreateSession(out session);
            // The number with spaces still matches the stored digits under the full-match rule.
            var query = new QTSRECORD { TelephoneCount = 1, TelephoneNumber1 = "234 56 78" };
            QTSRECORD found;
            EQTSStatus status;
            EBSResultFlags flags;
            TelephoneSearch.BatchSearch(session, EQTSBatchSearchFlags.SEARCH_RULE_FULL_MATCH, query, out found, out status, out flags);
            Assert.Equal(EQTSStatus.RECORD_FOUND, status);
            Assert.Equal("Meier", found.LastName);
            Assert.Equal("030", found.TelephoneCode1);

            int count;
            EISResultFlags resultFlags;
            // A misspelled last name and a lower-case city still find one row, and count sizes the
            // arrays that GetRecords fills.
            TelephoneSearch.InteractiveSearch(session, EQTSInteractiveSearchFlags.DEFAULT, new QTSRECORD { LastName = "Schmitt", City = "berlin" }, out count, out resultFlags);
            var records = new QTSRECORD[count];
            TelephoneSearch.GetRecords(session, records, new int[count], 0, count, out count);
            Assert.Equal("Peter", records.Single().FirstName);

            TelephoneSearch.CloseSession(session);
            // A closed session handle is no longer valid.
            Assert.False(TelephoneSearch.IsValidSessionHandle(session));
        }
    }
}

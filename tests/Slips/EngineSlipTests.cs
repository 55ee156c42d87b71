using System;
using System.IO;
using System.Linq;
using beltavia.garmebex.PH;
using beltavia.Tests.Native;
using Xunit;

namespace beltavia.Tests.Slips
{
    // Slips in the engine wrappers and their callers, each shown through the call a caller makes.
    [Collection("Native")]
    public class EngineSlipTests : IDisposable
    {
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
            PhoneticHash.DBIndexAddress(session, EQPHDBIndexing.INSERT, NativeTests.Person(id, "Ida", "Tablerow"));

            int[] records = PhoneticHash.CreateRecords(session, 100), flags = null, types = null;
            HQPHDBRECORD[] ids = null;
            int next;
            int read = PhoneticHash.DBReadAddressesTable(session, 0, records.Length, ref flags, ref types, records, ref ids, out next);
            int row = Array.FindIndex(ids, r => r.Value == id);
            string name;
            PhoneticHash.GetFieldValue(session, records[row], -1, "LastName", out name);
            Assert.Equal("Tablerow", name);
            Assert.Equal(read, next);
            PhoneticHash.DestroyRecords(session, records);
            PhoneticHash.CloseSession(session);
        }
    }
}

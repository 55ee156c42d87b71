/*
 * Unit tests for interop types in the library that holds ModuleBase; internal types are reached
 * through reflection. Call invokes a public method by name and unwraps TargetInvocationException,
 * so Assert.Throws sees the exception the method itself threw. Pool wraps the internal
 * SessionPool: it records closed session ids, hands out increasing ids starting at 100, and
 * answers validation with its Valid flag. The session-pool tests and the dialog test use Pool. The
 * other tests cover the login request string, server response parsing, combining and splitting
 * address records, and field maps filtered by module mask.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using beltavia.Common;
using beltavia.garmebex.AC;
using beltavia.garmebex.PH;
using beltavia.MsCrm.Core;
using beltavia.MsCrm.QLibInterop;
using beltavia.MsCrm.Sdk;
using Xunit;

namespace beltavia.Tests.Interop
{
    public class QLibInteropTests
    {
        /// <summary>
        /// Every internal type in these tests is looked up in this assembly.
        /// </summary>
        static readonly Assembly Lib = typeof(ModuleBase).Assembly;

        /// <summary>
        /// target is null for static methods. GetMethod(name) finds only public methods and needs
        /// the name to be unique.
        /// </summary>
        static object Call(object target, Type type, string name, params object[] args)
        {
            // Rethrowing InnerException loses its stack trace but keeps the exception type the
            // tests assert on.
            try { return type.GetMethod(name).Invoke(target, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        // SessionPool is internal: reached by reflection, driven through its handlers.
        internal sealed class Pool
        {
            static readonly Type T = Lib.GetType("beltavia.MsCrm.QLibInterop.SessionPool");
            readonly object _pool;
            public readonly List<int> Closed = new List<int>();
            public int Next = 100;
            public bool Valid = true;

            /// <summary>
            /// Each size is boxed as a uint constructor argument, so Pool() calls the parameterless
            /// constructor and Pool(2) calls the one taking a single uint.
            /// </summary>
            public Pool(params uint[] size)
            {
                _pool = Activator.CreateInstance(T, Array.ConvertAll(size, s => (object)s));
                // The close handler records the id, the create handler returns Next and then
                // increments it, and the validate handler returns the current Valid.
                Call(_pool, T, "Initialize", new CloseSessionHandle(s => Closed.Add(s)),
                     new CreateSessionHandle(() => Next++), new ValidateSessionHandle(s => Valid));
            }
            public SessionHandle Lock() { return (SessionHandle)Call(_pool, T, "LockSession"); }
            public void Deinitialize() { Call(_pool, T, "Deinitialize"); }
        }

        [Fact]
        public void LoginRequestRoundTrip()
        {
            // ToString writes each entry as key:value||. The expected string lists the keys in
            // alphabetical order with the @ keys first, and it includes the product code that was
            // never set; the unset ClientFlag1 is not written.
            var req = new QServerMsCrmLoginRequest("lic.xml", "DATA") { CrmSdkServicePath = "http://127.0.0.1/x", OrgDispName = "Org One", OrgName = "org1" };
            string s = req.ToString();
            Assert.Equal("@licdata:DATA||@licname:lic.xml||@product:QMSCRM||crmsdkservicepath:http://127.0.0.1/x||orgdispname:Org One||orgname:org1||", s);

            // Parsing accepts a last entry without ||. ClientFlag1 is read from the key
            // clientflag_1, and any absent key reads as "".
            var back = new QServerMsCrmLoginRequest(s + "clientflag_1:F");
            Assert.Equal("QMSCRM", back.ProductCode);
            Assert.Equal("http://127.0.0.1/x", back.CrmSdkServicePath);
            Assert.Equal("F", back.ClientFlag1);
            Assert.Equal("", back["missing"]);

            // Without a service path and organization names, ToString throws QCrmFormatException.
            Assert.Throws<QCrmFormatException>(() => new QServerMsCrmLoginRequest("n", "d").ToString());
            // A request string that lacks the @licdata entry cannot be parsed.
            Assert.Throws<QGenericException>(() => new QServerMsCrmLoginRequest("@product:QMSCRM||@licname:n"));
        }

        [Fact]
        public void ServerResponseValues()
        {
            var t = Lib.GetType("beltavia.MsCrm.QLibInterop.QServerResponse");
            // The response is name:value lines, each ended by \n.
            const string resp = "VersionLimit:4\nAddressesCount:x\nAC:1\n";
            Assert.Equal(4, Call(null, t, "GetIntValue", resp, "VersionLimit"));
            // -1 means either a value that is not an integer (AddressesCount) or a name that is
            // missing (BuildLimit).
            Assert.Equal(-1, Call(null, t, "GetIntValue", resp, "AddressesCount"));
            Assert.Equal(-1, Call(null, t, "GetIntValue", resp, "BuildLimit"));
            Assert.Equal("1", Call(null, t, "GetStringValue", resp, "AC"));
            Assert.Equal(false, Call(null, t, "Validate", ""));
            // Without a closing \n, GetStringValue throws ArgumentOutOfRangeException even though
            // the name is present.
            Assert.Throws<ArgumentOutOfRangeException>(() => Call(null, t, "GetStringValue", "DC:1", "DC"));
        }

        [Fact]
        public void SessionPoolLocksReusesValidatesCloses()
        {
            // With two slots, the first two locks get ids 100 and 101 from the create handler.
            var p = new Pool(2);
            var h1 = p.Lock();
            var h2 = p.Lock();
            Assert.Equal(new[] { 100, 101 }, new[] { h1.Id, h2.Id });
            h1.Unlock();
            var h3 = p.Lock();
            Assert.Equal(100, h3.Id);               // reused, not created
            // A handle that has been unlocked no longer gives its Id.
            Assert.Throws<QCrmInvalidOpException>(() => h1.Id);

            // Validation runs when a locked handle's Id is read, so setting Valid to false makes
            // the next read replace the session.
            p.Valid = false;
            Assert.Equal(102, h2.Id);               // expired: closed and replaced in its slot
            Assert.Equal(new[] { 101 }, p.Closed);
            h2.Unlock();
            p.Deinitialize();                        // closes unlocked ones only
            Assert.Equal(new[] { 101, 102 }, p.Closed);
            // Keeps h3 reachable until after Deinitialize, so its session 100 is still locked
            // there and is not closed.
            GC.KeepAlive(h3);

            var single = new Pool();                 // the modules' pool: each unlock closes the session
            single.Lock().Unlock();
            Assert.Equal(new[] { 100 }, single.Closed);
            // After the close, the next lock creates 101 instead of reusing 100.
            Assert.Equal(101, single.Lock().Id);
        }

        [Fact]
        public void SessionPoolRecyclesDownToItsInitialSize()
        {
            var p = new Pool(2);                     // grows by 4, recycles from 4 slots on
            SessionHandle[] h = { p.Lock(), p.Lock(), p.Lock() };   // 100, 101; the third opens 102-105
            h[2].Unlock();                           // the four spare sessions are closed
            Assert.Equal(new[] { 102, 103, 104, 105 }, p.Closed);
            h[0].Unlock();
            h[1].Unlock();                           // the initial two stay open
            // Still 4: unlocking the initial two sessions closes nothing.
            Assert.Equal(4, p.Closed.Count);
        }

        [Fact]
        public void AcModuleCombinesRecord()
        {
            var f = new NamedArray();
            f.Add("Addr2Country", "DE"); f.Add("Addr2State", "BY"); f.Add("Addr2ZIP", "80331");
            f.Add("Addr2City", "München"); f.Add("Addr2Street", "Marienplatz 1"); f.Add("Addr1City", "Bonn");
            // Index 2 reads only the Addr2 fields, so Addr1City is ignored; Addr2State is returned
            // as Region.
            var a = AcModule.CombineRecord(f, 2, EQACFlags.NONE);
            Assert.Equal(new[] { "DE", "BY", "80331", "München", "Marienplatz 1" }, new[] { a.Country, a.Region, a.ZIP, a.City, a.Street });
            // Index 0 is refused with QCrmArgumentException.
            Assert.Throws<QCrmArgumentException>(() => AcModule.CombineRecord(f, 0));
        }

        [Fact]
        public void DcModuleCombinesAndSplitsRecord()
        {
            var dc = new DcModule("org1");
            var id = Guid.NewGuid();
            var f = new NamedArray();
            f.Add("ObjectType", "2"); f.Add("ObjectId", id.ToString()); f.Add("StateCode", "1");
            f.Add("PersonName", "Anna Berg"); f.Add("Addr1ZIP", "10115"); f.Add("Addr1City", "Berlin"); f.Add("Addr1Street", "Unter den Linden");
            // CombineRecord returns one address per index. Entry 0 comes from the Addr1 fields;
            // entry 1 has no Addr2 fields, so its City is "". StateCode 1 becomes DEACTIVATED.
            QPHDBADDRESS[] r = dc.CombineRecord(f);
            Assert.Equal("Anna Berg", r[0].LastName);
            Assert.Equal("Berlin", r[0].City);
            Assert.Equal("", r[1].City);
            Assert.Equal(EQPHDBAddressState.DEACTIVATED, r[0].AddressState);

            r[0].House = "5";
            // SplitRecord joins Street and House as "street, house" into Addr1Street1, writes
            // ObjectId in the braced B format, and copies StateCode and PersonName back.
            NamedArray s = dc.SplitRecord(r[0], 1);
            Assert.Equal("Unter den Linden, 5", s["Addr1Street1"]);
            Assert.Equal(id.ToString("B"), s["ObjectId"]);
            Assert.Equal("1", s["StateCode"]);
            Assert.Equal("Anna Berg", s["PersonName"]);
            // Address index 3 is rejected with QCrmException carrying error code 257.
            var e = Assert.Throws<QCrmException>(() => dc.SplitRecord(r[0], 3));
            Assert.Equal(257u, e.ErrorCode);
        }

        [Fact]
        public void FieldsExFilterByModuleMask()
        {
            var f = new CRMFieldsEx();
            // Add takes the internal name, CRM name, a third string, the module mask and the
            // value. SetValue adds Note with mask None.
            f.Add("Addr1City", "address1_city", "", QModules.AC1 | QModules.PH, "Berlin");
            f.Add("Phone", "telephone1", "", QModules.TS1, "030");
            f.SetValue("Note", "x");
            f.Add("Phone", "telephone2", "", QModules.TS1, "040");

            // Filtering by PH|Composite keeps only Addr1City, the one field whose mask includes
            // PH, and the field keeps its full mask.
            var ph = new CRMFieldsEx(f, QModules.PH | QModules.Composite);
            Assert.Equal(1, ph.Count);
            Assert.Equal(QModules.AC1 | QModules.PH, ph.GetFieldMask("Addr1City"));
            Assert.Equal(QModules.None, f.GetFieldMask("Note"));
            Assert.Equal("telephone1", f.GetCrmName("Phone"));
            // With two Phone entries, name lookups see the first one, and Remove drops only that
            // one, which leaves telephone2.
            f.Remove("Phone");
            Assert.Equal("telephone2", f.GetCrmName("Phone"));
            // ToString joins name:value pairs with ';' in the order the fields were added.
            Assert.Equal("Addr1City:Berlin;Note:x;Phone:040", f.ToString());
        }

        [Fact]
        public void WebApiDialogDecision()
        {
            // A single-slot pool supplies the handle that each result holds.
            var handle = new Pool().Lock();
            // Builds a result with no similar objects, a blank address and the given status, then
            // returns its ShowDialog decision.
            Func<AcWebApiDialogOptions, EQACStatus, bool> show = (o, st) =>
                new AcWebApiProcessingResult(new AcProcessingResult(new AcSimilarObject[0], new QACADDRESS(), st),
                                             new AcWebApiProcessingOptions { DialogOptions = o }, handle).ShowDialog;

            Assert.Equal(AcWebApiDialogOptions.ShowOnUncorrect, new AcWebApiProcessingOptions().DialogOptions);
            // MULTIPLERESULTS counts as not correct and CORRECT does not. Flags combine, so
            // AUTOCORRECTED matches ShowOnAutocorrect. ShowAlways covers ERROR, and DoNotShow
            // hides even NOTFOUND.
            Assert.True(show(AcWebApiDialogOptions.ShowOnUncorrect, EQACStatus.MULTIPLERESULTS));
            Assert.False(show(AcWebApiDialogOptions.ShowOnUncorrect, EQACStatus.CORRECT));
            Assert.True(show(AcWebApiDialogOptions.ShowOnCorrect | AcWebApiDialogOptions.ShowOnAutocorrect, EQACStatus.AUTOCORRECTED));
            Assert.True(show(AcWebApiDialogOptions.ShowAlways, EQACStatus.ERROR));
            Assert.False(show(AcWebApiDialogOptions.DoNotShow, EQACStatus.NOTFOUND));
            var r = new AcWebApiProcessingResult(new AcProcessingResult(new AcSimilarObject[0], new QACADDRESS(), EQACStatus.CORRECT),
                                                 new AcWebApiProcessingOptions(), handle);
            // A CORRECT result with default options reports SessionId -1 even though it holds a
            // locked handle.
            Assert.Equal(-1, r.SessionId);
        }
    }
}

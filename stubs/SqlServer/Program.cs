// Stand-in for Microsoft SQL Server, part 1: the TDS 7.4 server side that System.Data.SqlClient needs:
// prelogin (no encryption), login7 with SQL logins from SqlServer.data (integrated security refused),
// SQL batches, RPC sp_executesql with parameters, transaction manager begin/commit/rollback.
// Usage: mono SqlServer.exe <port>   (listens on 127.0.0.1)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStub
{
    /// <summary>
    /// Only the rollback and the database chosen at login are restored when the reset flag is set;
    /// SQL Server's connection reset also clears other session state, such as temporary tables and
    /// SET options.
    /// </summary>
    class Program
    {
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };   // SQL_Latin1_General_CP1_CI_AS
        static Store _store;
        static long _nextTransaction;

        static void Main(string[] args)
        {
            _store = Store.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlServer.data"));
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => new Connection(client.GetStream()).Serve()) { IsBackground = true }.Start();
            }
        }

        class Connection
        {
            readonly Stream _net;
            readonly Session _session = new Session();
            int _packetSize = 4096;
            string _loginDatabase;
            long _transaction;
            MemoryStream _out = new MemoryStream();

            public Connection(Stream net) { _net = net; }

            public void Serve()
            {
                try
                {
                    byte type, status; byte[] msg;
                    while ((msg = Read(out type, out status)) != null)
                    {
                        if ((status & 0x08) != 0) Reset();
                        switch (type)
                        {
                            case 0x12: PreLogin(); break;
                            case 0x10: if (!Login(msg)) return; break;
                            case 0x01: Batch(msg); break;
                            case 0x03: Rpc(msg); break;
                            case 0x0E: Tm(msg); break;
                            case 0x06: Done(0xFD, 0x20, 0, 0); break;
                            default: Error(0, 20, "The SQL Server stand-in does not handle TDS packet type " + type + "."); Done(0xFD, 2, 0, 0); break;
                        }
                        Send();
                    }
                }
                catch (IOException) { }
                catch (Exception e) { Console.WriteLine(e); }
                finally { Rollback(); _net.Close(); }
            }

            byte[] Read(out byte type, out byte status)
            {
                var body = new MemoryStream();
                type = status = 0;
                while (true)
                {
                    var h = ReadExact(8);
                    if (h == null) return null;
                    type = h[0]; status |= h[1];
                    var data = ReadExact(((h[2] << 8) | h[3]) - 8);
                    if (data == null) return null;
                    body.Write(data, 0, data.Length);
                    if ((h[1] & 1) != 0) return body.ToArray();
                }
            }

            byte[] ReadExact(int n)
            {
                var b = new byte[n];
                for (int got = 0, k; got < n; got += k)
                    if ((k = _net.Read(b, got, n - got)) <= 0) return null;
                return b;
            }

            void Send()
            {
                var data = _out.ToArray();
                _out = new MemoryStream();
                int chunk = _packetSize - 8;
                for (int off = 0, id = 1; off < data.Length || off == 0; off += chunk, id++)
                {
                    int n = Math.Min(chunk, data.Length - off), len = n + 8;
                    bool last = off + n >= data.Length;
                    _net.Write(new byte[] { 4, (byte)(last ? 1 : 0), (byte)(len >> 8), (byte)len, 0, 0, (byte)id, 0 }, 0, 8);
                    _net.Write(data, off, n);
                    if (last) break;
                }
            }

            // ---- writing tokens ----
            void B(params byte[] b) { _out.Write(b, 0, b.Length); }
            void U16(int v) { B((byte)v, (byte)(v >> 8)); }
            void I32(long v) { B(BitConverter.GetBytes((int)v)); }
            void BVarchar(string s) { B((byte)s.Length); B(Encoding.Unicode.GetBytes(s)); }
            void UsVarchar(string s) { U16(s.Length); B(Encoding.Unicode.GetBytes(s)); }

            void Token(byte token, Action body)
            {
                var outer = _out; _out = new MemoryStream(); body();
                var b = _out.ToArray(); _out = outer;
                B(token); U16(b.Length); B(b);
            }

            void EnvChange(byte type, string value, string old) { Token(0xE3, () => { B(type); BVarchar(value); BVarchar(old); }); }
            void EnvChange(byte type, byte[] value, byte[] old) { Token(0xE3, () => { B(type, (byte)value.Length); B(value); B((byte)old.Length); B(old); }); }
            void Done(byte token, int status, int cmd, long count) { B(token); U16(status); U16(cmd); B(BitConverter.GetBytes(count)); }

            void Error(int number, byte cls, string message)
            {
                Token(0xAA, () => { I32(number); B(1, cls); UsVarchar(message); BVarchar("SqlServerStub"); BVarchar(""); I32(1); });
            }

            void PreLogin()
            {
                // VERSION 11.0.2100, ENCRYPTION = NOT_SUP, INSTOPT = 0, MARS = 0
                B(0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF);
                B(11, 0, 0x08, 0x34, 0, 0, 2, 0, 0);
            }

            bool Login(byte[] m)
            {
                Func<int, string> str = at => Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, at), BitConverter.ToUInt16(m, at + 2) * 2);
                _packetSize = Math.Max(512, Math.Min(32767, BitConverter.ToInt32(m, 8)));
                string user = str(40), db = str(68);
                var pwd = new string(Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, 44), BitConverter.ToUInt16(m, 46) * 2)
                    .Select(c => { int b = c ^ 0xA5A5; return (char)(((b & 0x0F0F) << 4) | ((b & 0xF0F0) >> 4)); }).ToArray());
                if (db.Length == 0) db = _store.DefaultDatabase;
                string failed = null;
                if ((m[25] & 0x80) != 0) failed = "Login failed. The login is from an untrusted domain and cannot be used with Integrated authentication.";
                else if (!_store.Logins.ContainsKey(user) || _store.Logins[user] != pwd) failed = "Login failed for user '" + user + "'.";
                else if (!_store.Databases.ContainsKey(db))
                {
                    Error(4060, 11, "Cannot open database \"" + db + "\" requested by the login. The login failed.");
                    failed = "Login failed for user '" + user + "'.";
                }
                if (failed != null) { Error(failed.StartsWith("Login failed for") ? 18456 : 18452, 14, failed); Done(0xFD, 2, 0, 0); Send(); return false; }
                _session.Database = _loginDatabase = db;
                EnvChange(1, db, "master");
                EnvChange(7, Collation, new byte[0]);
                Token(0xAD, () => { B(1, 0x74, 0, 0, 4); BVarchar("Microsoft SQL Server"); B(11, 0, 0x08, 0x34); });
                EnvChange(4, _packetSize.ToString(), "4096");
                Done(0xFD, 0, 0, 0);
                return true;
            }

            void Reset() { Rollback(); _session.Database = _loginDatabase; }

            void Rollback()
            {
                if (_session.Undo == null) return;
                // Undo runs straight on the shared tables, and other connections see inserts and
                // deletes before commit. SQL Server, at its default read committed level, keeps
                // uncommitted changes from other sessions.
                lock (_store) for (int i = _session.Undo.Count - 1; i >= 0; i--) _session.Undo[i]();
                _session.Undo = null;
            }

            static int Headers(byte[] m) { return BitConverter.ToInt32(m, 0); }

            void Batch(byte[] m)
            {
                int at = Headers(m);
                Execute(Encoding.Unicode.GetString(m, at, m.Length - at), null, 0xFD);
            }

            void Execute(string sql, Dictionary<string, object> args, byte done)
            {
                try
                {
                    var r = _store.Run(_session, sql, args);
                    if (r.Columns != null) { ColMetadata(r.Columns); foreach (var row in r.Rows) Row(r.Columns, row); }
                    Done(done, 0x10, r.Cmd, r.Count);
                }
                catch (SqlError e) { Error(e.Number, e.Class, e.Message); Done(done, 2, 0, 0); }
                catch (Exception e) { Error(50000, 16, e.Message); Done(done, 2, 0, 0); }
            }

            void ColMetadata(Column[] cols)
            {
                B(0x81); U16(cols.Length);
                foreach (var c in cols)
                {
                    I32(0); U16(1);
                    if (c.Type == "int") B(0x26, 4);
                    else if (c.Type == "uniqueidentifier") B(0x24, 16);
                    else { B(0xE7); U16(8000); B(Collation); }
                    BVarchar(c.Name);
                }
            }

            void Row(Column[] cols, object[] row)
            {
                B(0xD1);
                for (int i = 0; i < cols.Length; i++)
                {
                    var v = row[i];
                    if (cols[i].Type == "int") { if (v == null) B(0); else { B(4); I32((int)v); } }
                    else if (cols[i].Type == "uniqueidentifier") { if (v == null) B(0); else { B(16); B(((Guid)v).ToByteArray()); } }
                    else if (v == null) U16(0xFFFF);
                    else { var s = Encoding.Unicode.GetBytes((string)v); U16(s.Length); B(s); }
                }
            }

            // RPC: only sp_executesql (proc id 10): @stmt, @params, then the named parameters.
            void Rpc(byte[] m)
            {
                var r = new BinaryReader(new MemoryStream(m, Headers(m), m.Length - Headers(m)), Encoding.Unicode);
                int nameLen = r.ReadUInt16();
                // Only sp_executesql runs, whether given by proc id 10 or by name. Any other
                // procedure gets error 2812 here, while SQL Server runs whatever stored procedures
                // it has.
                string proc = nameLen == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "#") : new string(r.ReadChars(nameLen));
                r.ReadUInt16();
                try
                {
                    if (!string.Equals(proc, "sp_executesql", StringComparison.OrdinalIgnoreCase))
                        throw new SqlError(2812, 16, "Could not find stored procedure '" + proc + "'.");
                    var values = new List<KeyValuePair<string, object>>();
                    while (r.BaseStream.Position < r.BaseStream.Length)
                    {
                        var name = new string(r.ReadChars(r.ReadByte()));
                        r.ReadByte();
                        values.Add(new KeyValuePair<string, object>(name, Value(r)));
                    }
                    var args = values.Skip(2).ToDictionary(kv => kv.Key, kv => kv.Value, StringComparer.OrdinalIgnoreCase);
                    Execute((string)values[0].Value, args, 0xFF);
                    B(0x79); I32(0);
                    Done(0xFE, 0, 0xE0, 0);
                }
                catch (SqlError e) { Error(e.Number, e.Class, e.Message); Done(0xFE, 2, 0xE0, 0); }
            }

            static object Value(BinaryReader r)
            {
                byte type = r.ReadByte();
                if (type == 0x26 || type == 0x24)
                {
                    r.ReadByte();
                    int n = r.ReadByte();
                    if (n == 0) return null;
                    var b = r.ReadBytes(n);
                    if (type == 0x24) return new Guid(b);
                    return n == 1 ? b[0] : n == 2 ? BitConverter.ToInt16(b, 0) : n == 4 ? BitConverter.ToInt32(b, 0) : (object)BitConverter.ToInt64(b, 0);
                }
                // Only parameters of the intn, uniqueidentifier, nvarchar and nchar TDS types are
                // accepted here; SQL Server accepts parameters of its other data types as well.
                if (type != 0xE7 && type != 0xEF) throw new SqlError(8016, 16, "The SQL Server stand-in does not take parameters of TDS type 0x" + type.ToString("X2") + ".");
                int max = r.ReadUInt16();
                r.ReadBytes(5);
                if (max != 0xFFFF) { int n = r.ReadUInt16(); return n == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(n)); }
                if (r.ReadUInt64() == ulong.MaxValue) return null;
                var s = new MemoryStream();
                for (int n; (n = r.ReadInt32()) != 0;) s.Write(r.ReadBytes(n), 0, n);
                return Encoding.Unicode.GetString(s.ToArray());
            }

            // Transaction manager: 5 begin (isolation level, name), 7 commit, 8 rollback (name, flags).
            void Tm(byte[] m)
            {
                int at = Headers(m), req = BitConverter.ToUInt16(m, at);
                at += req == 5 ? 3 : 2;
                string name = Encoding.Unicode.GetString(m, at + 1, m[at]);
                try
                {
                    if (req == 5)
                    {
                        if (name.Length > 32) throw new SqlError(103, 15, "The identifier that starts with '" + name + "' is too long. Maximum length is 32.");
                        _session.Undo = _session.Undo ?? new List<Action>();
                        // A second begin inside an open transaction keeps the same id and undo
                        // list, and one commit or rollback ends the whole transaction. SQL Server
                        // counts nested begins instead and commits only at the outermost commit.
                        if (_transaction == 0) _transaction = Interlocked.Increment(ref _nextTransaction);
                        EnvChange(8, BitConverter.GetBytes(_transaction), new byte[0]);
                    }
                    else if (req == 7 || req == 8)
                    {
                        if (_session.Undo == null) throw new SqlError(req == 7 ? 3902 : 3903, 16, "The " + (req == 7 ? "COMMIT" : "ROLLBACK") + " TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                        var id = BitConverter.GetBytes(_transaction);
                        if (req == 7) _session.Undo = null; else Rollback();
                        _transaction = 0;
                        EnvChange((byte)(req == 7 ? 9 : 10), new byte[0], id);
                    }
                    else throw new SqlError(8525, 16, "The SQL Server stand-in does not handle transaction manager request " + req + ".");
                    Done(0xFD, 0, 0, 0);
                }
                catch (SqlError e) { Error(e.Number, e.Class, e.Message); Done(0xFD, 2, 0, 0); }
            }
        }
    }
}

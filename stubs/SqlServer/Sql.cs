// Stand-in for Microsoft SQL Server, part 2: in-memory databases seeded from SqlServer.data and an
// interpreter for the statement shapes the library sends (SELECT [DISTINCT] COUNT(*) | columns FROM t
// [WHERE ...] [ORDER BY ...], INSERT INTO t (...) VALUES (...), DELETE FROM t [WHERE ...]).
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Text;

namespace SqlServerStub
{
    class SqlError : Exception
    {
        public readonly int Number; public readonly byte Class;
        public SqlError(int number, byte cls, string message) : base(message) { Number = number; Class = cls; }
    }

    class Column { public string Name, Type; }

    class Table { public string Name; public List<Column> Columns = new List<Column>(); public List<object[]> Rows = new List<object[]>(); }

    class Result { public Column[] Columns; public List<object[]> Rows = new List<object[]>(); public int Count; public byte Cmd; }

    class Session { public string Database; public List<Action> Undo; }

    class Store
    {
        static readonly StringComparer Ci = StringComparer.OrdinalIgnoreCase;
        public readonly Dictionary<string, string> Logins = new Dictionary<string, string>(Ci);
        public readonly Dictionary<string, Dictionary<string, Table>> Databases = new Dictionary<string, Dictionary<string, Table>>(Ci);
        public string DefaultDatabase;

        // Lines: "login <user> <password>", "database <name>", "table <name> <col>:<type> ...",
        // "view <name> <table>", "row <v>|<v>|..." (NULL for null); '#' starts a comment line.
        public static Store Load(string path)
        {
            var s = new Store();
            Dictionary<string, Table> db = null;
            Table t = null;
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line[0] == '#') continue;
                var w = line.Split(new[] { ' ' }, 2);
                var rest = w.Length > 1 ? w[1] : "";
                var a = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                switch (w[0])
                {
                    case "login": s.Logins[a[0]] = a[1]; break;
                    case "database": s.Databases[a[0]] = db = new Dictionary<string, Table>(Ci); s.DefaultDatabase = s.DefaultDatabase ?? a[0]; break;
                    case "table":
                        t = new Table { Name = a[0] };
                        foreach (var c in a.Skip(1)) { var p = c.Split(':'); t.Columns.Add(new Column { Name = p[0], Type = p[1] }); }
                        db[t.Name] = t;
                        break;
                    case "view": db[a[0]] = db[a[1]]; break;
                    case "row":
                        var v = rest.Split('|');
                        t.Rows.Add(t.Columns.Select((c, i) => v[i] == "NULL" ? null : Coerce(v[i], c.Type)).ToArray());
                        break;
                    default: throw new InvalidDataException("bad line: " + line);
                }
            }
            return s;
        }

        public static object Coerce(object v, string type)
        {
            if (v == null) return null;
            if (type == "nvarchar") return v.ToString();
            if (type == "int")
            {
                if (v is string) { int i; if (int.TryParse(((string)v).Trim(), out i)) return i; throw new SqlError(245, 16, "Conversion failed when converting the nvarchar value '" + v + "' to data type int."); }
                if (v is Guid) throw new SqlError(206, 16, "Operand type clash: uniqueidentifier is incompatible with int");
                return Convert.ToInt32(v);
            }
            if (v is string) { Guid g; if (Guid.TryParse(((string)v).Trim(), out g)) return g; throw new SqlError(8169, 16, "Conversion failed when converting from a character string to uniqueidentifier."); }
            if (!(v is Guid)) throw new SqlError(206, 16, "Operand type clash: int is incompatible with uniqueidentifier");
            return v;
        }

        // SQL comparison: null when either side is NULL; strings case-insensitive, trailing blanks ignored.
        static int? Compare(object a, object b)
        {
            if (a == null || b == null) return null;
            if (a is Guid || b is Guid) return new SqlGuid((Guid)Coerce(a, "uniqueidentifier")).CompareTo(new SqlGuid((Guid)Coerce(b, "uniqueidentifier")));
            // Strings compare in ordinal case-insensitive order with trailing blanks dropped. The
            // SQL_Latin1_General_CP1_CI_AS collation that SQL Server reports uses dictionary
            // order, so accented or punctuated text can sort differently.
            if (a is string && b is string) return string.Compare(((string)a).TrimEnd(), ((string)b).TrimEnd(), StringComparison.OrdinalIgnoreCase);
            return ((int)Coerce(a, "int")).CompareTo((int)Coerce(b, "int"));
        }

        public Result Run(Session session, string sql, Dictionary<string, object> args)
        {
            lock (this) return new Parser(this, session, sql, args).Statement();
        }

        class Parser
        {
            readonly Store _s; readonly Session _session; readonly Dictionary<string, object> _args;
            readonly List<string> _tok = new List<string>(); int _p;
            Table _t;

            public Parser(Store s, Session session, string sql, Dictionary<string, object> args)
            {
                _s = s; _session = session; _args = args;
                for (int i = 0; i < sql.Length;)
                {
                    char c = sql[i];
                    if (char.IsWhiteSpace(c)) { i++; continue; }
                    int j = i + 1;
                    // Only single quotes start a literal here. A double-quoted identifier is a
                    // syntax error, while SQL Server with QUOTED_IDENTIFIER on reads it as a name.
                    if (c == '\'' || (char.ToUpper(c) == 'N' && j < sql.Length && sql[j] == '\''))
                    {
                        var sb = new StringBuilder("'");
                        for (j = sql.IndexOf('\'', i) + 1; ; j++)
                        {
                            if (j >= sql.Length) throw new SqlError(105, 15, "Unclosed quotation mark after the character string '" + sb.ToString(1, sb.Length - 1) + "'.");
                            if (sql[j] == '\'') { if (j + 1 < sql.Length && sql[j + 1] == '\'') j++; else break; }
                            sb.Append(sql[j]);
                        }
                        _tok.Add(sb.ToString()); i = j + 1; continue;
                    }
                    if (c == '[') j = sql.IndexOf(']', i) + 1;
                    else if (char.IsLetterOrDigit(c) || c == '_' || c == '@') while (j < sql.Length && (char.IsLetterOrDigit(sql[j]) || sql[j] == '_')) j++;
                    else if ((c == '<' || c == '>' || c == '!') && j < sql.Length && (sql[j] == '=' || sql[j] == '>')) j++;
                    if (j <= i) throw Syntax(sql.Substring(i));
                    _tok.Add(sql.Substring(i, j - i)); i = j;
                }
            }

            string Peek { get { return _p < _tok.Count ? _tok[_p] : ""; } }
            bool Is(string w) { if (!string.Equals(Peek, w, StringComparison.OrdinalIgnoreCase)) return false; _p++; return true; }
            void Expect(string w) { if (!Is(w)) throw Syntax(Peek); }
            static SqlError Syntax(string near) { return new SqlError(102, 15, "Incorrect syntax near '" + near + "'."); }
            string Name() { var n = Peek; if (n.Length == 0 || !(char.IsLetter(n[0]) || n[0] == '_' || n[0] == '[')) throw Syntax(n); _p++; return n.Trim('[', ']'); }

            void From()
            {
                var name = Name();
                Dictionary<string, Table> db;
                if (!_s.Databases.TryGetValue(_session.Database, out db) || !db.TryGetValue(name, out _t))
                    throw new SqlError(208, 16, "Invalid object name '" + name + "'.");
            }

            int Col(string name)
            {
                int i = _t.Columns.FindIndex(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
                if (i < 0) throw new SqlError(207, 16, "Invalid column name '" + name + "'.");
                return i;
            }

            public Result Statement()
            {
                Result r;
                if (Is("SELECT")) r = Select();
                else if (Is("INSERT")) r = Insert();
                else if (Is("DELETE")) r = Delete();
                else throw new SqlError(2812, 16, "The SQL Server stand-in does not run '" + Peek + "' statements.");
                Is(";");
                // Only one statement per batch is taken, and anything after it, including a second
                // statement, is error 102. SQL Server runs every statement in a batch.
                if (_p < _tok.Count) throw Syntax(Peek);
                return r;
            }

            Result Select()
            {
                bool distinct = Is("DISTINCT"), count = false;
                var names = new List<string>();
                if (Is("COUNT")) { Expect("("); Expect("*"); Expect(")"); count = true; }
                else do names.Add(Name()); while (Is(","));
                Expect("FROM"); From();
                var idx = names.Select(Col).ToArray();
                var rows = Where().Select(row => idx.Select(i => row[i]).ToArray()).ToList();
                if (count) rows = new List<object[]> { new object[] { rows.Count } };
                if (distinct) rows = rows.GroupBy(row => string.Join("\u0001", row.Select(v => v == null ? "\u0002" : v.ToString().TrimEnd().ToUpperInvariant()))).Select(g => g.First()).ToList();
                if (Is("ORDER"))
                {
                    Expect("BY");
                    var keys = new List<KeyValuePair<int, int>>();
                    // ORDER BY may only name selected columns here, so with COUNT(*) it always
                    // fails. SQL Server can also sort by columns that are not selected when there
                    // is no DISTINCT.
                    do { int k = Array.IndexOf(idx, Col(Name())); if (k < 0) throw Syntax("ORDER BY"); keys.Add(new KeyValuePair<int, int>(k, Is("DESC") ? -1 : 1)); Is("ASC"); } while (Is(","));
                    rows.Sort((x, y) => keys.Select(k => (x[k.Key] == null ? (y[k.Key] == null ? 0 : -1) : y[k.Key] == null ? 1 : Compare(x[k.Key], y[k.Key]).Value) * k.Value).FirstOrDefault(c => c != 0));
                }
                var cols = count ? new[] { new Column { Name = "", Type = "int" } } : idx.Select(i => _t.Columns[i]).ToArray();
                return new Result { Columns = cols, Rows = rows, Count = rows.Count, Cmd = 0xC1 };
            }

            Result Insert()
            {
                Expect("INTO"); From(); Expect("(");
                var idx = new List<int>();
                do idx.Add(Col(Name())); while (Is(","));
                Expect(")"); Expect("VALUES"); Expect("(");
                var vals = new List<Func<object[], object>>();
                do vals.Add(Operand()); while (Is(","));
                Expect(")");
                if (vals.Count != idx.Count) throw new SqlError(idx.Count > vals.Count ? 109 : 110, 15, "There are " + (idx.Count > vals.Count ? "more" : "fewer") + " columns in the INSERT statement than values specified in the VALUES clause.");
                // Columns left out of the insert list stay NULL, and no defaults, identity values,
                // NOT NULL or key constraints are applied. SQL Server enforces those where the
                // table declares them.
                var row = new object[_t.Columns.Count];
                for (int i = 0; i < idx.Count; i++) row[idx[i]] = Coerce(vals[i](null), _t.Columns[idx[i]].Type);
                var t = _t;
                t.Rows.Add(row);
                if (_session.Undo != null) _session.Undo.Add(() => t.Rows.Remove(row));
                return new Result { Count = 1, Cmd = 0xC3 };
            }

            Result Delete()
            {
                Expect("FROM"); From();
                var t = _t;
                var gone = Where().ToList();
                foreach (var row in gone)
                {
                    int at = t.Rows.IndexOf(row);
                    t.Rows.RemoveAt(at);
                    if (_session.Undo != null) _session.Undo.Add(() => t.Rows.Insert(at, row));
                }
                return new Result { Count = gone.Count, Cmd = 0xC4 };
            }

            List<object[]> Where()
            {
                if (!Is("WHERE")) return _t.Rows.ToList();
                var cond = Or();
                return _t.Rows.Where(r => cond(r) == true).ToList();
            }

            Func<object[], bool?> Or()
            {
                var a = And();
                while (Is("OR")) { var l = a; var r = And(); a = x => { var u = l(x); if (u == true) return true; var v = r(x); return v == true ? true : u == null || v == null ? (bool?)null : false; }; }
                return a;
            }

            Func<object[], bool?> And()
            {
                var a = Predicate();
                while (Is("AND")) { var l = a; var r = Predicate(); a = x => { var u = l(x); if (u == false) return false; var v = r(x); return v == false ? false : u == null || v == null ? (bool?)null : true; }; }
                return a;
            }

            Func<object[], bool?> Predicate()
            {
                if (Is("(")) { var e = Or(); Expect(")"); return e; }
                var a = Operand();
                var op = Peek; _p++;
                var b = Operand();
                Func<int, bool> test;
                switch (op)
                {
                    case "=": test = c => c == 0; break;
                    case "<>": case "!=": test = c => c != 0; break;
                    case "<": test = c => c < 0; break;
                    case ">": test = c => c > 0; break;
                    case "<=": test = c => c <= 0; break;
                    case ">=": test = c => c >= 0; break;
                    default: throw Syntax(op);
                }
                return x => { var c = Compare(a(x), b(x)); return c == null ? (bool?)null : test(c.Value); };
            }

            Func<object[], object> Operand()
            {
                var w = Peek;
                if (w.StartsWith("'")) { _p++; return x => w.Substring(1); }
                if (w.StartsWith("@"))
                {
                    _p++; object v;
                    if (_args == null || !_args.TryGetValue(w, out v)) throw new SqlError(137, 15, "Must declare the scalar variable \"" + w + "\".");
                    return x => v;
                }
                if (w.Length > 0 && char.IsDigit(w[0])) { _p++; var n = (object)int.Parse(w); return x => n; }
                if (Is("NULL")) return x => null;
                int i = Col(Name());
                return x => x[i];
            }
        }
    }
}

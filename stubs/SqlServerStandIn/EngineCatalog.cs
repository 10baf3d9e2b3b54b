// A stand-in for Microsoft SQL Server, used because none runs here.
// The engine, its catalogs (one SQLite file per database) and the object catalog behind
// sys.objects / sys.indexes / OBJECT_ID.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    public sealed class Engine
    {
        internal readonly object Lock = new object();
        readonly string dataFolder, scriptFolder;
        readonly Dictionary<string, Catalog> catalogs = new Dictionary<string, Catalog>(StringComparer.OrdinalIgnoreCase);

        public Engine(string dataFolder, string scriptFolder)
        {
            this.dataFolder = Path.GetFullPath(dataFolder);
            this.scriptFolder = scriptFolder ?? "";
            Directory.CreateDirectory(this.dataFolder);
        }

        public Session Open(string database)
        {
            lock (Lock) return new Session(this, GetCatalog(string.IsNullOrEmpty(database) ? "master" : database));
        }

        /// <summary>
        /// A database name that has no file yet gets a new SQLite file here, seeded from the
        /// same-named .sql script when there is one. SQL Server would instead refuse to open a
        /// database that does not exist.
        /// </summary>
        internal Catalog GetCatalog(string name)
        {
            if (catalogs.TryGetValue(name, out var c)) return c;
            string safe = new string(name.ToLowerInvariant().Select(ch => char.IsLetterOrDigit(ch) || ch == '_' || ch == '-' ? ch : '_').ToArray());
            string file = Path.Combine(dataFolder, safe + ".db");
            bool fresh = !File.Exists(file);
            c = new Catalog(name, file);
            catalogs[name] = c;
            if (fresh && Directory.Exists(scriptFolder))
            {
                string script = Directory.GetFiles(scriptFolder, "*.sql").FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals(name, StringComparison.OrdinalIgnoreCase));
                if (script != null) new Session(this, c).RunScript(File.ReadAllText(script).Replace("$(DataFolder)", dataFolder), Path.GetFileName(script));
            }
            return c;
        }
    }

    sealed class ColInfo
    {
        public string Name { get; set; } = "";
        public string Type { get; set; } = "";
        public bool Nullable { get; set; } = true;
        public bool Identity { get; set; }
        [System.Text.Json.Serialization.JsonIgnore] public TType T;
    }

    sealed class TableInfo
    {
        public string Name { get; set; } = "";
        public string SqlName { get; set; } = "";     // the SQLite table or view
        public string PkName { get; set; }
        public long IdentSeed { get; set; } = 1;
        public long IdentIncr { get; set; } = 1;
        public List<ColInfo> Cols { get; set; } = new List<ColInfo>();
        [System.Text.Json.Serialization.JsonIgnore] public bool IsView;
        [System.Text.Json.Serialization.JsonIgnore] public long ObjectId;
        [System.Text.Json.Serialization.JsonIgnore] public long? IdentLast;   // last identity value issued (null: none yet)
        public ColInfo Col(string n) => Cols.FirstOrDefault(c => c.Name.Equals(n, StringComparison.OrdinalIgnoreCase));
        public ColInfo IdentityCol => Cols.FirstOrDefault(c => c.Identity);
        public void Fix() { foreach (var c in Cols) c.T = TType.Parse(c.Type); }
    }

    // A stored procedure or function: its CREATE text and parsed definition.
    sealed class Module
    {
        public string Name = "", Type = "", Text = "";
        public long ObjectId;
        public IList<ProcedureParameter> Params;
        public StatementList Body;
        public TType RetType;          // scalar function
        public QueryExpression Inline; // inline table-valued function
    }

    sealed class Catalog
    {
        public readonly string Name;
        public readonly SqliteConnection Conn;
        public readonly Dictionary<string, TableInfo> Tables = new Dictionary<string, TableInfo>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, Module> Modules = new Dictionary<string, Module>(StringComparer.OrdinalIgnoreCase);
        public SqlErr Pending;       // an error raised inside a SQLite callback
        public Session Current;      // the session being served (for scalar UDF callbacks)
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public Catalog(string name, string file)
        {
            Name = name;
            Conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Pooling = false }.ToString());
            Conn.Open();
            Conn.CreateCollation("TSQL", (a, b) => string.Compare(a.TrimEnd(' '), b.TrimEnd(' '), CultureInfo.InvariantCulture, CompareOptions.IgnoreCase));
            RegisterFunctions();
            Exec("PRAGMA synchronous=OFF; PRAGMA journal_mode=TRUNCATE;");
            Exec(@"CREATE TABLE IF NOT EXISTS __objects(object_id INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT COLLATE TSQL, type TEXT,
                    parent_object_id INTEGER, def TEXT, ident INTEGER, create_date TEXT);
                CREATE VIEW IF NOT EXISTS sys_objects AS SELECT object_id, name, substr(type || ' ', 1, 2) AS type FROM __objects WHERE type <> 'IX';
                CREATE VIEW IF NOT EXISTS sys_indexes AS SELECT parent_object_id AS object_id, name FROM __objects WHERE type = 'IX';");
            // sys.objects here offers only object_id, name and type, and sys.indexes only
            // object_id and name. SQL Server's catalog views have many more columns.
            AddView("sys.objects", "sys_objects", "object_id int,name nvarchar(128),type char(2)");
            AddView("sys.indexes", "sys_indexes", "object_id int,name nvarchar(128)");
            Load();
        }

        void AddView(string name, string sqlName, string cols)
        {
            var t = new TableInfo { Name = name, SqlName = sqlName, IsView = true };
            foreach (var c in cols.Split(','))
            {
                var p = c.Split(' ', 2);
                t.Cols.Add(new ColInfo { Name = p[0], Type = p[1] });
            }
            t.Fix();
            Tables[name] = t;
        }

        public void Exec(string sql, params object[] ps)
        {
            using var cmd = Conn.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < ps.Length; i++) cmd.Parameters.AddWithValue("$" + (i + 1), ps[i] ?? DBNull.Value);
            cmd.ExecuteNonQuery();
        }

        public object Scalar(string sql, params object[] ps)
        {
            using var cmd = Conn.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < ps.Length; i++) cmd.Parameters.AddWithValue("$" + (i + 1), ps[i] ?? DBNull.Value);
            var v = cmd.ExecuteScalar();
            return v is DBNull ? null : v;
        }

        void Load()
        {
            using var cmd = Conn.CreateCommand();
            cmd.CommandText = "SELECT object_id, name, type, def, ident FROM __objects WHERE type <> 'IX'";
            using var r = cmd.ExecuteReader();
            while (r.Read())
            {
                long id = r.GetInt64(0);
                string name = r.GetString(1), type = r.GetString(2), def = r.IsDBNull(3) ? "" : r.GetString(3);
                if (type == "U")
                {
                    var t = JsonSerializer.Deserialize<TableInfo>(def);
                    t.Fix();
                    t.ObjectId = id;
                    t.IdentLast = r.IsDBNull(4) ? null : r.GetInt64(4);
                    Tables[name] = t;
                }
                else
                {
                    try
                    {
                        var m = ParseModule(def);
                        if (m != null) { m.ObjectId = id; Modules[name] = m; }
                    }
                    catch (Exception e) { Console.Error.WriteLine("SqlServerStandIn: cannot load " + name + ": " + e.Message); }
                }
            }
        }

        public static Module ParseModule(string text)
        {
            var frag = Session.Parse(text);
            var st = frag.Batches.SelectMany(b => b.Statements).FirstOrDefault();
            var m = new Module { Text = text };
            switch (st)
            {
                case CreateProcedureStatement p:
                    m.Name = p.ProcedureReference.Name.BaseIdentifier.Value;
                    m.Type = "P";
                    m.Params = p.Parameters;
                    m.Body = p.StatementList;
                    return m;
                case FunctionStatementBody f:
                    m.Name = f.Name.BaseIdentifier.Value;
                    m.Params = f.Parameters;
                    m.Body = f.StatementList;
                    if (f.ReturnType is ScalarFunctionReturnType s) { m.Type = "FN"; m.RetType = Session.TypeOf(s.DataType, 1); }
                    else { m.Type = "IF"; m.Inline = ((SelectFunctionReturnType)f.ReturnType).SelectStatement.QueryExpression; }
                    return m;
            }
            return null;
        }

        public bool Exists(string name) => Tables.ContainsKey(name) || Modules.ContainsKey(name);

        public long AddObject(string name, string type, long parent, string def)
        {
            Exec("INSERT INTO __objects(name, type, parent_object_id, def, create_date) VALUES ($1,$2,$3,$4,$5)", name, type, parent, def, DateTime.Now.ToString(Val.DateFmt, Inv));
            return (long)Scalar("SELECT last_insert_rowid()");
        }

        public void SaveIdent(TableInfo t) => Exec("UPDATE __objects SET ident = $1 WHERE object_id = $2", t.IdentLast, t.ObjectId);

        public object ObjectId(string name)
        {
            if (name == null) return null;
            // OBJECT_ID here looks up only the last part of the name, so schema and database
            // prefixes are ignored. SQL Server resolves the name within the schema and database it
            // is given.
            var v = Scalar("SELECT object_id FROM __objects WHERE name = $1 AND type <> 'IX'", Session.SplitName(name)[^1]);
            return v == null ? null : Convert.ToInt64(v);
        }

        // ---- functions called from the SQLite statements the translator writes ----
        static object A(object x) => x is DBNull ? null : x;
        static object R(object x) => x ?? DBNull.Value;

        object Guard(Func<object> f)
        {
            try { return R(f()); }
            catch (SqlErr e) { Pending ??= e; throw; }
        }

        void Fn(string name, Func<object[], object> f) => Conn.CreateFunction<object>(name, args => Guard(() => f(args)), false);

        static string S(object x) => x is string s ? s : x == null ? null : Convert.ToString(x, Inv);
        static long L(object x) => Convert.ToInt64(x, Inv);
        static DateTime D(object x) => Val.ParseDate(S(x));

        void RegisterFunctions()
        {
            Fn("tsql_conv", a => Val.Conv(A(a[0]), TType.Parse(S(a[1])), TType.Parse(S(a[2]), 30), a.Length > 3 && A(a[3]) != null ? (int)L(a[3]) : -1));
            Fn("tsql_getdate", a => DateTime.Now.ToString(Val.DateFmt, Inv));
            Fn("tsql_dateadd", a => A(a[1]) == null || A(a[2]) == null ? null : DateAdd(S(a[0]), L(a[1]), D(a[2])).ToString(Val.DateFmt, Inv));
            Fn("tsql_replace", a =>
            {
                string s = S(A(a[0])), p = S(A(a[1])), r = S(A(a[2]));
                if (s == null || p == null || r == null) return null;
                if (p == "") return s;
                return Regex.Replace(s, Regex.Escape(p), r.Replace("$", "$$"), RegexOptions.IgnoreCase);
            });
            Fn("tsql_substring", a =>
            {
                string s = S(A(a[0]));
                if (s == null || A(a[1]) == null || A(a[2]) == null) return null;
                long st = L(a[1]), len = L(a[2]);
                if (len < 0) throw new SqlErr(537, "Invalid length parameter passed to the LEFT or SUBSTRING function.");
                long from = Math.Max(st, 1), to = Math.Min(st + len, s.Length + 1);
                return to <= from ? "" : s.Substring((int)from - 1, (int)(to - from));
            });
            Fn("tsql_upper", a => S(A(a[0]))?.ToUpperInvariant());
            Fn("tsql_objectid", a => ObjectId(S(A(a[0]))));
            Fn("tsql_udf", a => Current.CallScalarUdf(S(a[0]), a.Skip(1).Select(A).ToArray()));
            // HASHBYTES of a string (SHA2_256, the one algorithm the host scripts use), as SQL Server hashes nvarchar: UTF-16LE.
            Fn("tsql_hashbytes", a => S(A(a[1])) is string v ? SHA256.HashData(Encoding.Unicode.GetBytes(v)) : null);
        }

        static string Part(string p) => p.ToLowerInvariant() switch
        {
            "year" or "yy" or "yyyy" => "y", "quarter" or "qq" or "q" => "q", "month" or "mm" or "m" => "m",
            "dayofyear" or "dy" or "y" => "dy", "day" or "dd" or "d" => "d", "week" or "wk" or "ww" => "wk", "weekday" or "dw" or "w" => "dw",
            "hour" or "hh" => "h", "minute" or "mi" or "n" => "mi", "second" or "ss" or "s" => "s", "millisecond" or "ms" => "ms",
            var x => throw new SqlErr(155, $"'{x}' is not a recognized datepart option.")
        };

        static DateTime DateAdd(string part, long n, DateTime d) => Part(part) switch
        {
            "y" => d.AddYears((int)n), "q" => d.AddMonths((int)n * 3), "m" => d.AddMonths((int)n), "dy" or "d" or "dw" => d.AddDays(n), "wk" => d.AddDays(7 * n),
            "h" => d.AddHours(n), "mi" => d.AddMinutes(n), "s" => d.AddSeconds(n), _ => d.AddMilliseconds(n)
        };
    }
}

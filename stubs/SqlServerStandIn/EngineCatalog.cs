// A stand-in for Microsoft SQL Server, used because none runs here.
// The engine, its catalogs (one SQLite file per database) and the object catalog behind
// sys.objects / sys.indexes / OBJECT_ID.
using System.Globalization;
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
        public string Default { get; set; }   // T-SQL expression text, or null
        [System.Text.Json.Serialization.JsonIgnore] public TType T;
        [System.Text.Json.Serialization.JsonIgnore] public ScalarExpression DefaultExpr;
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
                CREATE VIEW IF NOT EXISTS sys_objects AS SELECT object_id, name, substr(type || ' ', 1, 2) AS type,
                    CASE type WHEN 'U' THEN 'USER_TABLE' WHEN 'P' THEN 'SQL_STORED_PROCEDURE' WHEN 'FN' THEN 'SQL_SCALAR_FUNCTION'
                    WHEN 'IF' THEN 'SQL_INLINE_TABLE_VALUED_FUNCTION' WHEN 'TF' THEN 'SQL_TABLE_VALUED_FUNCTION' WHEN 'V' THEN 'VIEW' ELSE type END AS type_desc,
                    1 AS schema_id, 0 AS parent_object_id, 0 AS principal_id, create_date, create_date AS modify_date, 0 AS is_ms_shipped
                    FROM __objects WHERE type <> 'IX';
                CREATE VIEW IF NOT EXISTS sys_indexes AS SELECT parent_object_id AS object_id, name, object_id AS index_id, 2 AS type, 'NONCLUSTERED' AS type_desc, 0 AS is_unique
                    FROM __objects WHERE type = 'IX';
                CREATE VIEW IF NOT EXISTS sys_tables AS SELECT object_id, name, 'U ' AS type, 1 AS schema_id FROM __objects WHERE type = 'U';
                CREATE VIEW IF NOT EXISTS sys_procedures AS SELECT object_id, name, 'P ' AS type, 1 AS schema_id FROM __objects WHERE type = 'P';
                CREATE VIEW IF NOT EXISTS sys_schemas AS SELECT 1 AS schema_id, 'dbo' AS name;
                CREATE VIEW IF NOT EXISTS information_schema_tables AS SELECT '' AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, name AS TABLE_NAME, 'BASE TABLE' AS TABLE_TYPE FROM __objects WHERE type = 'U';
                CREATE VIEW IF NOT EXISTS information_schema_routines AS SELECT 'dbo' AS ROUTINE_SCHEMA, name AS ROUTINE_NAME, CASE type WHEN 'P' THEN 'PROCEDURE' ELSE 'FUNCTION' END AS ROUTINE_TYPE FROM __objects WHERE type IN ('P','FN','IF','TF');");
            AddView("sys.objects", "sys_objects", "object_id int,name nvarchar(128),type char(2),type_desc nvarchar(60),schema_id int,parent_object_id int,principal_id int,create_date datetime,modify_date datetime,is_ms_shipped bit");
            AddView("sys.indexes", "sys_indexes", "object_id int,name nvarchar(128),index_id int,type tinyint,type_desc nvarchar(60),is_unique bit");
            AddView("sys.tables", "sys_tables", "object_id int,name nvarchar(128),type char(2),schema_id int");
            AddView("sys.procedures", "sys_procedures", "object_id int,name nvarchar(128),type char(2),schema_id int");
            AddView("sys.schemas", "sys_schemas", "schema_id int,name nvarchar(128)");
            AddView("information_schema.tables", "information_schema_tables", "TABLE_CATALOG nvarchar(128),TABLE_SCHEMA nvarchar(128),TABLE_NAME nvarchar(128),TABLE_TYPE varchar(10)");
            AddView("information_schema.routines", "information_schema_routines", "ROUTINE_SCHEMA nvarchar(128),ROUTINE_NAME nvarchar(128),ROUTINE_TYPE nvarchar(20)");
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
                case ProcedureStatementBody p when st is CreateProcedureStatement || st is AlterProcedureStatement || st is CreateOrAlterProcedureStatement:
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
                    else if (f.ReturnType is SelectFunctionReturnType sel) { m.Type = "IF"; m.Inline = sel.SelectStatement.QueryExpression; }
                    else throw new SqlErr(50000, "Only scalar and inline table-valued functions are supported.");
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

        public void SaveTable(TableInfo t) => Exec("UPDATE __objects SET def = $1, ident = $2 WHERE object_id = $3", JsonSerializer.Serialize(t), t.IdentLast, t.ObjectId);

        public void SaveIdent(TableInfo t) => Exec("UPDATE __objects SET ident = $1 WHERE object_id = $2", t.IdentLast, t.ObjectId);

        public object ObjectId(string name, string type)
        {
            if (name == null) return null;
            var parts = Session.SplitName(name);
            string n = parts[^1];
            if (parts.Count >= 2 && parts[^2].Equals("sys", StringComparison.OrdinalIgnoreCase)) return null;
            var v = Scalar("SELECT object_id FROM __objects WHERE name = $1 AND type <> 'IX'" + (string.IsNullOrWhiteSpace(type) ? "" : " AND type = $2 COLLATE TSQL"), n, type?.Trim());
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
            Fn("tsql_getutcdate", a => DateTime.UtcNow.ToString(Val.DateFmt, Inv));
            Fn("tsql_dateadd", a => A(a[1]) == null || A(a[2]) == null ? null : DateAdd(S(a[0]), L(a[1]), D(a[2])).ToString(Val.DateFmt, Inv));
            Fn("tsql_datediff", a => A(a[1]) == null || A(a[2]) == null ? null : DateDiff(S(a[0]), D(a[1]), D(a[2])));
            Fn("tsql_datepart", a => A(a[1]) == null ? null : DatePart(S(a[0]), D(a[1])));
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
            Fn("tsql_left", a => A(a[0]) == null || A(a[1]) == null ? null : S(a[0]).Substring(0, (int)Math.Clamp(L(a[1]), 0, S(a[0]).Length)));
            Fn("tsql_right", a => { if (A(a[0]) == null || A(a[1]) == null) return null; string s = S(a[0]); int n = (int)Math.Clamp(L(a[1]), 0, s.Length); return s.Substring(s.Length - n); });
            Fn("tsql_upper", a => S(A(a[0]))?.ToUpperInvariant());
            Fn("tsql_lower", a => S(A(a[0]))?.ToLowerInvariant());
            Fn("tsql_len", a => A(a[0]) == null ? null : (object)(long)S(a[0]).TrimEnd(' ').Length);
            Fn("tsql_datalength", a => A(a[0]) switch { null => null, byte[] b => (long)b.Length, string s => (long)s.Length * 2, _ => 8L });
            Fn("tsql_ltrim", a => S(A(a[0]))?.TrimStart(' '));
            Fn("tsql_rtrim", a => S(A(a[0]))?.TrimEnd(' '));
            Fn("tsql_trim", a => S(A(a[0]))?.Trim(' '));
            Fn("tsql_charindex", a =>
            {
                string f = S(A(a[0])), s = S(A(a[1]));
                if (f == null || s == null) return null;
                int st = a.Length > 2 && A(a[2]) != null ? Math.Max(0, (int)L(a[2]) - 1) : 0;
                if (f == "" || st > s.Length) return 0L;
                return (long)(s.IndexOf(f, st, StringComparison.OrdinalIgnoreCase) + 1);
            });
            Fn("tsql_replicate", a => A(a[0]) == null || A(a[1]) == null || L(a[1]) < 0 ? null : string.Concat(Enumerable.Repeat(S(a[0]), (int)L(a[1]))));
            Fn("tsql_space", a => A(a[0]) == null ? null : new string(' ', (int)Math.Max(0, L(a[0]))));
            Fn("tsql_reverse", a => S(A(a[0])) is string s ? new string(s.Reverse().ToArray()) : null);
            Fn("tsql_newid", a => Guid.NewGuid().ToString().ToUpperInvariant());
            Fn("tsql_isnumeric", a => A(a[0]) switch { null => 0L, long or double => 1L, var x => double.TryParse(S(x), NumberStyles.Float | NumberStyles.AllowThousands, Inv, out _) ? 1L : 0L });
            Fn("tsql_isdate", a => { try { if (A(a[0]) == null) return 0L; Val.StrToDate(S(a[0])); return 1L; } catch (SqlErr) { return 0L; } });
            Fn("tsql_like", a =>
            {
                string s = S(A(a[0])), p = S(A(a[1]));
                if (s == null || p == null) return null;
                string esc = a.Length > 2 ? S(A(a[2])) : null;
                return Regex.IsMatch(s, LikeRx(p, esc), RegexOptions.IgnoreCase | RegexOptions.Singleline) ? 1L : 0L;
            });
            Fn("tsql_objectid", a => ObjectId(S(A(a[0])), a.Length > 1 ? S(A(a[1])) : null));
            Fn("tsql_objectname", a => A(a[0]) == null ? null : Scalar("SELECT name FROM __objects WHERE object_id = $1", L(a[0])));
            Fn("tsql_ceiling", a => A(a[0]) switch { null => null, long l => l, var x => Math.Ceiling(Convert.ToDouble(x, Inv)) });
            Fn("tsql_floor", a => A(a[0]) switch { null => null, long l => l, var x => Math.Floor(Convert.ToDouble(x, Inv)) });
            Fn("tsql_round", a => A(a[0]) switch
            {
                null => null,
                long l => a.Length > 1 && L(a[1]) < 0 ? (long)(Math.Round(l / Math.Pow(10, -L(a[1])), MidpointRounding.AwayFromZero) * Math.Pow(10, -L(a[1]))) : l,
                var x => Math.Round(Convert.ToDouble(x, Inv), (int)Math.Clamp(a.Length > 1 ? L(a[1]) : 0, 0, 15), MidpointRounding.AwayFromZero)
            });
            Fn("tsql_div", a =>
            {
                object x = A(a[0]), y = A(a[1]);
                if (x == null || y == null) return null;
                if (x is long lx && y is long ly) { if (ly == 0) throw new SqlErr(8134, "Divide by zero error encountered."); return lx / ly; }
                double dy = Convert.ToDouble(y, Inv);
                if (dy == 0) throw new SqlErr(8134, "Divide by zero error encountered.");
                return Convert.ToDouble(x, Inv) / dy;
            });
            Fn("tsql_udf", a => Current.CallScalarUdf(S(a[0]), a.Skip(1).Select(A).ToArray()));
            Fn("tsql_error", a => throw new SqlErr((int)L(a[0]), S(a[1]), a.Length > 2 ? (int)L(a[2]) : 0));
        }

        static string LikeRx(string p, string esc)
        {
            var sb = new StringBuilder("^");
            for (int i = 0; i < p.Length; i++)
            {
                char c = p[i];
                if (esc != null && esc.Length == 1 && c == esc[0] && i + 1 < p.Length) { sb.Append(Regex.Escape(p[++i].ToString())); continue; }
                if (c == '%') sb.Append(".*");
                else if (c == '_') sb.Append('.');
                else if (c == '[')
                {
                    int j = p.IndexOf(']', i + 1);
                    if (j < 0) { sb.Append("\\["); continue; }
                    string set = p.Substring(i + 1, j - i - 1);
                    sb.Append('[').Append(set.StartsWith("^") ? "^" + set.Substring(1).Replace("\\", "\\\\") : set.Replace("\\", "\\\\")).Append(']');
                    i = j;
                }
                else sb.Append(Regex.Escape(c.ToString()));
            }
            return sb.Append('$').ToString();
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

        static long DateDiff(string part, DateTime a, DateTime b) => Part(part) switch
        {
            "y" => b.Year - a.Year, "q" => (b.Year - a.Year) * 4 + (b.Month - 1) / 3 - (a.Month - 1) / 3, "m" => (b.Year - a.Year) * 12 + b.Month - a.Month,
            "dy" or "d" or "dw" => (long)(b.Date - a.Date).TotalDays, "wk" => (long)((b.Date.AddDays(-(int)b.DayOfWeek) - a.Date.AddDays(-(int)a.DayOfWeek)).TotalDays / 7),
            "h" => (long)(Trunc(b, TimeSpan.TicksPerHour) - Trunc(a, TimeSpan.TicksPerHour)).TotalHours,
            "mi" => (long)(Trunc(b, TimeSpan.TicksPerMinute) - Trunc(a, TimeSpan.TicksPerMinute)).TotalMinutes,
            "s" => (long)(Trunc(b, TimeSpan.TicksPerSecond) - Trunc(a, TimeSpan.TicksPerSecond)).TotalSeconds,
            _ => (long)(b - a).TotalMilliseconds
        };

        static DateTime Trunc(DateTime d, long ticks) => new DateTime(d.Ticks - d.Ticks % ticks);

        static long DatePart(string part, DateTime d) => Part(part) switch
        {
            "y" => d.Year, "q" => (d.Month - 1) / 3 + 1, "m" => d.Month, "dy" => d.DayOfYear, "d" => d.Day, "dw" => (int)d.DayOfWeek + 1,
            "wk" => CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(d, CalendarWeekRule.FirstDay, DayOfWeek.Sunday),
            "h" => d.Hour, "mi" => d.Minute, "s" => d.Second, _ => d.Millisecond
        };
    }
}

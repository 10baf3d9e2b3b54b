// A stand-in for Microsoft SQL Server, used because none runs here.
// The T-SQL interpreter: batches, RPC calls, procedures, control flow, variables, DDL and DML.
// Queries and expressions are translated to SQLite SQL by Tr (EngineSql.cs).
using System.Text;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    sealed class Var { public TType T; public object V; }

    // One scope of variables: a batch, a procedure call, a function call or a dynamic SQL call.
    sealed class Frame
    {
        public readonly Dictionary<string, Var> Vars = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
        public bool Returned, Breaking, Continuing;
        public object Ret; public TType RetT = TType.Int;
    }

    // An argument of a procedure call: from an RPC or from EXEC.
    sealed class Arg
    {
        public string Name = "";
        public object V; public TType T = TType.Unknown;
        public bool Out, Default;
        public Action<object, TType> Back;   // receives an OUTPUT parameter's final value
    }

    sealed class ConsoleSink : IResultSink
    {
        readonly string where;
        public ConsoleSink(string where) { this.where = where; }
        public void Rows(IList<Column> columns, IList<object[]> rows) { }
        public void Done(long rowCount, bool hasCount) { }
        public void Error(int number, string message) => Console.Error.WriteLine($"SqlServerStandIn: {where}: Msg {number}: {message}");
    }

    public sealed partial class Session
    {
        readonly Engine engine;
        internal readonly Catalog Cat;
        internal bool NoCount;
        internal object Identity;
        internal int Error;
        internal long RowCount;
        internal int CaughtNum; internal string CaughtMsg;
        IResultSink sink;
        int depth, tryDepth;

        internal Session(Engine engine, Catalog cat) { this.engine = engine; Cat = cat; }

        public string Database => Cat.Name;

        public void Reset() { NoCount = false; Identity = null; Error = 0; RowCount = 0; }

        public void ExecuteBatch(string sql, IResultSink sink)
        {
            lock (engine.Lock) Top(sink, () => RunText(sql));
        }

        public void ExecuteRpc(string procName, IList<RpcParam> ps, IResultSink sink)
        {
            lock (engine.Lock) Top(sink, () =>
            {
                var args = new List<Arg>();
                foreach (var p in ps)
                {
                    var clientT = TType.Parse(p.TypeDecl, -1);
                    var rp = p;
                    args.Add(new Arg
                    {
                        Name = p.Name ?? "", V = Val.FromClr(p.Value), T = clientT, Out = p.IsOutput, Default = p.IsDefault,
                        Back = (v, t) => rp.Value = Val.ToClr(Val.Conv(v, t, clientT), clientT)
                    });
                }
                Call(procName, args, true);
            });
        }

        internal void RunScript(string text, string name)
        {
            var sinkC = new ConsoleSink(name);
            TSqlScript script;
            try { script = Parse(text); }
            catch (SqlErr e) { sinkC.Error(e.Num, e.Message); return; }
            foreach (var b in script.Batches)
                lock (engine.Lock) Top(sinkC, () => RunList(b.Statements, new Frame()));
        }

        void Top(IResultSink s, Action a)
        {
            var prevSink = sink; var prevCur = Cat.Current;
            sink = s; Cat.Current = this; depth = 0; tryDepth = 0;
            try { Cat.Exec("BEGIN"); } catch (SqliteException) { }   // still inside a transaction a failed COMMIT left open
            try { a(); }
            catch (SqlErr e) { Report(e); }
            catch (Exception e) { Console.Error.WriteLine("SqlServerStandIn: internal error: " + e); sink.Error(50000, "Internal error in the SQL Server stand-in: " + e.Message); }
            finally
            {
                try { Cat.Exec("COMMIT"); } catch (Exception e) { Console.Error.WriteLine("SqlServerStandIn: commit: " + e.Message); }
                sink = prevSink; Cat.Current = prevCur;
            }
        }

        void Report(SqlErr e)
        {
            if (e.Reported) return;
            e.Reported = true;
            Error = e.Num;
            sink?.Error(e.Num, e.Message);
        }

        // ---------------------------------------------------------------- parsing

        static readonly Dictionary<string, TSqlScript> parseCache = new Dictionary<string, TSqlScript>();

        internal static TSqlScript Parse(string text)
        {
            lock (parseCache)
            {
                if (parseCache.TryGetValue(text, out var s)) return s;
                var parser = new TSql160Parser(true);
                var frag = parser.Parse(new StringReader(text), out IList<ParseError> errors);
                if (errors.Count > 0) throw new SqlErr(102, errors[0].Message + $" (line {errors[0].Line})", 2);
                if (parseCache.Count > 4000) parseCache.Clear();
                return parseCache[text] = (TSqlScript)frag;
            }
        }

        internal static string Text(TSqlFragment f)
        {
            var sb = new StringBuilder();
            for (int i = f.FirstTokenIndex; i <= f.LastTokenIndex; i++) sb.Append(f.ScriptTokenStream[i].Text);
            return sb.ToString();
        }

        internal static TType TypeOf(DataTypeReference dt, int defLen)
        {
            string decl = dt.Name.BaseIdentifier.Value;
            if (dt is ParameterizedDataTypeReference p && p.Parameters.Count > 0) decl += "(" + string.Join(",", p.Parameters.Select(x => x.Value)) + ")";
            return TType.Parse(decl, defLen);
        }

        // "[dbo].[x]" -> ["dbo", "x"]
        internal static List<string> SplitName(string name)
        {
            var parts = new List<string>();
            var sb = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (c == '[') { int j = name.IndexOf(']', i + 1); if (j < 0) j = name.Length; sb.Append(name, i + 1, j - i - 1); i = j; }
                else if (c == '"') { int j = name.IndexOf('"', i + 1); if (j < 0) j = name.Length; sb.Append(name, i + 1, j - i - 1); i = j; }
                else if (c == '.') { parts.Add(sb.ToString()); sb.Clear(); }
                else sb.Append(c);
            }
            parts.Add(sb.ToString().Trim());
            return parts;
        }

        // ---------------------------------------------------------------- statements

        void RunText(string sql)
        {
            foreach (var b in Parse(sql).Batches)
            {
                try { RunList(b.Statements, new Frame()); }
                catch (SqlErr e) when (e.Kind < 2) { Report(e); }
            }
        }

        void RunList(IList<TSqlStatement> list, Frame f)
        {
            foreach (var s in list)
            {
                if (f.Returned || f.Breaking || f.Continuing) return;
                Run(s, f);
            }
        }

        void Run(TSqlStatement s, Frame f)
        {
            try
            {
                Cat.Pending = null;
                Stmt(s, f);
            }
            catch (SqlErr e)
            {
                if (tryDepth > 0) throw;
                Report(e);
                if (e.Kind > 0) throw;
            }
        }

        void Stmt(TSqlStatement s, Frame f)
        {
            switch (s)
            {
                case BeginEndBlockStatement b: RunList(b.StatementList.Statements, f); return;
                case IfStatement i:
                    {
                        bool c = Cond(i.Predicate, f);
                        Error = 0;
                        if (c) Run(i.ThenStatement, f);
                        else if (i.ElseStatement != null) Run(i.ElseStatement, f);
                        return;
                    }
                case WhileStatement w:
                    while (!f.Returned && Cond(w.Predicate, f))
                    {
                        Error = 0;
                        Run(w.Statement, f);
                        f.Continuing = false;
                        if (f.Breaking) { f.Breaking = false; break; }
                    }
                    return;
                case BreakStatement: f.Breaking = true; return;
                case ContinueStatement: f.Continuing = true; return;
                case TryCatchStatement tc:
                    {
                        tryDepth++;
                        try { RunList(tc.TryStatements.Statements, f); tryDepth--; }
                        catch (SqlErr e)
                        {
                            tryDepth--;
                            CaughtNum = e.Num; CaughtMsg = e.Message; Error = e.Num;
                            RunList(tc.CatchStatements.Statements, f);
                        }
                        return;
                    }
                case DeclareVariableStatement d:
                    foreach (var v in d.Declarations)
                    {
                        var t = TypeOf(v.DataType, 1);
                        object val = null;
                        if (v.Value != null) { var (x, xt) = Eval(v.Value, f); val = Val.Conv(x, xt, t); }
                        f.Vars[v.VariableName.Value] = new Var { T = t, V = val };
                    }
                    break;
                case SetVariableStatement sv:
                    {
                        if (sv.Expression == null) throw new SqlErr(40000, "This form of SET is not supported by the SQL Server stand-in.");
                        var (x, xt) = Eval(sv.Expression, f);
                        SetVar(f, sv.Variable.Name, x, xt, sv.AssignmentKind);
                        break;
                    }
                case PredicateSetStatement p:
                    if ((p.Options & SetOptions.NoCount) != 0) NoCount = p.IsOn;
                    break;
                case SetIdentityInsertStatement: case SetTransactionIsolationLevelStatement: case SetOnOffStatement:
                case SetCommandStatement: case UseStatement: case PrintStatement: case SetRowCountStatement:
                case BeginTransactionStatement: case CommitTransactionStatement: case RollbackTransactionStatement: case SaveTransactionStatement:
                    break;
                case ReturnStatement r:
                    if (r.Expression != null) { var (x, xt) = Eval(r.Expression, f); f.Ret = x; f.RetT = xt; }
                    f.Returned = true;
                    break;
                case SelectStatement sel: Select(sel, f); break;
                case InsertStatement ins: Insert(ins.InsertSpecification, f); break;
                case UpdateStatement up: Update(up.UpdateSpecification, f); break;
                case DeleteStatement del: Delete(del.DeleteSpecification, f); break;
                case ExecuteStatement ex: Execute(ex.ExecuteSpecification, f); break;
                case RaiseErrorStatement re:
                    {
                        var (m, _) = Eval(re.FirstParameter, f);
                        string msg = Convert.ToString(m) ?? "";
                        foreach (var p in re.OptionalParameters)
                        {
                            int k = msg.IndexOf('%');
                            if (k < 0) break;
                            int e = k + 1;
                            while (e < msg.Length && !char.IsLetter(msg[e])) e++;
                            msg = msg.Substring(0, k) + Convert.ToString(Eval(p, f).Item1) + (e < msg.Length ? msg.Substring(e + 1) : "");
                        }
                        long sev = Convert.ToInt64(Eval(re.SecondParameter, f).Item1 ?? 16L);
                        if (sev > 10) throw new SqlErr(50000, msg);
                        break;
                    }
                case ThrowStatement th:
                    if (th.ErrorNumber == null) throw new SqlErr(CaughtNum, CaughtMsg ?? "");
                    throw new SqlErr((int)Convert.ToInt64(Eval(th.ErrorNumber, f).Item1), Convert.ToString(Eval(th.Message, f).Item1));
                case CreateTableStatement ct: CreateTable(ct); break;
                case DropTableStatement dt:
                    foreach (var o in dt.Objects) DropTable(o.BaseIdentifier.Value, dt.IsIfExists);
                    break;
                case CreateIndexStatement ci: CreateIndex(ci); break;
                case DropIndexStatement di: DropIndex(di); break;
                case CreateProcedureStatement: case CreateFunctionStatement: CreateModule(s, false, false); break;
                case AlterProcedureStatement: case AlterFunctionStatement: CreateModule(s, true, false); break;
                case CreateOrAlterProcedureStatement: case CreateOrAlterFunctionStatement: CreateModule(s, true, true); break;
                case DropProcedureStatement dp:
                    foreach (var o in dp.Objects) DropModule(o.BaseIdentifier.Value, "P", "procedure", dp.IsIfExists);
                    break;
                case DropFunctionStatement df:
                    foreach (var o in df.Objects) DropModule(o.BaseIdentifier.Value, "F", "function", df.IsIfExists);
                    break;
                case AlterTableAddTableElementStatement at: AlterTableAdd(at); break;
                default:
                    if (s.GetType().Name.StartsWith("Set")) break;   // other SET options: accepted, no effect
                    throw new SqlErr(40000, $"The SQL Server stand-in does not support the statement {s.GetType().Name}.");
            }
            Error = 0;
        }

        void SetVar(Frame f, string name, object x, TType xt, AssignmentKind kind)
        {
            if (!f.Vars.TryGetValue(name, out var v)) throw new SqlErr(137, $"Must declare the scalar variable \"{name}\".", 1);
            if (kind != AssignmentKind.Equals)
            {
                if (kind == AssignmentKind.AddEquals && v.T.Cat == TK.Str) { x = v.V == null || x == null ? null : (string)v.V + Val.Conv(x, xt, TType.NVarMax); xt = v.T; }
                else
                {
                    object a = v.V, b = Val.Conv(x, xt, v.T);
                    if (a == null || b == null) x = null;
                    else if (a is long la && b is long lb)
                        x = kind switch { AssignmentKind.AddEquals => la + lb, AssignmentKind.SubtractEquals => la - lb, AssignmentKind.MultiplyEquals => la * lb, AssignmentKind.DivideEquals => la / lb, _ => la % lb };
                    else
                    {
                        double da = Convert.ToDouble(a), db = Convert.ToDouble(b);
                        x = kind switch { AssignmentKind.AddEquals => da + db, AssignmentKind.SubtractEquals => da - db, AssignmentKind.MultiplyEquals => da * db, AssignmentKind.DivideEquals => da / db, _ => da % db };
                    }
                    xt = v.T;
                }
            }
            v.V = Val.Conv(x, xt, v.T);
        }

        // ---------------------------------------------------------------- expressions

        internal (object, TType) Global(string name)
        {
            switch (name.ToUpperInvariant())
            {
                case "@@IDENTITY": return (Identity, TType.BigInt);
                case "@@ERROR": return ((long)Error, TType.Int);
                case "@@ROWCOUNT": return (RowCount, TType.Int);
                case "@@SPID": return (51L, TType.Int);
                case "@@TRANCOUNT": return (0L, TType.Int);
                case "@@FETCH_STATUS": return (-1L, TType.Int);
                case "@@NESTLEVEL": return ((long)depth, TType.Int);
                case "@@DATEFIRST": return (7L, TType.Int);
                case "@@VERSION": return ("Microsoft SQL Server 2019 (stand-in on SQLite)", TType.Parse("nvarchar(300)"));
                case "@@SERVERNAME": return ("localhost", TType.Parse("nvarchar(128)"));
                case "@@LANGUAGE": return ("us_english", TType.Parse("nvarchar(128)"));
                default: throw new SqlErr(137, $"Must declare the scalar variable \"{name}\".", 1);
            }
        }

        // Evaluates an expression outside a query. Simple forms are done here, the rest by SQLite.
        internal (object, TType) Eval(ScalarExpression e, Frame f)
        {
            switch (e)
            {
                case NullLiteral: return (null, TType.Unknown);
                case StringLiteral s: return (s.Value, TType.Parse((s.IsNational ? "nvarchar(" : "varchar(") + Math.Max(1, s.Value.Length) + ")"));
                case IntegerLiteral i when long.TryParse(i.Value, out long l): return (l, l >= int.MinValue && l <= int.MaxValue ? TType.Int : TType.BigInt);
                case VariableReference v:
                    if (!f.Vars.TryGetValue(v.Name, out var var)) throw new SqlErr(137, $"Must declare the scalar variable \"{v.Name}\".", 1);
                    return (var.V, var.T);
                case GlobalVariableExpression g: return Global(g.Name);
                case ParenthesisExpression p: return Eval(p.Expression, f);
                case UnaryExpression u when u.UnaryExpressionType == UnaryExpressionType.Negative && u.Expression is IntegerLiteral il && long.TryParse(il.Value, out long nl):
                    return (-nl, TType.Int);
            }
            var tr = new Tr(this, f);
            var (sql, t) = tr.E(e, null);
            var rows = Rows(tr, "SELECT " + sql);
            return (rows[0][0], t);
        }

        bool Cond(BooleanExpression b, Frame f)
        {
            var tr = new Tr(this, f);
            string c = tr.B(b, null);
            var rows = Rows(tr, "SELECT CASE WHEN " + c + " THEN 1 ELSE 0 END");
            return Convert.ToInt64(rows[0][0]) == 1;
        }

        internal List<object[]> Rows(Tr tr, string sql)
        {
            using var cmd = Cat.Conn.CreateCommand();
            cmd.CommandText = sql;
            foreach (var p in tr.Ps) cmd.Parameters.Add(p);
            try
            {
                using var r = cmd.ExecuteReader();
                var list = new List<object[]>();
                while (r.Read())
                {
                    var row = new object[r.FieldCount];
                    for (int i = 0; i < row.Length; i++) row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
                    list.Add(row);
                }
                return list;
            }
            catch (SqliteException e) { throw Map(e, sql); }
        }

        int NonQuery(Tr tr, string sql)
        {
            using var cmd = Cat.Conn.CreateCommand();
            cmd.CommandText = sql;
            foreach (var p in tr.Ps) cmd.Parameters.Add(p);
            try { return cmd.ExecuteNonQuery(); }
            catch (SqliteException e) { throw Map(e, sql); }
        }

        SqlErr Map(SqliteException e, string sql)
        {
            if (Cat.Pending != null) { var p = Cat.Pending; Cat.Pending = null; return p; }
            Console.Error.WriteLine("SqlServerStandIn: SQLite error " + e.Message + " in: " + sql);
            return new SqlErr(50000, "SQL Server stand-in: " + e.Message);
        }

        T Atomic<T>(Func<T> fn)
        {
            Cat.Exec("SAVEPOINT st");
            try { var r = fn(); Cat.Exec("RELEASE st"); return r; }
            catch { Cat.Exec("ROLLBACK TO st"); Cat.Exec("RELEASE st"); throw; }
        }

        // ---------------------------------------------------------------- queries and DML

        void Select(SelectStatement sel, Frame f)
        {
            if (sel.Into != null) throw new SqlErr(40000, "SELECT INTO is not supported by the SQL Server stand-in.");
            var tr = new Tr(this, f);
            var q = tr.Query(sel.QueryExpression, null);
            var rows = Rows(tr, q.Sql);
            RowCount = rows.Count;
            if (q.Assign.Count > 0)
            {
                foreach (var row in rows)
                    for (int i = 0; i < q.Assign.Count; i++)
                        if (q.Assign[i] != null) SetVar(f, q.Assign[i].Variable.Name, row[i], q.Cols[i].T, q.Assign[i].AssignmentKind);
                return;
            }
            var cols = new List<Column>();
            for (int i = 0; i < q.Cols.Count; i++)
            {
                var t = q.Cols[i].T;
                Type clr = t.Clr;
                if (t.Cat == TK.Unknown)
                {
                    var vals = rows.Select(r => r[i]).Where(v => v != null).ToList();
                    clr = vals.Count == 0 ? typeof(string) : vals.All(v => v is long) ? typeof(long) : vals.All(v => v is long or double) ? typeof(double) : vals.All(v => v is byte[]) ? typeof(byte[]) : typeof(string);
                    foreach (var r in rows)
                        if (r[i] != null) r[i] = clr == typeof(long) ? r[i] : clr == typeof(double) ? Convert.ToDouble(r[i]) : clr == typeof(byte[]) ? r[i] : Convert.ToString(r[i], System.Globalization.CultureInfo.InvariantCulture);
                }
                else foreach (var r in rows) r[i] = Val.ToClr(r[i], t);
                cols.Add(new Column { Name = q.Cols[i].Name, Type = clr });
            }
            sink.Rows(cols, rows);
            sink.Done(rows.Count, !NoCount);
        }

        TableInfo Table(SchemaObjectName n)
        {
            string key = Tr.TableKey(n);
            if (!Cat.Tables.TryGetValue(key, out var t)) throw new SqlErr(208, $"Invalid object name '{Tr.FullName(n)}'.", 1);
            return t;
        }

        static readonly object DefaultMark = new object();

        void Insert(InsertSpecification spec, Frame f)
        {
            if (spec.Target is not NamedTableReference nt) throw new SqlErr(40000, "Only INSERT into a table is supported by the SQL Server stand-in.");
            var table = Table(nt.SchemaObject);
            if (table.IsView) throw new SqlErr(4406, $"Update or insert of view or function '{table.Name}' failed.");
            List<ColInfo> cols = spec.Columns.Count > 0
                ? spec.Columns.Select(c => { string n = c.MultiPartIdentifier.Identifiers[^1].Value; return table.Col(n) ?? throw new SqlErr(207, $"Invalid column name '{n}'.", 1); }).ToList()
                : table.Cols.Where(c => !c.Identity).ToList();
            var rows = new List<object[]>();
            var types = new List<TType[]>();
            switch (spec.InsertSource)
            {
                case ValuesInsertSource vs:
                    if (vs.IsDefaultValues) { rows.Add(new object[0]); types.Add(new TType[0]); cols = new List<ColInfo>(); break; }
                    foreach (var rv in vs.RowValues)
                    {
                        var row = new object[rv.ColumnValues.Count];
                        var ts = new TType[row.Length];
                        for (int i = 0; i < row.Length; i++)
                        {
                            if (rv.ColumnValues[i] is DefaultLiteral) { row[i] = DefaultMark; ts[i] = TType.Unknown; }
                            else (row[i], ts[i]) = Eval(rv.ColumnValues[i], f);
                        }
                        rows.Add(row); types.Add(ts);
                    }
                    break;
                case SelectInsertSource ss:
                    {
                        var tr = new Tr(this, f);
                        var q = tr.Query(ss.Select, null);
                        var ts = q.Cols.Select(c => c.T).ToArray();
                        foreach (var r in Rows(tr, q.Sql)) { rows.Add(r); types.Add(ts); }
                        break;
                    }
                default: throw new SqlErr(40000, "INSERT ... EXEC is not supported by the SQL Server stand-in.");
            }
            foreach (var r in rows)
                if (r.Length != cols.Count)
                    throw new SqlErr(r.Length < cols.Count ? 120 : 121, r.Length < cols.Count
                        ? "The select list for the INSERT statement contains fewer items than the insert list. The number of SELECT values must match the number of INSERT columns."
                        : "The select list for the INSERT statement contains more items than the insert list. The number of SELECT values must match the number of INSERT columns.");
            var idc = table.IdentityCol;
            long? lastIdent = null;
            int n = Atomic(() =>
            {
                using var cmd = Cat.Conn.CreateCommand();
                cmd.CommandText = $"INSERT INTO {Tr.Q(table.SqlName)} ({string.Join(",", table.Cols.Select(c => Tr.Q(c.Name)))}) VALUES ({string.Join(",", table.Cols.Select((c, i) => "$c" + i))})";
                var ps = table.Cols.Select((c, i) => cmd.Parameters.Add(new SqliteParameter("$c" + i, DBNull.Value))).ToArray();
                int count = 0;
                for (int ri = 0; ri < rows.Count; ri++)
                {
                    var vals = new object[table.Cols.Count];
                    var given = new bool[table.Cols.Count];
                    for (int j = 0; j < cols.Count; j++)
                    {
                        if (rows[ri][j] == DefaultMark) continue;
                        int k = table.Cols.IndexOf(cols[j]);
                        vals[k] = Val.Conv(rows[ri][j], types[ri][j], cols[j].T, -1, true);
                        given[k] = true;
                    }
                    for (int k = 0; k < vals.Length; k++)
                    {
                        var c = table.Cols[k];
                        if (c.Identity)
                        {
                            if (!given[k] || vals[k] == null)
                            {
                                vals[k] = table.IdentLast = table.IdentLast == null ? table.IdentSeed : table.IdentLast + table.IdentIncr;
                                lastIdent = (long)vals[k];
                            }
                            else
                            {
                                long v = Convert.ToInt64(vals[k]);
                                if (table.IdentLast == null || (table.IdentIncr > 0 ? v > table.IdentLast : v < table.IdentLast)) table.IdentLast = v;
                                lastIdent = v;
                            }
                        }
                        else if (!given[k] && c.Default != null) vals[k] = Val.Conv(EvalDefault(c), TType.Unknown, c.T, -1, true);
                        if (vals[k] == null && !c.Nullable)
                            throw new SqlErr(515, $"Cannot insert the value NULL into column '{c.Name}', table '{Cat.Name}.dbo.{table.Name}'; column does not allow nulls. INSERT fails.");
                        ps[k].Value = vals[k] ?? DBNull.Value;
                    }
                    try { cmd.ExecuteNonQuery(); }
                    catch (SqliteException e) when (e.SqliteErrorCode == 19) { throw Constraint(e, table, vals); }
                    count++;
                }
                if (idc != null && lastIdent != null) Cat.SaveIdent(table);
                return count;
            });
            if (n > 0) Identity = idc != null ? lastIdent : null;
            RowCount = n;
            sink.Done(n, !NoCount);
        }

        SqlErr Constraint(SqliteException e, TableInfo table, object[] vals)
        {
            if (e.SqliteExtendedErrorCode == 1555 || (e.SqliteExtendedErrorCode == 2067 && table.PkName != null && e.Message.Contains(table.Name + ".")))
            {
                var pk = table.Cols.Where(c => !c.Nullable).ToList();
                string key = string.Join(", ", table.Cols.Select((c, i) => (c, i)).Where(x => e.Message.Contains("." + x.c.Name)).Select(x => Convert.ToString(vals[x.i])));
                if (e.SqliteExtendedErrorCode == 1555 || table.PkName != null)
                    return new SqlErr(2627, $"Violation of PRIMARY KEY constraint '{table.PkName}'. Cannot insert duplicate key in object 'dbo.{table.Name}'. The duplicate key value is ({key}).");
            }
            if (e.SqliteExtendedErrorCode == 2067)
                return new SqlErr(2601, $"Cannot insert duplicate key row in object 'dbo.{table.Name}' with unique index. {e.Message}");
            return new SqlErr(547, "The statement conflicted with a constraint. " + e.Message);
        }

        object EvalDefault(ColInfo c)
        {
            if (c.DefaultExpr == null)
            {
                var st = Parse("SELECT " + c.Default).Batches[0].Statements[0] as SelectStatement;
                c.DefaultExpr = ((SelectScalarExpression)((QuerySpecification)st.QueryExpression).SelectElements[0]).Expression;
            }
            return Eval(c.DefaultExpr, new Frame()).Item1;
        }

        // Finds the UPDATE/DELETE target among the FROM sources: by alias first, then by table name.
        (string from, Src src, TableInfo table) Target(Tr tr, QScope s, TableReference target, FromClause fromClause)
        {
            if (target is not NamedTableReference nt) throw new SqlErr(40000, "Only a table can be the target of UPDATE or DELETE in the SQL Server stand-in.");
            string from;
            Src src;
            if (fromClause != null)
            {
                from = string.Join(", ", fromClause.TableReferences.Select(t => tr.From(t, s)));
                string name = nt.SchemaObject.BaseIdentifier.Value;
                src = s.Srcs.FirstOrDefault(x => x.Alias.Equals(name, StringComparison.OrdinalIgnoreCase) && (nt.SchemaObject.SchemaIdentifier == null || !x.HasAlias))
                      ?? s.Srcs.FirstOrDefault(x => x.Table != null && x.Table.Equals(name, StringComparison.OrdinalIgnoreCase));
                if (src == null)
                {
                    from += ", " + tr.From(target, s);
                    src = s.Srcs[^1];
                }
            }
            else
            {
                from = tr.From(target, s);
                src = s.Srcs[0];
            }
            if (src.Table == null || !Cat.Tables.TryGetValue(src.Table, out var table) || table.IsView)
                throw new SqlErr(4405, "The target of UPDATE or DELETE must be a table in the SQL Server stand-in.");
            return (from, src, table);
        }

        void Update(UpdateSpecification spec, Frame f)
        {
            var tr = new Tr(this, f);
            var s = new QScope();
            var (from, src, table) = Target(tr, s, spec.Target, spec.FromClause);
            var items = new List<string>();
            var targets = new List<(ColInfo col, string var, TType t)>();
            foreach (var sc in spec.SetClauses)
            {
                if (sc is not AssignmentSetClause a) throw new SqlErr(40000, "Unsupported SET clause in UPDATE.");
                var (x, t) = tr.E(a.NewValue, s);
                ColInfo col = null;
                if (a.Column != null)
                {
                    string cn = a.Column.MultiPartIdentifier.Identifiers[^1].Value;
                    col = table.Col(cn) ?? throw new SqlErr(207, $"Invalid column name '{cn}'.", 1);
                    if (col.Identity) throw new SqlErr(8102, $"Cannot update identity column '{col.Name}'.");
                    if (a.AssignmentKind != AssignmentKind.Equals)
                    {
                        var op = a.AssignmentKind switch { AssignmentKind.AddEquals => BinaryExpressionType.Add, AssignmentKind.SubtractEquals => BinaryExpressionType.Subtract, AssignmentKind.MultiplyEquals => BinaryExpressionType.Multiply, AssignmentKind.DivideEquals => BinaryExpressionType.Divide, _ => BinaryExpressionType.Modulo };
                        (x, t) = tr.Arith(op, (Tr.Q(src.Alias) + "." + Tr.Q(col.Name), col.T), (x, t));
                    }
                }
                items.Add(x);
                targets.Add((col, a.Variable?.Name, t));
            }
            string where = spec.WhereClause?.SearchCondition != null ? " WHERE " + tr.B(spec.WhereClause.SearchCondition, s) : "";
            string top = spec.TopRowFilter != null ? " LIMIT " + tr.E(spec.TopRowFilter.Expression, s).Item1 : "";
            var rows = Rows(tr, $"SELECT {Tr.Q(src.Alias)}.rowid, {string.Join(", ", items)} FROM {from}{where}{top}");
            var seen = new HashSet<long>();
            var colTargets = targets.Where(x => x.col != null).Select(x => x.col).Distinct().ToList();
            int n = Atomic(() =>
            {
                using var cmd = Cat.Conn.CreateCommand();
                cmd.CommandText = $"UPDATE {Tr.Q(table.SqlName)} SET {string.Join(", ", colTargets.Select((c, i) => Tr.Q(c.Name) + " = $u" + i))} WHERE rowid = $rid";
                var ps = colTargets.Select((c, i) => cmd.Parameters.Add(new SqliteParameter("$u" + i, DBNull.Value))).ToArray();
                var rid = cmd.Parameters.Add(new SqliteParameter("$rid", 0L));
                int count = 0;
                foreach (var row in rows)
                {
                    if (!seen.Add((long)row[0])) continue;
                    var vals = new object[colTargets.Count];
                    for (int i = 0; i < targets.Count; i++)
                    {
                        var (col, var, t) = targets[i];
                        if (var != null) SetVar(f, var, row[i + 1], t, AssignmentKind.Equals);
                        if (col == null) continue;
                        object v = Val.Conv(row[i + 1], t, col.T, -1, true);
                        if (v == null && !col.Nullable)
                            throw new SqlErr(515, $"Cannot insert the value NULL into column '{col.Name}', table '{Cat.Name}.dbo.{table.Name}'; column does not allow nulls. UPDATE fails.");
                        vals[colTargets.IndexOf(col)] = v;
                    }
                    if (colTargets.Count > 0)
                    {
                        for (int i = 0; i < vals.Length; i++) ps[i].Value = vals[i] ?? DBNull.Value;
                        rid.Value = row[0];
                        try { cmd.ExecuteNonQuery(); }
                        catch (SqliteException e) when (e.SqliteErrorCode == 19) { throw Constraint(e, table, new object[table.Cols.Count]); }
                    }
                    count++;
                }
                return count;
            });
            RowCount = n;
            sink.Done(n, !NoCount);
        }

        void Delete(DeleteSpecification spec, Frame f)
        {
            var tr = new Tr(this, f);
            var s = new QScope();
            var (from, src, table) = Target(tr, s, spec.Target, spec.FromClause);
            string where = spec.WhereClause?.SearchCondition != null ? " WHERE " + tr.B(spec.WhereClause.SearchCondition, s) : "";
            string top = spec.TopRowFilter != null ? " LIMIT " + tr.E(spec.TopRowFilter.Expression, s).Item1 : "";
            string sql = spec.FromClause == null && where == "" && top == ""
                ? $"DELETE FROM {Tr.Q(table.SqlName)}"
                : $"DELETE FROM {Tr.Q(table.SqlName)} WHERE rowid IN (SELECT {Tr.Q(src.Alias)}.rowid FROM {from}{where}{top})";
            int n = Atomic(() => NonQuery(tr, sql));
            RowCount = n;
            sink.Done(n, !NoCount);
        }

        // ---------------------------------------------------------------- procedures

        void Execute(ExecuteSpecification spec, Frame f)
        {
            switch (spec.ExecutableEntity)
            {
                case ExecutableProcedureReference pr:
                    {
                        string name;
                        if (pr.ProcedureReference.ProcedureVariable != null) name = Convert.ToString(Eval(pr.ProcedureReference.ProcedureVariable, f).Item1);
                        else name = string.Join(".", pr.ProcedureReference.ProcedureReference.Name.Identifiers.Select(i => i.Value));
                        var args = new List<Arg>();
                        foreach (var p in pr.Parameters)
                        {
                            var a = new Arg { Name = p.Variable?.Name ?? "", Out = p.IsOutput };
                            if (p.ParameterValue is DefaultLiteral) a.Default = true;
                            else if (p.ParameterValue is ColumnReferenceExpression c && c.MultiPartIdentifier?.Identifiers.Count == 1) { a.V = c.MultiPartIdentifier.Identifiers[0].Value; a.T = TType.NVarMax; }
                            else (a.V, a.T) = Eval(p.ParameterValue, f);
                            if (p.IsOutput && p.ParameterValue is VariableReference vr)
                            {
                                string vn = vr.Name;
                                a.Back = (v, t) => SetVar(f, vn, v, t, AssignmentKind.Equals);
                            }
                            args.Add(a);
                        }
                        long rc = Call(name, args, false);
                        if (spec.Variable != null) SetVar(f, spec.Variable.Name, rc, TType.Int, AssignmentKind.Equals);
                        break;
                    }
                case ExecutableStringList sl:
                    {
                        var sb = new StringBuilder();
                        foreach (var v in sl.Strings) sb.Append(Convert.ToString(Eval(v, f).Item1));
                        var script = Parse(sb.ToString());
                        depth++;
                        try { foreach (var b in script.Batches) RunList(b.Statements, new Frame()); }
                        catch (SqlErr e) when (e.Kind == 1) { }
                        finally { depth--; }
                        break;
                    }
                default: throw new SqlErr(40000, "Unsupported EXECUTE form.");
            }
        }

        static readonly Dictionary<string, Module> dynCache = new Dictionary<string, Module>();

        // Runs a procedure (or sp_executesql) by name. Returns the RETURN status.
        long Call(string procName, List<Arg> args, bool rpc)
        {
            var parts = SplitName(procName);
            string name = parts[^1];
            Module m;
            if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                int si = args.FindIndex(a => a.Name.Equals("@stmt", StringComparison.OrdinalIgnoreCase));
                if (si < 0) si = 0;
                if (args.Count == 0 || args[si].V == null) throw new SqlErr(8178, "The parameterized query expects the parameter '@stmt', which was not supplied.");
                string stmt = Convert.ToString(args[si].V);
                args.RemoveAt(si);
                int pi = args.FindIndex(a => a.Name.Equals("@params", StringComparison.OrdinalIgnoreCase));
                if (pi < 0 && args.Count > 0 && args[0].Name == "") pi = 0;
                string pdecl = pi >= 0 ? Convert.ToString(args[pi].V) ?? "" : "";
                if (pi >= 0) args.RemoveAt(pi);
                string key = pdecl + "\u0001" + stmt;
                lock (dynCache)
                {
                    if (!dynCache.TryGetValue(key, out m))
                    {
                        var pm = Catalog.ParseModule("CREATE PROCEDURE [sp_executesql] " + pdecl + "\nAS RETURN");
                        m = new Module { Name = "sp_executesql", Type = "D", Params = pm.Params, Text = stmt };
                        if (dynCache.Count > 2000) dynCache.Clear();
                        dynCache[key] = m;
                    }
                }
                var body = Parse(stmt);
                return RunModule(m, body.Batches.SelectMany(b => b.Statements).ToList(), args, rpc);
            }
            if (!Cat.Modules.TryGetValue(name, out m) || m.Type != "P")
                throw new SqlErr(2812, $"Could not find stored procedure '{name}'.");
            return RunModule(m, m.Body?.Statements ?? new List<TSqlStatement>(), args, rpc);
        }

        long RunModule(Module m, IList<TSqlStatement> body, List<Arg> args, bool rpc)
        {
            if (depth >= 32) throw new SqlErr(217, "Maximum stored procedure, function, trigger, or view nesting level exceeded (limit 32).", 2);
            var ps = m.Params ?? new List<ProcedureParameter>();
            var bound = new Arg[ps.Count];
            int pos = 0; bool named = false;
            foreach (var a in args)
            {
                int k;
                if (a.Name == "")
                {
                    if (named) throw new SqlErr(119, $"Must pass parameter number {pos + 2} and subsequent parameters as '@name = value'. After the form '@name = value' has been used, all subsequent parameters must be passed in the form '@name = value'.");
                    if (pos >= ps.Count) throw new SqlErr(8144, $"Procedure or function {m.Name} has too many arguments specified.");
                    k = pos++;
                }
                else
                {
                    named = true;
                    k = -1;
                    for (int i = 0; i < ps.Count; i++) if (ps[i].VariableName.Value.Equals(a.Name, StringComparison.OrdinalIgnoreCase)) { k = i; break; }
                    if (k < 0)
                    {
                        if (m.Type == "D") continue;
                        throw new SqlErr(8145, $"{a.Name} is not a parameter for procedure {m.Name}.");
                    }
                }
                bound[k] = a;
            }
            var f = new Frame();
            for (int i = 0; i < ps.Count; i++)
            {
                var p = ps[i];
                var t = TypeOf(p.DataType, 1);
                object v;
                if (bound[i] != null && !bound[i].Default) v = Val.Conv(bound[i].V, bound[i].T, t);
                else if (p.Value != null) { var (x, xt) = Eval(p.Value, f); v = Val.Conv(x, xt, t); }
                else if (m.Type == "D")
                    throw new SqlErr(8178, $"The parameterized query '({string.Join(",", ps.Select(q => Text(q)))}){m.Text}' expects the parameter '{p.VariableName.Value}', which was not supplied.");
                else throw new SqlErr(201, $"Procedure or function '{m.Name}' expects parameter '{p.VariableName.Value}', which was not supplied.");
                f.Vars[p.VariableName.Value] = new Var { T = t, V = v };
            }
            bool savedNoCount = NoCount;
            depth++;
            try { RunList(body, f); }
            catch (SqlErr e) when (e.Kind == 1) { }
            finally { depth--; if (m.Type != "D") NoCount = savedNoCount; }
            for (int i = 0; i < ps.Count; i++)
                if (bound[i] != null && bound[i].Out && bound[i].Back != null && (ps[i].Modifier == ParameterModifier.Output || rpc))
                {
                    var v = f.Vars[ps[i].VariableName.Value];
                    bound[i].Back(v.V, v.T);
                }
            return f.Ret == null ? 0 : Convert.ToInt64(Val.Conv(f.Ret, f.RetT, TType.Int));
        }

        // Called by SQLite (tsql_udf) while a statement runs.
        internal object CallScalarUdf(string name, object[] args)
        {
            if (!Cat.Modules.TryGetValue(name, out var m) || m.Type != "FN")
                throw new SqlErr(4121, $"Cannot find either column \"dbo\" or the user-defined function or aggregate \"dbo.{name}\", or the name is ambiguous.", 1);
            if (depth >= 32) throw new SqlErr(217, "Maximum stored procedure, function, trigger, or view nesting level exceeded (limit 32).", 2);
            if (args.Length > m.Params.Count) throw new SqlErr(8144, $"Procedure or function {m.Name} has too many arguments specified.");
            var f = new Frame();
            for (int i = 0; i < m.Params.Count; i++)
            {
                var p = m.Params[i];
                var t = TypeOf(p.DataType, 1);
                object v;
                if (i < args.Length) v = Val.Conv(args[i], TType.Unknown, t);
                else if (p.Value != null) { var (x, xt) = Eval(p.Value, f); v = Val.Conv(x, xt, t); }
                else throw new SqlErr(313, $"An insufficient number of arguments were supplied for the procedure or function {m.Name}.");
                f.Vars[p.VariableName.Value] = new Var { T = t, V = v };
            }
            depth++;
            try { RunList(m.Body.Statements, f); }
            finally { depth--; }
            return Val.Conv(f.Ret, f.RetT, m.RetType);
        }

        // ---------------------------------------------------------------- DDL

        void CreateTable(CreateTableStatement ct)
        {
            string name = ct.SchemaObjectName.BaseIdentifier.Value;
            if (Cat.Exists(name)) throw new SqlErr(2714, $"There is already an object named '{name}' in the database.");
            var t = new TableInfo { Name = name, SqlName = name };
            var pk = new List<string>();
            var uniques = new List<List<string>>();
            foreach (var cd in ct.Definition.ColumnDefinitions)
            {
                var c = new ColInfo { Name = cd.ColumnIdentifier.Value, Type = (cd.DataType == null ? TType.Parse("sql_variant") : TypeOf(cd.DataType, 1)).Decl };
                if (cd.IdentityOptions != null)
                {
                    c.Identity = true; c.Nullable = false;
                    if (cd.IdentityOptions.IdentitySeed != null) t.IdentSeed = Convert.ToInt64(Eval(cd.IdentityOptions.IdentitySeed, new Frame()).Item1);
                    if (cd.IdentityOptions.IdentityIncrement != null) t.IdentIncr = Convert.ToInt64(Eval(cd.IdentityOptions.IdentityIncrement, new Frame()).Item1);
                }
                if (cd.DefaultConstraint != null) c.Default = Text(cd.DefaultConstraint.Expression);
                foreach (var con in cd.Constraints)
                {
                    if (con is NullableConstraintDefinition nc) c.Nullable = nc.Nullable;
                    else if (con is UniqueConstraintDefinition u)
                    {
                        if (u.IsPrimaryKey) { pk = new List<string> { c.Name }; t.PkName = u.ConstraintIdentifier?.Value; }
                        else uniques.Add(new List<string> { c.Name });
                    }
                    else if (con is DefaultConstraintDefinition dc) c.Default = Text(dc.Expression);
                }
                t.Cols.Add(c);
            }
            foreach (var con in ct.Definition.TableConstraints)
            {
                if (con is UniqueConstraintDefinition u)
                {
                    var names = u.Columns.Select(x => x.Column.MultiPartIdentifier.Identifiers[^1].Value).ToList();
                    if (u.IsPrimaryKey) { pk = names; t.PkName = u.ConstraintIdentifier?.Value; }
                    else uniques.Add(names);
                }
                else if (con is DefaultConstraintDefinition dc && dc.Column != null)
                {
                    var c = t.Col(dc.Column.Value);
                    if (c != null) c.Default = Text(dc.Expression);
                }
            }
            foreach (var p in pk) { var c = t.Col(p); if (c != null) c.Nullable = false; }
            if (pk.Count > 0 && t.PkName == null) t.PkName = "PK__" + name;
            t.Fix();
            var defs = t.Cols.Select(c => Tr.Q(c.Name) + (c.T.Cat == TK.Str ? " COLLATE TSQL" : "")).ToList();
            if (pk.Count > 0) defs.Add("PRIMARY KEY (" + string.Join(",", pk.Select(Tr.Q)) + ")");
            foreach (var u in uniques) defs.Add("UNIQUE (" + string.Join(",", u.Select(Tr.Q)) + ")");
            Cat.Exec($"CREATE TABLE {Tr.Q(name)} ({string.Join(", ", defs)})");
            t.ObjectId = Cat.AddObject(name, "U", 0, System.Text.Json.JsonSerializer.Serialize(t));
            Cat.Tables[name] = t;
        }

        void AlterTableAdd(AlterTableAddTableElementStatement at)
        {
            var t = Table(at.SchemaObjectName);
            foreach (var cd in at.Definition.ColumnDefinitions)
            {
                var c = new ColInfo { Name = cd.ColumnIdentifier.Value, Type = TypeOf(cd.DataType, 1).Decl };
                if (cd.DefaultConstraint != null) c.Default = Text(cd.DefaultConstraint.Expression);
                foreach (var con in cd.Constraints)
                    if (con is NullableConstraintDefinition nc) c.Nullable = nc.Nullable;
                c.T = TType.Parse(c.Type);
                Cat.Exec($"ALTER TABLE {Tr.Q(t.SqlName)} ADD COLUMN {Tr.Q(c.Name)}{(c.T.Cat == TK.Str ? " COLLATE TSQL" : "")}");
                t.Cols.Add(c);
                if (c.Default != null) { var v = Val.Conv(EvalDefault(c), TType.Unknown, c.T); Cat.Exec($"UPDATE {Tr.Q(t.SqlName)} SET {Tr.Q(c.Name)} = $1", v); }
            }
            foreach (var con in at.Definition.TableConstraints)
            {
                if (con is DefaultConstraintDefinition dc && dc.Column != null)
                {
                    var c = t.Col(dc.Column.Value) ?? throw new SqlErr(1752, $"Column '{dc.Column.Value}' in table '{t.Name}' is invalid for creating a default constraint.");
                    c.Default = Text(dc.Expression);
                    c.DefaultExpr = null;
                }
            }
            Cat.SaveTable(t);
        }

        void DropTable(string name, bool ifExists)
        {
            if (!Cat.Tables.TryGetValue(name, out var t) || t.IsView)
            {
                if (ifExists) return;
                throw new SqlErr(3701, $"Cannot drop the table '{name}', because it does not exist or you do not have permission.");
            }
            Cat.Exec($"DROP TABLE {Tr.Q(t.SqlName)}");
            Cat.Exec("DELETE FROM __objects WHERE object_id = $1 OR parent_object_id = $1", t.ObjectId);
            Cat.Tables.Remove(name);
        }

        void CreateIndex(CreateIndexStatement ci)
        {
            string tname = ci.OnName.BaseIdentifier.Value, iname = ci.Name.Value;
            if (!Cat.Tables.TryGetValue(tname, out var t) || t.IsView)
                throw new SqlErr(1088, $"Cannot find the object \"{tname}\" because it does not exist or you do not have permissions.");
            if (Cat.Scalar("SELECT 1 FROM __objects WHERE type = 'IX' AND name = $1 AND parent_object_id = $2", iname, t.ObjectId) != null)
                throw new SqlErr(1913, $"The operation failed because an index or statistics with name '{iname}' already exists on table 'dbo.{t.Name}'.");
            var cols = ci.Columns.Select(c => c.Column.MultiPartIdentifier.Identifiers[^1].Value).ToList();
            foreach (var c in cols) if (t.Col(c) == null) throw new SqlErr(1911, $"Column name '{c}' does not exist in the target table or view.");
            string sqlName = "ix_" + t.ObjectId + "_" + iname;
            Cat.Exec($"CREATE {(ci.Unique ? "UNIQUE " : "")}INDEX {Tr.Q(sqlName)} ON {Tr.Q(t.SqlName)} ({string.Join(",", cols.Select(Tr.Q))})");
            Cat.AddObject(iname, "IX", t.ObjectId, sqlName);
        }

        void DropIndex(DropIndexStatement di)
        {
            foreach (var cl in di.DropIndexClauses)
            {
                string iname, tname;
                if (cl is DropIndexClause d) { iname = d.Index.Value; tname = d.Object.BaseIdentifier.Value; }
                else if (cl is BackwardsCompatibleDropIndexClause b) { iname = b.Index.ChildIdentifier?.Value ?? b.Index.BaseIdentifier.Value; tname = b.Index.BaseIdentifier.Value; }
                else continue;
                Cat.Tables.TryGetValue(tname, out var t);
                var sqlName = t == null ? null : Cat.Scalar("SELECT def FROM __objects WHERE type = 'IX' AND name = $1 AND parent_object_id = $2", iname, t.ObjectId) as string;
                if (sqlName == null)
                {
                    if (di.IsIfExists) continue;
                    throw new SqlErr(3701, $"Cannot drop the index '{tname}.{iname}', because it does not exist or you do not have permission.");
                }
                Cat.Exec($"DROP INDEX IF EXISTS {Tr.Q(sqlName)}");
                Cat.Exec("DELETE FROM __objects WHERE type = 'IX' AND name = $1 AND parent_object_id = $2", iname, t.ObjectId);
            }
        }

        void CreateModule(TSqlStatement s, bool alter, bool orCreate)
        {
            string text = Text(s);
            var m = Catalog.ParseModule(text);
            if (m == null) throw new SqlErr(40000, "Unsupported CREATE statement.");
            bool exists = Cat.Modules.TryGetValue(m.Name, out var old);
            if (!alter && Cat.Exists(m.Name)) throw new SqlErr(2714, $"There is already an object named '{m.Name}' in the database.");
            if (alter && !exists && !orCreate) throw new SqlErr(208, $"Invalid object name '{m.Name}'.");
            if (exists && alter)
            {
                Cat.Exec("UPDATE __objects SET def = $1, type = $2 WHERE object_id = $3", text, m.Type, old.ObjectId);
                m.ObjectId = old.ObjectId;
            }
            else
            {
                if (Cat.Tables.ContainsKey(m.Name)) throw new SqlErr(2714, $"There is already an object named '{m.Name}' in the database.");
                m.ObjectId = Cat.AddObject(m.Name, m.Type, 0, text);
            }
            Cat.Modules[m.Name] = m;
        }

        void DropModule(string name, string kind, string word, bool ifExists)
        {
            if (!Cat.Modules.TryGetValue(name, out var m) || (kind == "P") != (m.Type == "P"))
            {
                if (ifExists) return;
                throw new SqlErr(3701, $"Cannot drop the {word} '{name}', because it does not exist or you do not have permission.");
            }
            Cat.Exec("DELETE FROM __objects WHERE object_id = $1", m.ObjectId);
            Cat.Modules.Remove(name);
        }
    }
}

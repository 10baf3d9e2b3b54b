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
        public bool Returned;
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
        IResultSink sink;
        int depth;

        internal Session(Engine engine, Catalog cat) { this.engine = engine; Cat = cat; }

        public string Database => Cat.Name;

        public void Reset() { NoCount = false; Identity = null; Error = 0; }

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
                    args.Add(new Arg
                    {
                        Name = p.Name ?? "", V = Val.FromClr(p.Value), T = clientT, Out = p.IsOutput, Default = p.IsDefault,
                        Back = (v, t) => p.Value = Val.ToClr(Val.Conv(v, t, clientT), clientT)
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
            sink = s; Cat.Current = this; depth = 0;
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
                if (f.Returned) return;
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
                        SetVar(f, sv.Variable.Name, x, xt);
                        break;
                    }
                // Only NOCOUNT is acted on. Any other option in a SET ... ON/OFF statement, such
                // as ANSI_NULLS, is accepted and ignored here, whereas SQL Server applies it.
                case PredicateSetStatement p:
                    if ((p.Options & SetOptions.NoCount) != 0) NoCount = p.IsOn;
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
                case CreateTableStatement ct: CreateTable(ct); break;
                // The IF EXISTS flag of DROP TABLE (and of DROP PROCEDURE below) is not read, so
                // dropping a missing object raises error 3701 here. SQL Server with IF EXISTS does
                // nothing.
                case DropTableStatement dt:
                    foreach (var o in dt.Objects) DropTable(o.BaseIdentifier.Value);
                    break;
                case CreateIndexStatement ci: CreateIndex(ci); break;
                case DropIndexStatement di: DropIndex(di); break;
                case CreateProcedureStatement: case CreateFunctionStatement: CreateModule(s); break;
                case DropProcedureStatement dp:
                    foreach (var o in dp.Objects) DropProcedure(o.BaseIdentifier.Value);
                    break;
                // Statements outside this switch fail with error 40000 in this stub, including
                // WHILE loops, BEGIN TRANSACTION, TRY...CATCH and ALTER; SQL Server runs them.
                default:
                    throw new SqlErr(40000, $"The SQL Server stand-in does not support the statement {s.GetType().Name}.");
            }
            Error = 0;
        }

        void SetVar(Frame f, string name, object x, TType xt)
        {
            if (!f.Vars.TryGetValue(name, out var v)) throw new SqlErr(137, $"Must declare the scalar variable \"{name}\".", 1);
            v.V = Val.Conv(x, xt, v.T);
        }

        // ---------------------------------------------------------------- expressions

        internal (object, TType) Global(string name)
        {
            // Only @@IDENTITY and @@ERROR are known here. Others, such as @@ROWCOUNT, raise error
            // 137, though SQL Server defines them.
            switch (name.ToUpperInvariant())
            {
                case "@@IDENTITY": return (Identity, TType.BigInt);
                case "@@ERROR": return ((long)Error, TType.Int);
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
                // An integer literal beyond the int range is typed bigint here. SQL Server types
                // such a constant as decimal.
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
            var tr = new Tr(this, f);
            var q = tr.Query(sel.QueryExpression, null);
            var rows = Rows(tr, q.Sql);
            if (q.Assign.Count > 0)
            {
                foreach (var row in rows)
                    for (int i = 0; i < q.Assign.Count; i++)
                        if (q.Assign[i] != null) SetVar(f, q.Assign[i].Variable.Name, row[i], q.Cols[i].T);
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

        void Insert(InsertSpecification spec, Frame f)
        {
            if (spec.Target is not NamedTableReference nt) throw new SqlErr(40000, "Only INSERT into a table is supported by the SQL Server stand-in.");
            var table = Table(nt.SchemaObject);
            List<ColInfo> cols = spec.Columns.Count > 0
                ? spec.Columns.Select(c => { string n = c.MultiPartIdentifier.Identifiers[^1].Value; return table.Col(n) ?? throw new SqlErr(207, $"Invalid column name '{n}'.", 1); }).ToList()
                : table.Cols.Where(c => !c.Identity).ToList();
            var rows = new List<object[]>();
            var types = new List<TType[]>();
            switch (spec.InsertSource)
            {
                case ValuesInsertSource vs:
                    foreach (var rv in vs.RowValues)
                    {
                        var row = new object[rv.ColumnValues.Count];
                        var ts = new TType[row.Length];
                        for (int i = 0; i < row.Length; i++) (row[i], ts[i]) = Eval(rv.ColumnValues[i], f);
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
                    for (int j = 0; j < cols.Count; j++)
                        vals[table.Cols.IndexOf(cols[j])] = Val.Conv(rows[ri][j], types[ri][j], cols[j].T, -1, true);
                    for (int k = 0; k < vals.Length; k++)
                    {
                        var c = table.Cols[k];
                        // An identity column always gets the next generated value, even when the
                        // INSERT lists it with an explicit value. SQL Server instead raises error
                        // 544 unless IDENTITY_INSERT is ON.
                        if (c.Identity) lastIdent = (long)(vals[k] = table.IdentLast = table.IdentLast == null ? table.IdentSeed : table.IdentLast + table.IdentIncr);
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
            sink.Done(n, !NoCount);
        }

        SqlErr Constraint(SqliteException e, TableInfo table, object[] vals)
        {
            string key = string.Join(", ", table.Cols.Select((c, i) => (c, i)).Where(x => e.Message.Contains("." + x.c.Name)).Select(x => Convert.ToString(vals[x.i])));
            return new SqlErr(2627, $"Violation of PRIMARY KEY constraint '{table.PkName}'. Cannot insert duplicate key in object 'dbo.{table.Name}'. The duplicate key value is ({key}).");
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
            var targets = new List<(ColInfo col, TType t)>();
            foreach (AssignmentSetClause a in spec.SetClauses)
            {
                var (x, t) = tr.E(a.NewValue, s);
                string cn = a.Column.MultiPartIdentifier.Identifiers[^1].Value;
                var col = table.Col(cn) ?? throw new SqlErr(207, $"Invalid column name '{cn}'.", 1);
                items.Add(x);
                targets.Add((col, t));
            }
            string where = spec.WhereClause?.SearchCondition != null ? " WHERE " + tr.B(spec.WhereClause.SearchCondition, s) : "";
            var rows = Rows(tr, $"SELECT {Tr.Q(src.Alias)}.rowid, {string.Join(", ", items)} FROM {from}{where}");
            var seen = new HashSet<long>();
            var colTargets = targets.Select(x => x.col).Distinct().ToList();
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
                        var (col, t) = targets[i];
                        object v = Val.Conv(row[i + 1], t, col.T, -1, true);
                        if (v == null && !col.Nullable)
                            throw new SqlErr(515, $"Cannot insert the value NULL into column '{col.Name}', table '{Cat.Name}.dbo.{table.Name}'; column does not allow nulls. UPDATE fails.");
                        vals[colTargets.IndexOf(col)] = v;
                    }
                    for (int i = 0; i < vals.Length; i++) ps[i].Value = vals[i] ?? DBNull.Value;
                    rid.Value = row[0];
                    // An all-null value array is passed to Constraint on failure, so the 2627
                    // message shows no duplicate key values. SQL Server names the key values
                    // there.
                    try { cmd.ExecuteNonQuery(); }
                    catch (SqliteException e) when (e.SqliteErrorCode == 19) { throw Constraint(e, table, new object[table.Cols.Count]); }
                    count++;
                }
                return count;
            });
            sink.Done(n, !NoCount);
        }

        void Delete(DeleteSpecification spec, Frame f)
        {
            var tr = new Tr(this, f);
            var s = new QScope();
            var (from, src, table) = Target(tr, s, spec.Target, spec.FromClause);
            string where = spec.WhereClause?.SearchCondition != null ? " WHERE " + tr.B(spec.WhereClause.SearchCondition, s) : "";
            string sql = spec.FromClause == null && where == ""
                ? $"DELETE FROM {Tr.Q(table.SqlName)}"
                : $"DELETE FROM {Tr.Q(table.SqlName)} WHERE rowid IN (SELECT {Tr.Q(src.Alias)}.rowid FROM {from}{where})";
            int n = Atomic(() => NonQuery(tr, sql));
            sink.Done(n, !NoCount);
        }

        // ---------------------------------------------------------------- procedures

        void Execute(ExecuteSpecification spec, Frame f)
        {
            // Only EXEC of a named procedure is handled. EXEC of a string fails this cast and
            // surfaces as internal error 50000, and a return-status variable (EXEC @rc = ...) is
            // left unchanged. SQL Server runs the string and assigns the status.
            var pr = (ExecutableProcedureReference)spec.ExecutableEntity;
            string name = string.Join(".", pr.ProcedureReference.ProcedureReference.Name.Identifiers.Select(i => i.Value));
            var args = new List<Arg>();
            foreach (var p in pr.Parameters)
            {
                var a = new Arg { Name = p.Variable?.Name ?? "", Out = p.IsOutput };
                (a.V, a.T) = Eval(p.ParameterValue, f);
                if (p.IsOutput && p.ParameterValue is VariableReference vr)
                {
                    string vn = vr.Name;
                    a.Back = (v, t) => SetVar(f, vn, v, t);
                }
                args.Add(a);
            }
            Call(name, args, false);
        }

        static readonly Dictionary<string, Module> dynCache = new Dictionary<string, Module>();

        // Runs a procedure (or sp_executesql) by name.
        void Call(string procName, List<Arg> args, bool rpc)
        {
            var parts = SplitName(procName);
            // Only the last part of the name is used, so a database or schema prefix is ignored
            // and the procedure always comes from the session's current database. SQL Server
            // honours the prefix.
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
                RunModule(m, body.Batches.SelectMany(b => b.Statements).ToList(), args, rpc);
                return;
            }
            if (!Cat.Modules.TryGetValue(name, out m) || m.Type != "P")
                throw new SqlErr(2812, $"Could not find stored procedure '{name}'.");
            RunModule(m, m.Body?.Statements ?? new List<TSqlStatement>(), args, rpc);
        }

        void RunModule(Module m, IList<TSqlStatement> body, List<Arg> args, bool rpc)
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
        }

        // Called by SQLite (tsql_udf) while a statement runs.
        internal object CallScalarUdf(string name, object[] args)
        {
            if (!Cat.Modules.TryGetValue(name, out var m) || m.Type != "FN")
                throw new SqlErr(4121, $"Cannot find either column \"dbo\" or the user-defined function or aggregate \"dbo.{name}\", or the name is ambiguous.", 1);
            if (depth >= 32) throw new SqlErr(217, "Maximum stored procedure, function, trigger, or view nesting level exceeded (limit 32).", 2);
            if (args.Length > m.Params.Count) throw new SqlErr(8144, $"Procedure or function {m.Name} has too many arguments specified.");
            var f = new Frame();
            // Trailing parameters left out of the call take their declared defaults here. SQL
            // Server requires the DEFAULT keyword for them and otherwise raises error 313.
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
            foreach (var cd in ct.Definition.ColumnDefinitions)
            {
                var c = new ColInfo { Name = cd.ColumnIdentifier.Value, Type = TypeOf(cd.DataType, 1).Decl };
                if (cd.IdentityOptions != null)
                {
                    c.Identity = true; c.Nullable = false;
                    if (cd.IdentityOptions.IdentitySeed != null) t.IdentSeed = Convert.ToInt64(Eval(cd.IdentityOptions.IdentitySeed, new Frame()).Item1);
                    if (cd.IdentityOptions.IdentityIncrement != null) t.IdentIncr = Convert.ToInt64(Eval(cd.IdentityOptions.IdentityIncrement, new Frame()).Item1);
                }
                // Only NULL/NOT NULL and a column-level PRIMARY KEY are read here. DEFAULT, CHECK,
                // UNIQUE, FOREIGN KEY and table-level constraints are dropped. An omitted column
                // therefore gets NULL (or error 515 if it is NOT NULL) where SQL Server would
                // apply its default, and none of those constraints is enforced.
                foreach (var con in cd.Constraints)
                {
                    if (con is NullableConstraintDefinition nc) c.Nullable = nc.Nullable;
                    else if (con is UniqueConstraintDefinition u && u.IsPrimaryKey) { pk.Add(c.Name); c.Nullable = false; t.PkName = u.ConstraintIdentifier?.Value ?? "PK__" + name; }
                }
                t.Cols.Add(c);
            }
            t.Fix();
            var defs = t.Cols.Select(c => Tr.Q(c.Name) + (c.T.Cat == TK.Str ? " COLLATE TSQL" : "")).ToList();
            if (pk.Count > 0) defs.Add("PRIMARY KEY (" + string.Join(",", pk.Select(Tr.Q)) + ")");
            Cat.Exec($"CREATE TABLE {Tr.Q(name)} ({string.Join(", ", defs)})");
            t.ObjectId = Cat.AddObject(name, "U", 0, System.Text.Json.JsonSerializer.Serialize(t));
            Cat.Tables[name] = t;
        }

        void DropTable(string name)
        {
            if (!Cat.Tables.TryGetValue(name, out var t) || t.IsView)
                throw new SqlErr(3701, $"Cannot drop the table '{name}', because it does not exist or you do not have permission.");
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
            // UNIQUE and the other index options are not read, so a unique index here rejects no
            // duplicate values. In SQL Server it would reject them.
            Cat.Exec($"CREATE INDEX {Tr.Q(sqlName)} ON {Tr.Q(t.SqlName)} ({string.Join(",", cols.Select(Tr.Q))})");
            Cat.AddObject(iname, "IX", t.ObjectId, sqlName);
        }

        void DropIndex(DropIndexStatement di)
        {
            foreach (DropIndexClause d in di.DropIndexClauses)
            {
                string iname = d.Index.Value, tname = d.Object.BaseIdentifier.Value;
                Cat.Tables.TryGetValue(tname, out var t);
                var sqlName = t == null ? null : Cat.Scalar("SELECT def FROM __objects WHERE type = 'IX' AND name = $1 AND parent_object_id = $2", iname, t.ObjectId) as string;
                if (sqlName == null)
                    throw new SqlErr(3701, $"Cannot drop the index '{tname}.{iname}', because it does not exist or you do not have permission.");
                Cat.Exec($"DROP INDEX IF EXISTS {Tr.Q(sqlName)}");
                Cat.Exec("DELETE FROM __objects WHERE type = 'IX' AND name = $1 AND parent_object_id = $2", iname, t.ObjectId);
            }
        }

        void CreateModule(TSqlStatement s)
        {
            string text = Text(s);
            var m = Catalog.ParseModule(text);
            if (Cat.Exists(m.Name)) throw new SqlErr(2714, $"There is already an object named '{m.Name}' in the database.");
            m.ObjectId = Cat.AddObject(m.Name, m.Type, 0, text);
            Cat.Modules[m.Name] = m;
        }

        void DropProcedure(string name)
        {
            if (!Cat.Modules.TryGetValue(name, out var m) || m.Type != "P")
                throw new SqlErr(3701, $"Cannot drop the procedure '{name}', because it does not exist or you do not have permission.");
            Cat.Exec("DELETE FROM __objects WHERE object_id = $1", m.ObjectId);
            Cat.Modules.Remove(name);
        }
    }
}

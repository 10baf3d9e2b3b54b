// A stand-in for Microsoft SQL Server, used because none runs here.
// Translates T-SQL queries and expressions (ScriptDom trees) into SQLite SQL, keeping T-SQL
// meaning: types follow T-SQL precedence, strings compare without case and trailing spaces,
// variables become SQLite parameters, and T-SQL functions call C# (see Catalog.RegisterFunctions).
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    // A table source in a FROM clause.
    sealed class Src
    {
        public string Alias;     // the name SQL uses for it
        public string Table;     // the table's name (null for a derived table)
        public bool HasAlias;
        public List<(string Name, TType T)> Cols = new List<(string, TType)>();
    }

    sealed class QScope
    {
        public readonly List<Src> Srcs = new List<Src>();
        public QScope Outer;
        public List<(string Name, TType T)> SelectCols;   // for ORDER BY on select-list names
    }

    sealed class QRes
    {
        public string Sql = "";
        public List<(string Name, TType T)> Cols = new List<(string, TType)>();
        public List<SelectSetVariable> Assign = new List<SelectSetVariable>();
    }

    sealed class Tr
    {
        readonly Session S;
        readonly Frame F;
        public readonly List<SqliteParameter> Ps = new List<SqliteParameter>();
        Dictionary<string, (string, TType)> bind;   // parameters of an inline table-valued function being expanded

        public Tr(Session s, Frame f) { S = s; F = f; }

        Catalog Cat => S.Cat;

        public static string Q(string id) => "\"" + id.Replace("\"", "\"\"") + "\"";
        static string Lit(string s) => "'" + s.Replace("'", "''") + "'";

        string P(object v)
        {
            string n = "$p" + Ps.Count;
            Ps.Add(new SqliteParameter(n, v ?? DBNull.Value));
            return n;
        }

        /// <summary>
        /// Only the sys schema is kept in the key, so dbo.T, other.T and plain T all name the same
        /// table in this stub, whereas SQL Server resolves each schema to its own object.
        /// </summary>
        public static string TableKey(SchemaObjectName n)
        {
            string schema = n.SchemaIdentifier?.Value;
            if (schema != null && schema.Equals("sys", StringComparison.OrdinalIgnoreCase))
                return schema.ToLowerInvariant() + "." + n.BaseIdentifier.Value;
            return n.BaseIdentifier.Value;
        }

        public static string FullName(SchemaObjectName n) => string.Join(".", n.Identifiers.Select(i => i.Value));

        static string Conv(string sql, TType from, TType to, string style = null) =>
            $"tsql_conv({sql},'{from.Decl}','{to.Decl}'{(style != null ? "," + style : "")})";

        static bool Numeric(TK c) => c == TK.Int || c == TK.Dec || c == TK.Float;

        // Converts sql of type 'from' to 'to' when T-SQL would convert (different kinds of value).
        static string Coerce(string sql, TType from, TType to)
        {
            if (from.Cat == TK.Unknown || to.Cat == TK.Unknown || from.Cat == to.Cat || (Numeric(from.Cat) && Numeric(to.Cat))) return sql;
            return Conv(sql, from, to);
        }

        // Exact conversion to a declared type (length and all), unless the type is the same.
        static string ConvTo(string sql, TType from, TType to) =>
            from.Decl == to.Decl || to.Cat == TK.Unknown ? sql : Conv(sql, from, to);

        static TType StrType(TType a, TType b)
        {
            bool uni = (a.Cat == TK.Str && a.Unicode) || (b.Cat == TK.Str && b.Unicode);
            int la = a.Cat == TK.Str ? a.Len : 0, lb = b.Cat == TK.Str ? b.Len : 0;
            int len = la < 0 || lb < 0 ? -1 : la + lb;
            if (len > (uni ? 4000 : 8000)) len = -1;
            return TType.Parse((uni ? "nvarchar(" : "varchar(") + (len < 0 ? "max" : Math.Max(1, len).ToString()) + ")");
        }

        // ------------------------------------------------------------ scalar expressions

        public (string, TType) E(ScalarExpression e, QScope s)
        {
            switch (e)
            {
                case IntegerLiteral i:
                    // In this stub, integer literals outside the int range are typed bigint, or
                    // numeric(38,0) past the long range, while SQL Server types such literals as
                    // numeric with precision equal to their digit count.
                    if (long.TryParse(i.Value, out long l)) return (l.ToString(), l >= int.MinValue && l <= int.MaxValue ? TType.Int : TType.BigInt);
                    return (i.Value + ".0", TType.Parse("numeric(38,0)"));
                case NumericLiteral n:
                    {
                        int dot = n.Value.IndexOf('.');
                        int scale = dot < 0 ? 0 : n.Value.Length - dot - 1;
                        return (n.Value.StartsWith(".") ? "0" + n.Value : n.Value, TType.Parse($"numeric({Math.Max(n.Value.Length - 1, 1)},{scale})"));
                    }
                case StringLiteral sl: return (Lit(sl.Value), TType.Parse((sl.IsNational ? "nvarchar(" : "varchar(") + Math.Max(1, sl.Value.Length) + ")"));
                case NullLiteral: return ("NULL", TType.Unknown);
                case VariableReference v:
                    {
                        if (bind != null && bind.TryGetValue(v.Name, out var b)) return b;
                        if (!F.Vars.TryGetValue(v.Name, out var var)) throw new SqlErr(137, $"Must declare the scalar variable \"{v.Name}\".", 1);
                        return (P(var.V), var.T);
                    }
                case GlobalVariableExpression g: { var (v, t) = S.Global(g.Name); return (P(v), t); }
                case ColumnReferenceExpression c: return Column(c, s);
                case ParenthesisExpression p: { var (x, t) = E(p.Expression, s); return ("(" + x + ")", t); }
                // Every unary operator becomes negation here, so +x and the bitwise ~x both emit
                // (-x), whereas SQL Server leaves +x unchanged and inverts bits for ~x.
                case UnaryExpression u: { var (x, t) = E(u.Expression, s); return ("(-" + x + ")", t); }
                case BinaryExpression b: return Arith(b.BinaryExpressionType, E(b.FirstExpression, s), E(b.SecondExpression, s));
                case FunctionCall fc: return Func(fc, s);
                case ConvertCall cc: return Cast(cc.DataType, cc.Parameter, cc.Style, s);
                case SearchedCaseExpression sc:
                    return Case(sc.WhenClauses.Select(w => (B(w.WhenExpression, s), E(w.ThenExpression, s))).ToList(), sc.ElseExpression == null ? null : E(sc.ElseExpression, s));
                case ScalarSubquery sq:
                    {
                        var q = Query(sq.QueryExpression, s);
                        // SQLite yields the first row when a scalar subquery returns several,
                        // while SQL Server raises error 512 instead.
                        return ("(" + q.Sql + ")", q.Cols.Count > 0 ? q.Cols[0].T : TType.Unknown);
                    }
            }
            // Other expression forms, such as a simple CASE, COALESCE or IIF, raise error 40000 in
            // this stub, though SQL Server evaluates them.
            throw new SqlErr(40000, $"The SQL Server stand-in does not support the expression {e.GetType().Name}.");
        }

        (string, TType) Case(List<(string cond, (string, TType) res)> whens, (string, TType)? els)
        {
            // If every branch is the NULL literal, the type stays Unknown and the CASE runs,
            // whereas SQL Server rejects such a CASE with error 8133.
            var t = whens.Select(w => w.res.Item2).Aggregate(els?.Item2 ?? TType.Unknown, TType.Higher);
            string sql = "(CASE" + string.Concat(whens.Select(w => $" WHEN {w.cond} THEN {Coerce(w.res.Item1, w.res.Item2, t)}"))
                + (els != null ? " ELSE " + Coerce(els.Value.Item1, els.Value.Item2, t) : "") + " END)";
            return (sql, t);
        }

        (string, TType) Cast(DataTypeReference dt, ScalarExpression x, ScalarExpression style, QScope s)
        {
            var to = Session.TypeOf(dt, 30);
            var (a, t) = E(x, s);
            return (Conv(a, t, to, style == null ? null : E(style, s).Item1), to);
        }

        public (string, TType) Arith(BinaryExpressionType op, (string, TType) l, (string, TType) r)
        {
            var (a, ta) = l; var (b, tb) = r;
            if (op == BinaryExpressionType.Add)
            {
                bool sa = ta.Cat == TK.Str || ta.Cat == TK.Unknown, sb = tb.Cat == TK.Str || tb.Cat == TK.Unknown;
                if (sa && sb && (ta.Cat == TK.Str || tb.Cat == TK.Str)) return ("(" + a + " || " + b + ")", StrType(ta, tb));
            }
            var t = TType.Higher(ta, tb);
            if (t.Cat == TK.Str) t = TType.BigInt;    // e.g. '1' - '2': T-SQL fails; numbers are the best guess
            a = Coerce(a, ta, t); b = Coerce(b, tb, t);
            switch (op)
            {
                case BinaryExpressionType.Add: return ($"({a} + {b})", t);
                case BinaryExpressionType.Subtract: return ($"({a} - {b})", t);
            }
            // Only + and - are translated, so *, / and % raise error 40000 here, although SQL
            // Server supports them.
            throw new SqlErr(40000, "Unsupported operator " + op);
        }

        (string, TType) Column(ColumnReferenceExpression c, QScope s)
        {
            if (c.ColumnType == ColumnType.Wildcard) return ("*", TType.Unknown);
            if (c.MultiPartIdentifier == null) throw new SqlErr(40000, "Unsupported column reference.");
            var ids = c.MultiPartIdentifier.Identifiers.Select(i => i.Value).ToList();
            string col = ids[^1], qual = ids.Count >= 2 ? ids[^2] : null;
            for (var sc = s; sc != null; sc = sc.Outer)
            {
                foreach (var src in sc.Srcs)
                {
                    if (qual != null && !src.Alias.Equals(qual, StringComparison.OrdinalIgnoreCase) && !(src.Table != null && !src.HasAlias && src.Table.Equals(qual, StringComparison.OrdinalIgnoreCase))) continue;
                    foreach (var (name, t) in src.Cols)
                        if (name.Equals(col, StringComparison.OrdinalIgnoreCase)) return (Q(src.Alias) + "." + Q(name), t);
                }
                if (qual == null && sc.SelectCols != null)
                    foreach (var (name, t) in sc.SelectCols)
                        if (name.Equals(col, StringComparison.OrdinalIgnoreCase)) return (Q(name), t);
            }
            if (qual != null) throw new SqlErr(4104, $"The multi-part identifier \"{string.Join(".", ids)}\" could not be bound.", 1);
            throw new SqlErr(207, $"Invalid column name '{col}'.", 1);
        }

        string Part(ScalarExpression e) => e switch
        {
            ColumnReferenceExpression c => c.MultiPartIdentifier.Identifiers[^1].Value,
            StringLiteral sl => sl.Value,
            _ => Session.Text(e).Trim()
        };

        (string, TType) Func(FunctionCall fc, QScope s)
        {
            string name = fc.FunctionName.Value;
            var ps = fc.Parameters;
            if (fc.CallTarget != null || (Cat.Modules.TryGetValue(name, out var um) && um.Type == "FN"))
            {
                if (!Cat.Modules.TryGetValue(name, out var m) || m.Type != "FN")
                    throw new SqlErr(4121, $"Cannot find either column \"dbo\" or the user-defined function or aggregate \"dbo.{name}\", or the name is ambiguous.", 1);
                var args = ps.Select(p => E(p, s).Item1);
                return ($"tsql_udf({Lit(m.Name)}{string.Concat(args.Select(a => "," + a))})", m.RetType);
            }
            (string, TType) A(int i) => E(ps[i], s);
            string Args() => string.Join(",", ps.Select(p => E(p, s).Item1));
            var nv = TType.NVarMax;
            switch (name.ToUpperInvariant())
            {
                case "ISNULL":
                    {
                        var (a, ta) = A(0); var (b, tb) = A(1);
                        var t = ta.Cat == TK.Unknown ? tb : ta;
                        return ($"coalesce({a},{(tb.Decl == t.Decl || tb.Cat == TK.Unknown || (tb.Cat == TK.Str && t.Cat == TK.Str && t.Len < 0) ? b : Conv(b, tb, t))})", t);
                    }
                case "GETDATE": return ("tsql_getdate()", TType.DateTime);
                case "DATEADD":
                    {
                        var (d, td) = A(2);
                        return ($"tsql_dateadd({Lit(Part(ps[0]))},{Coerce(A(1).Item1, A(1).Item2, TType.BigInt)},{Coerce(d, td, TType.DateTime)})", td.Cat == TK.Date ? td : TType.DateTime);
                    }
                case "REPLACE":
                    {
                        var (a, ta) = A(0);
                        return ($"tsql_replace({a},{A(1).Item1},{A(2).Item1})", ta.Cat == TK.Str ? TType.Parse(ta.Unicode ? "nvarchar(max)" : "varchar(max)") : nv);
                    }
                case "SUBSTRING": { var (a, ta) = A(0); return ($"tsql_substring({a},{A(1).Item1},{A(2).Item1})", ta.Cat == TK.Str ? ta : nv); }
                case "UPPER": { var (a, ta) = A(0); return ($"tsql_upper({a})", ta.Cat == TK.Str ? ta : nv); }
                case "OBJECT_ID": return ($"tsql_objectid({Args()})", TType.Int);
                case "HASHBYTES": return ($"tsql_hashbytes({Args()})", TType.Parse("varbinary(8000)"));
                case "COUNT":
                    return (ps.Count == 1 && ps[0] is ColumnReferenceExpression cw && cw.ColumnType == ColumnType.Wildcard ? "count(*)" : $"count({A(0).Item1})", TType.Int);
                case "MAX":
                    {
                        var (a, ta) = A(0);
                        return ($"max({a}{(ta.Cat == TK.Str ? " COLLATE TSQL" : "")})", ta);
                    }
            }
            // Built-in functions other than those listed above, for example LEN or SUM, raise
            // error 195 in this stub, though SQL Server knows them.
            throw new SqlErr(195, $"'{name}' is not a recognized built-in function name.", 1);
        }

        // ------------------------------------------------------------ predicates

        static string Op(BooleanComparisonType t) => t switch
        {
            BooleanComparisonType.Equals => "=",
            BooleanComparisonType.NotEqualToBrackets or BooleanComparisonType.NotEqualToExclamation => "<>",
            BooleanComparisonType.GreaterThan => ">",
            BooleanComparisonType.LessThan => "<",
            BooleanComparisonType.GreaterThanOrEqualTo or BooleanComparisonType.NotLessThan => ">=",
            BooleanComparisonType.LessThanOrEqualTo or BooleanComparisonType.NotGreaterThan => "<=",
            _ => throw new SqlErr(40000, "Unsupported comparison " + t)
        };

        string Cmp(string op, (string, TType) l, (string, TType) r)
        {
            var (a, ta) = l; var (b, tb) = r;
            if ((ta.Cat == TK.Str && (tb.Cat == TK.Str || tb.Cat == TK.Unknown)) || (ta.Cat == TK.Unknown && tb.Cat == TK.Str))
                return $"({a} {op} ({b}) COLLATE TSQL)";
            var t = TType.Higher(ta, tb);
            return $"({Coerce(a, ta, t)} {op} {Coerce(b, tb, t)})";
        }

        public string B(BooleanExpression b, QScope s)
        {
            switch (b)
            {
                case BooleanComparisonExpression c: return Cmp(Op(c.ComparisonType), E(c.FirstExpression, s), E(c.SecondExpression, s));
                case BooleanBinaryExpression bb:
                    return "(" + B(bb.FirstExpression, s) + (bb.BinaryExpressionType == BooleanBinaryExpressionType.And ? " AND " : " OR ") + B(bb.SecondExpression, s) + ")";
                case BooleanParenthesisExpression p: return "(" + B(p.Expression, s) + ")";
                case BooleanIsNullExpression isn: return "(" + E(isn.Expression, s).Item1 + (isn.IsNot ? " IS NOT NULL)" : " IS NULL)");
                case ExistsPredicate ex: return "(EXISTS (" + Query(ex.Subquery.QueryExpression, s).Sql + "))";
                case InPredicate ip:
                    {
                        var (x, tx) = E(ip.Expression, s);
                        string not = ip.NotDefined ? "NOT " : "";
                        if (ip.Subquery != null)
                        {
                            var q = Query(ip.Subquery.QueryExpression, s, true);
                            var qt = q.Cols[0].T;
                            if (tx.Cat == TK.Str && qt.Cat == TK.Str) return $"({x} COLLATE TSQL {not}IN ({q.Sql}))";
                            var t = TType.Higher(tx, qt);
                            string inner = Coerce("c0", qt, t) == "c0" ? q.Sql : $"SELECT {Coerce("\"c0\"", qt, t)} FROM ({q.Sql})";
                            return $"({Coerce(x, tx, t)} {not}IN ({inner}))";
                        }
                        var vals = ip.Values.Select(v => E(v, s)).ToList();
                        if (tx.Cat == TK.Str && vals.All(v => v.Item2.Cat == TK.Str || v.Item2.Cat == TK.Unknown))
                            return $"({x} COLLATE TSQL {not}IN ({string.Join(",", vals.Select(v => v.Item1))}))";
                        var ct = vals.Select(v => v.Item2).Aggregate(tx, TType.Higher);
                        return $"({Coerce(x, tx, ct)} {not}IN ({string.Join(",", vals.Select(v => Coerce(v.Item1, v.Item2, ct)))}))";
                    }
            }
            throw new SqlErr(40000, $"The SQL Server stand-in does not support the condition {b.GetType().Name}.");
        }

        // ------------------------------------------------------------ queries

        public QRes Query(QueryExpression qe, QScope outer, bool aliasCols = false)
        {
            QRes r;
            switch (qe)
            {
                case QuerySpecification qs: return Spec(qs, outer, aliasCols);
                case QueryParenthesisExpression p:
                    r = Query(p.QueryExpression, outer, aliasCols);
                    r.Sql = "SELECT * FROM (" + r.Sql + ")";
                    break;
                case BinaryQueryExpression b:
                    {
                        var l = Query(b.FirstQueryExpression, outer, aliasCols);
                        var rr = Query(b.SecondQueryExpression, outer, aliasCols);
                        // The kind of set operation is never read, so EXCEPT and INTERSECT also
                        // emit UNION here, unlike SQL Server.
                        string op = b.All ? " UNION ALL " : " UNION ";
                        r = new QRes { Sql = "SELECT * FROM (" + l.Sql + ")" + op + "SELECT * FROM (" + rr.Sql + ")" };
                        for (int i = 0; i < l.Cols.Count; i++) r.Cols.Add((l.Cols[i].Name, i < rr.Cols.Count ? TType.Higher(l.Cols[i].T, rr.Cols[i].T) : l.Cols[i].T));
                        break;
                    }
                default: throw new SqlErr(40000, "Unsupported query form " + qe.GetType().Name);
            }
            return r;
        }

        string OrderBy(OrderByClause ob, QScope s) => string.Join(", ", ob.OrderByElements.Select(o =>
        {
            var (x, t) = E(o.Expression, s);
            return x + (t.Cat == TK.Str ? " COLLATE TSQL" : "") + (o.SortOrder == SortOrder.Descending ? " DESC" : "");
        }));

        QRes Spec(QuerySpecification qs, QScope outer, bool aliasCols)
        {
            var r = new QRes();
            var s = new QScope { Outer = outer };
            string from = qs.FromClause == null ? "" : " FROM " + string.Join(", ", qs.FromClause.TableReferences.Select(t => From(t, s)));
            var items = new List<string>();
            foreach (var el in qs.SelectElements)
            {
                switch (el)
                {
                    case SelectScalarExpression se:
                        {
                            var (x, t) = E(se.Expression, s);
                            string name = se.ColumnName?.Value ?? (se.Expression is ColumnReferenceExpression c && c.MultiPartIdentifier != null ? c.MultiPartIdentifier.Identifiers[^1].Value : "");
                            items.Add(x + (aliasCols ? " AS c" + items.Count : name != "" ? " AS " + Q(name) : ""));
                            r.Cols.Add((name, t));
                            r.Assign.Add(null);
                            break;
                        }
                    case SelectStarExpression st:
                        {
                            string qual = st.Qualifier?.Identifiers[^1].Value;
                            bool any = false;
                            foreach (var src in s.Srcs)
                            {
                                if (qual != null && !src.Alias.Equals(qual, StringComparison.OrdinalIgnoreCase) && !(src.Table != null && !src.HasAlias && src.Table.Equals(qual, StringComparison.OrdinalIgnoreCase))) continue;
                                foreach (var (name, t) in src.Cols)
                                {
                                    items.Add(Q(src.Alias) + "." + Q(name) + (aliasCols ? " AS c" + items.Count : " AS " + Q(name)));
                                    r.Cols.Add((name, t));
                                    r.Assign.Add(null);
                                    any = true;
                                }
                            }
                            if (!any) { if (qual != null) throw new SqlErr(107, $"The column prefix '{qual}' does not match with a table name or alias name used in the query.", 1); items.Add("1"); r.Cols.Add(("", TType.Int)); r.Assign.Add(null); }
                            break;
                        }
                    case SelectSetVariable sv:
                        {
                            var (x, t) = E(sv.Expression, s);
                            items.Add(x + " AS c" + items.Count);
                            r.Cols.Add(("", t));
                            r.Assign.Add(sv);
                            break;
                        }
                }
            }
            if (r.Assign.All(a => a == null)) r.Assign.Clear();
            // GROUP BY, HAVING and DISTINCT are not read, so a query using them runs in this stub
            // as if those clauses were absent, unlike SQL Server.
            string sql = "SELECT " + string.Join(", ", items) + from;
            if (qs.WhereClause?.SearchCondition != null) sql += " WHERE " + B(qs.WhereClause.SearchCondition, s);
            if (qs.OrderByClause != null)
            {
                s.SelectCols = r.Cols;
                sql += " ORDER BY " + OrderBy(qs.OrderByClause, s);
            }
            // TOP n PERCENT and WITH TIES are ignored, so TOP always becomes a plain row count in
            // LIMIT, where SQL Server takes a percentage of the rows or adds the tied ones.
            if (qs.TopRowFilter != null) sql += " LIMIT " + E(qs.TopRowFilter.Expression, s).Item1;
            r.Sql = sql;
            return r;
        }

        public string From(TableReference tr, QScope s)
        {
            switch (tr)
            {
                case NamedTableReference n:
                    {
                        string key = TableKey(n.SchemaObject);
                        if (!Cat.Tables.TryGetValue(key, out var t)) throw new SqlErr(208, $"Invalid object name '{FullName(n.SchemaObject)}'.", 1);
                        string alias = n.Alias?.Value;
                        var src = new Src { Alias = alias ?? n.SchemaObject.BaseIdentifier.Value, Table = t.Name, HasAlias = alias != null };
                        foreach (var c in t.Cols) src.Cols.Add((c.Name, c.T));
                        s.Srcs.Add(src);
                        return Q(t.SqlName) + " AS " + Q(src.Alias);
                    }
                case QualifiedJoin j:
                    {
                        string l = From(j.FirstTableReference, s), r = From(j.SecondTableReference, s);
                        // RIGHT and FULL outer joins fall to an inner JOIN here, so rows that SQL
                        // Server keeps for unmatched sides are dropped.
                        string kind = j.QualifiedJoinType == QualifiedJoinType.LeftOuter ? " LEFT JOIN " : " JOIN ";
                        return l + kind + r + " ON " + B(j.SearchCondition, s);
                    }
                case QueryDerivedTable d:
                    {
                        var q = Query(d.QueryExpression, s.Outer);
                        var src = new Src { Alias = d.Alias.Value, HasAlias = true, Cols = q.Cols };
                        s.Srcs.Add(src);
                        return "(" + q.Sql + ") AS " + Q(src.Alias);
                    }
                case SchemaObjectFunctionTableReference fr:
                    {
                        string name = fr.SchemaObject.BaseIdentifier.Value;
                        if (!Cat.Modules.TryGetValue(name, out var m) || m.Type != "IF") throw new SqlErr(208, $"Invalid object name '{FullName(fr.SchemaObject)}'.", 1);
                        if (fr.Parameters.Count > m.Params.Count) throw new SqlErr(8144, $"Procedure or function {m.Name} has too many arguments specified.");
                        var nb = new Dictionary<string, (string, TType)>(StringComparer.OrdinalIgnoreCase);
                        for (int i = 0; i < m.Params.Count; i++)
                        {
                            var p = m.Params[i];
                            var pt = Session.TypeOf(p.DataType, 1);
                            ScalarExpression ae = i < fr.Parameters.Count && fr.Parameters[i] is not DefaultLiteral ? fr.Parameters[i] : p.Value;
                            if (ae == null) throw new SqlErr(313, $"An insufficient number of arguments were supplied for the procedure or function {m.Name}.");
                            var (x, xt) = E(ae, s.Outer);
                            nb[p.VariableName.Value] = ("(" + ConvTo(x, xt, pt) + ")", pt);
                        }
                        var saved = bind;
                        bind = nb;
                        QRes q;
                        try { q = Query(m.Inline, null); }
                        finally { bind = saved; }
                        var src = new Src { Alias = fr.Alias?.Value ?? name, HasAlias = true, Cols = q.Cols };
                        s.Srcs.Add(src);
                        return "(" + q.Sql + ") AS " + Q(src.Alias);
                    }
            }
            // CROSS JOIN, CROSS APPLY and OUTER APPLY reach this error in the stub, though SQL
            // Server supports them.
            throw new SqlErr(40000, $"The SQL Server stand-in does not support the table source {tr.GetType().Name}.");
        }
    }
}

// A stand-in for Microsoft SQL Server, used because none runs here.
// T-SQL data types, type precedence and value conversions. Inside the engine a value is kept in
// "SQLite form": null, long (all integer types and bit), double (decimal, money, float),
// string (character types, uniqueidentifier, and datetimes as 'yyyy-MM-dd HH:mm:ss.fff') or byte[].
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    enum TK { Unknown, Int, Dec, Float, Date, Str, Bin }

    // A T-SQL error. Kind 0 ends the statement, 1 ends the current module (procedure, dynamic SQL), 2 ends the batch.
    sealed class SqlErr : Exception
    {
        public int Num, Kind;
        public bool Reported;
        public SqlErr(int num, string msg, int kind = 0) : base(msg) { Num = num; Kind = kind; }
    }

    sealed class TType
    {
        public string Name = "";
        public int Len;          // character/binary length; -1 = max
        public int Prec, Scale;  // decimal/numeric

        static readonly Regex DeclRx = new Regex(@"^\s*\[?([A-Za-z_][A-Za-z0-9_ ]*?)\]?\s*(?:\(\s*(max|-?\d+)\s*(?:,\s*(\d+)\s*)?\))?\s*$", RegexOptions.IgnoreCase);

        public static readonly TType Unknown = new TType();
        public static readonly TType BigInt = Parse("bigint"), Int = Parse("int"),
            DateTime = Parse("datetime"), NVarMax = Parse("nvarchar(max)"), VarMax = Parse("varchar(max)"), Float = Parse("float");

        static readonly string[] Order = { "binary", "varbinary", "char", "varchar", "nchar", "nvarchar", "sysname", "uniqueidentifier",
            "image", "text", "ntext", "bit", "tinyint", "smallint", "int", "bigint", "smallmoney", "money", "decimal", "numeric",
            "real", "float", "time", "date", "smalldatetime", "datetime", "datetime2", "datetimeoffset" };

        public int Rank => Array.IndexOf(Order, Name);

        public TK Cat => Name switch
        {
            "bigint" or "int" or "smallint" or "tinyint" or "bit" => TK.Int,
            "decimal" or "numeric" or "money" or "smallmoney" => TK.Dec,
            "float" or "real" => TK.Float,
            "datetime" or "smalldatetime" or "date" or "datetime2" or "time" or "datetimeoffset" => TK.Date,
            "char" or "varchar" or "nchar" or "nvarchar" or "text" or "ntext" or "uniqueidentifier" or "xml" => TK.Str,
            "binary" or "varbinary" or "image" or "timestamp" or "rowversion" => TK.Bin,
            _ => TK.Unknown
        };

        public bool Unicode => Name.StartsWith("n") || Name == "uniqueidentifier" || Name == "xml" || Name == "sql_variant";

        public string Decl
        {
            get
            {
                if (Cat == TK.Str || Cat == TK.Bin)
                    return Name is "text" or "ntext" or "image" or "uniqueidentifier" or "xml" or "sql_variant" or "timestamp" or "rowversion" ? Name : Name + "(" + (Len < 0 ? "max" : Len.ToString()) + ")";
                if (Name is "decimal" or "numeric") return Name + "(" + Prec + "," + Scale + ")";
                return Name == "" ? "unknown" : Name;
            }
        }

        public override string ToString() => Decl;

        public Type Clr => Name switch
        {
            "bigint" => typeof(long), "int" => typeof(int), "smallint" => typeof(short), "tinyint" => typeof(byte), "bit" => typeof(bool),
            _ => Cat switch { TK.Dec => typeof(decimal), TK.Float => typeof(double), TK.Date => typeof(System.DateTime), TK.Bin => typeof(byte[]), _ => typeof(string) }
        };

        // "nvarchar(100)", "decimal(18,2)", "varchar(max)", "int". defLen applies to a character type given without a length.
        public static TType Parse(string decl, int defLen = 1)
        {
            var m = DeclRx.Match(decl ?? "");
            if (!m.Success) return Unknown;
            var t = new TType { Name = m.Groups[1].Value.Trim().ToLowerInvariant() };
            if (t.Name == "sysname") { t.Name = "nvarchar"; t.Len = 128; return t; }
            if (t.Name == "integer") t.Name = "int";
            if (t.Name == "double precision") t.Name = "float";
            string a = m.Groups[2].Value, b = m.Groups[3].Value;
            if (t.Cat == TK.Str || t.Cat == TK.Bin)
            {
                t.Len = a == "" ? defLen : a.Equals("max", StringComparison.OrdinalIgnoreCase) ? -1 : int.Parse(a);
                if (t.Name is "text" or "ntext" or "image" or "xml" or "sql_variant") t.Len = -1;
                if (t.Name == "uniqueidentifier") t.Len = 36;
            }
            else if (t.Name is "decimal" or "numeric")
            {
                t.Prec = a == "" ? 18 : int.Parse(a);
                t.Scale = b == "" ? 0 : int.Parse(b);
            }
            else if (t.Name is "money" or "smallmoney") { t.Prec = 19; t.Scale = 4; }
            return t;
        }

        // The higher-precedence type of two (an unknown type gives way to the other).
        public static TType Higher(TType a, TType b)
        {
            if (a.Cat == TK.Unknown) return b;
            if (b.Cat == TK.Unknown) return a;
            if (a.Name == b.Name) return a.Len < 0 || (b.Len >= 0 && a.Len >= b.Len) ? a : b;
            return a.Rank >= b.Rank ? a : b;
        }

        public static TType Infer(object v) => v switch
        {
            long or int or short or byte or bool => BigInt,
            double or decimal or float => Float,
            byte[] => Parse("varbinary(max)"),
            null => Unknown,
            _ => NVarMax
        };
    }

    static class Val
    {
        public const string DateFmt = "yyyy-MM-dd HH:mm:ss.fff";
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly string[] Months = { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };

        // A value from a client (RPC) or from C# into SQLite form.
        public static object FromClr(object v)
        {
            switch (v)
            {
                case null: case DBNull: return null;
                case bool b: return b ? 1L : 0L;
                case byte or sbyte or short or ushort or int or uint or long: return Convert.ToInt64(v);
                case ulong u: return (long)u;
                case decimal m: return (double)m;
                case float f: return (double)f;
                case double d: return d;
                case System.DateTime dt: return dt.ToString(DateFmt, Inv);
                case byte[] bs: return bs;
                default: return Convert.ToString(v, Inv);
            }
        }

        // A value in SQLite form, of T-SQL type t, as the CLR type a client expects for t.
        public static object ToClr(object v, TType t)
        {
            if (v == null || v is DBNull) return null;
            if (t.Cat == TK.Unknown) return v is long or double or string or byte[] ? v : Convert.ToString(v, Inv);
            v = Conv(v, TType.Unknown, t);
            if (v == null) return null;
            switch (t.Name)
            {
                case "bigint": return Convert.ToInt64(v);
                case "int": return Convert.ToInt32(v);
                case "smallint": return Convert.ToInt16(v);
                case "tinyint": return Convert.ToByte(v);
                case "bit": return Convert.ToInt64(v) != 0;
            }
            switch (t.Cat)
            {
                case TK.Dec: return Convert.ToDecimal(v);
                case TK.Float: return Convert.ToDouble(v);
                case TK.Date: return ParseDate((string)v);
                case TK.Bin: return v as byte[] ?? Encoding.Unicode.GetBytes(v.ToString());
                default: return v as string ?? Convert.ToString(v, Inv);
            }
        }

        static string Show(object v) => v is byte[] b ? "0x" + Convert.ToHexString(b) : Convert.ToString(v, Inv);

        static SqlErr ConvFail(object v, TType src, TType dst) =>
            new SqlErr(245, $"Conversion failed when converting the {(src.Cat == TK.Str ? src.Name : "nvarchar")} value '{Show(v)}' to data type {dst.Name}.", 2);

        public static SqlErr Overflow(TType dst) => new SqlErr(8115, $"Arithmetic overflow error converting expression to data type {dst.Name}.");

        // Converts v (SQLite form, of type src) to type dst, as CONVERT/implicit conversion does.
        // strict: a string or binary too long for dst is an error (8152) instead of being cut.
        public static object Conv(object v, TType src, TType dst, int style = -1, bool strict = false)
        {
            if (v == null || v is DBNull) return null;
            if (v is not (long or double or string or byte[])) v = FromClr(v);
            if (dst.Cat == TK.Unknown) return v;
            if (src.Cat == TK.Unknown) src = TType.Infer(v);
            switch (dst.Cat)
            {
                case TK.Int:
                    {
                        long l;
                        if (v is long x) l = x;
                        else if (v is double d)
                        {
                            if (d >= 9.3e18 || d <= -9.3e18) throw Overflow(dst);
                            l = (long)Math.Truncate(d);
                        }
                        else if (v is string s)
                        {
                            // A datetime is cut down to whole days here, unlike SQL Server, which
                            // rounds a datetime to the nearest day when converting it to int.
                            if (src.Cat == TK.Date) l = (long)(ParseDate(s) - new System.DateTime(1900, 1, 1)).TotalDays;
                            else
                            {
                                string t = s.Trim();
                                if (t == "") l = 0;
                                else if (!long.TryParse(t, NumberStyles.AllowLeadingSign, Inv, out l))
                                {
                                    if (dst.Name == "bit" && t.Equals("true", StringComparison.OrdinalIgnoreCase)) l = 1;
                                    else if (dst.Name == "bit" && t.Equals("false", StringComparison.OrdinalIgnoreCase)) l = 0;
                                    else if (decimal.TryParse(t, NumberStyles.Float, Inv, out var dm) && src.Cat != TK.Str) l = (long)dm;
                                    else throw ConvFail(v, src, dst);
                                }
                            }
                        }
                        else { var b = (byte[])v; l = 0; foreach (var by in b) l = (l << 8) | by; }
                        switch (dst.Name)
                        {
                            case "bit": return l != 0 ? 1L : 0L;
                            case "tinyint": if (l < 0 || l > 255) throw Overflow(dst); break;
                            case "smallint": if (l < short.MinValue || l > short.MaxValue) throw Overflow(dst); break;
                            case "int": if (l < int.MinValue || l > int.MaxValue) throw Overflow(dst); break;
                        }
                        return l;
                    }
                case TK.Dec:
                case TK.Float:
                    {
                        double d;
                        if (v is long l) d = l;
                        else if (v is double x) d = x;
                        else if (v is string s)
                        {
                            if (src.Cat == TK.Date) d = (ParseDate(s) - new System.DateTime(1900, 1, 1)).TotalDays;
                            else if (s.Trim() == "" && dst.Cat == TK.Float) d = 0;
                            else if (!double.TryParse(s.Trim(), NumberStyles.Float, Inv, out d))
                                throw new SqlErr(8114, $"Error converting data type {src.Name} to {dst.Name}.", 2);
                        }
                        else throw ConvFail(v, src, dst);
                        // Decimal, numeric and money values are held as double and rounded to at
                        // most 15 places here, unlike SQL Server, whose decimal keeps up to 38
                        // digits exactly.
                        if (dst.Cat == TK.Dec) d = Math.Round(d, Math.Min(15, dst.Scale), MidpointRounding.AwayFromZero);
                        return d;
                    }
                case TK.Date:
                    {
                        System.DateTime dt;
                        if (v is string s) dt = src.Cat == TK.Date ? ParseDate(s) : StrToDate(s);
                        else if (v is long l) dt = new System.DateTime(1900, 1, 1).AddDays(l);
                        else if (v is double d) dt = new System.DateTime(1900, 1, 1).AddDays(d);
                        else throw ConvFail(v, src, dst);
                        if (dst.Name == "date") dt = dt.Date;
                        return dt.ToString(DateFmt, Inv);
                    }
                case TK.Str:
                    {
                        string s;
                        // A float becomes fixed-point text with up to 15 decimals here, unlike SQL
                        // Server, whose default float-to-character conversion keeps six
                        // significant digits and switches to exponent form for large values.
                        if (v is string x) s = src.Cat == TK.Date ? DateToStr(ParseDate(x), style) : x;
                        else if (v is long l) s = src.Name == "bit" ? (l != 0 ? "1" : "0") : l.ToString(Inv);
                        else if (v is double d) s = src.Cat == TK.Dec ? d.ToString("F" + Math.Min(15, src.Scale), Inv) : d.ToString("0.###############", Inv);
                        else s = style == 2 ? Convert.ToHexString((byte[])v) : dst.Unicode ? Encoding.Unicode.GetString((byte[])v) : Encoding.Latin1.GetString((byte[])v);
                        if (!dst.Unicode) s = Ansi(s);
                        if (dst.Len > 0 && s.Length > dst.Len)
                        {
                            if (strict && s.TrimEnd(' ').Length > dst.Len) throw new SqlErr(8152, "String or binary data would be truncated.");
                            s = s.Substring(0, dst.Len);
                        }
                        if ((dst.Name == "char" || dst.Name == "nchar") && dst.Len > 0) s = s.PadRight(dst.Len);
                        return s;
                    }
                case TK.Bin:
                    {
                        // Every integer becomes 8 big-endian bytes here, because all integer types
                        // are held as long, unlike SQL Server, where an int converts to 4 bytes.
                        byte[] b = v switch
                        {
                            byte[] x => x,
                            string s => src.Unicode ? Encoding.Unicode.GetBytes(s) : Encoding.Latin1.GetBytes(s),
                            long l => BitConverter.GetBytes(l).Reverse().ToArray(),
                            _ => throw ConvFail(v, src, dst)
                        };
                        if (dst.Len > 0 && b.Length > dst.Len)
                        {
                            if (strict) throw new SqlErr(8152, "String or binary data would be truncated.");
                            b = b.Take(dst.Len).ToArray();
                        }
                        return b;
                    }
            }
            return v;
        }

        // Characters a varchar (code page 1252) cannot hold become '?'.
        static readonly string Cp1252High = "\u20AC\u201A\u0192\u201E\u2026\u2020\u2021\u02C6\u2030\u0160\u2039\u0152\u017D\u2018\u2019\u201C\u201D\u2022\u2013\u2014\u02DC\u2122\u0161\u203A\u0153\u017E\u0178";

        static string Ansi(string s)
        {
            foreach (char c in s)
                if (c > 0xFF) return new string(s.Select(ch => ch <= 0xFF || Cp1252High.IndexOf(ch) >= 0 ? ch : '?').ToArray());
            return s;
        }

        public static System.DateTime ParseDate(string s)
        {
            if (System.DateTime.TryParseExact(s, DateFmt, Inv, DateTimeStyles.None, out var d)) return d;
            return StrToDate(s);
        }

        static readonly string[] InFormats = { "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyyMMdd", "yyyyMMdd HH:mm:ss",
            "yyyyMMdd HH:mm:ss.fff", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm:ss.FFFFFFF", "MM/dd/yyyy", "MM/dd/yyyy HH:mm:ss",
            "M/d/yyyy", "M/d/yyyy H:mm:ss", "M/d/yyyy h:mm:ss tt", "yyyy/MM/dd", "yyyy/MM/dd HH:mm:ss" };

        public static System.DateTime StrToDate(string s)
        {
            string t = s.Trim();
            if (System.DateTime.TryParseExact(t, InFormats, Inv, DateTimeStyles.None, out var d)) return d;
            if (System.DateTime.TryParse(t, Inv, DateTimeStyles.None, out d)) return d;
            throw new SqlErr(241, "Conversion failed when converting date and/or time from character string.", 2);
        }

        static string DateToStr(System.DateTime d, int style)
        {
            switch (style)
            {
                case 112: return d.ToString("yyyyMMdd", Inv);
                case 121: return d.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv);
                // Any style other than 112 or 121 gets the 'Mon dd yyyy hh:miAM' form in this
                // stub, for every date type, unlike SQL Server, which gives other styles their own
                // layouts (101 is 'mm/dd/yyyy') and converts date and datetime2 by default to the
                // ISO form.
                default:
                    int h = d.Hour % 12 == 0 ? 12 : d.Hour % 12;
                    return $"{Months[d.Month - 1]} {d.Day,2} {d.Year} {h,2}:{d.Minute:00}{(d.Hour < 12 ? "AM" : "PM")}";
            }
        }
    }
}

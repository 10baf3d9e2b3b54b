// A stand-in for Microsoft SQL Server, used because none runs here.
// TDS byte helpers and data types: reading RPC parameter values, writing column and RETURNVALUE values.
using System.Text;

namespace SqlServerStandIn
{
    // Reads a TDS message payload (little-endian).
    public sealed class TdsReader
    {
        public readonly byte[] Buf;
        public int Pos;
        public TdsReader(byte[] buf, int pos = 0) { Buf = buf; Pos = pos; }
        public bool AtEnd => Pos >= Buf.Length;
        public byte Byte() => Buf[Pos++];
        public ushort UShort() { ushort v = BitConverter.ToUInt16(Buf, Pos); Pos += 2; return v; }
        public uint UInt() { uint v = BitConverter.ToUInt32(Buf, Pos); Pos += 4; return v; }
        public ulong ULong() { ulong v = BitConverter.ToUInt64(Buf, Pos); Pos += 8; return v; }
        public byte[] Bytes(int n)
        {
            if (n < 0 || Pos + n > Buf.Length) throw new InvalidDataException("TDS data shorter than announced");
            var b = new byte[n]; Array.Copy(Buf, Pos, b, 0, n); Pos += n; return b;
        }
        public string Ucs2(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));
        public string BVarChar() => Ucs2(Byte());
    }

    // Builds a TDS response payload (little-endian).
    public sealed class TdsWriter
    {
        public readonly MemoryStream Ms = new MemoryStream();
        public long Length => Ms.Length;
        public void Byte(int b) => Ms.WriteByte((byte)b);
        public void Bytes(byte[] b) => Ms.Write(b, 0, b.Length);
        public void UShort(int v) => Bytes(BitConverter.GetBytes((ushort)v));
        public void Int(int v) => Bytes(BitConverter.GetBytes(v));
        public void UInt(uint v) => Bytes(BitConverter.GetBytes(v));
        public void Long(long v) => Bytes(BitConverter.GetBytes(v));
        public void ULong(ulong v) => Bytes(BitConverter.GetBytes(v));
        public void Ucs2(string s) => Bytes(Encoding.Unicode.GetBytes(s));
        public void BVarChar(string s) { s ??= ""; if (s.Length > 255) s = s.Substring(0, 255); Byte(s.Length); Ucs2(s); }
        public void UsVarChar(string s) { s ??= ""; if (s.Length > 65535) s = s.Substring(0, 65535); UShort(s.Length); Ucs2(s); }
        public void Append(TdsWriter w) => w.Ms.WriteTo(Ms);
        public byte[] ToArray() => Ms.ToArray();
        public void PatchByte(long pos, byte b) { var buf = Ms.GetBuffer(); buf[pos] = b; }
        public byte ByteAt(long pos) => Ms.GetBuffer()[pos];
    }

    // One TDS TYPE_INFO: the type byte and its length/collation. Only the types SqlClient sends for the
    // project's parameters (bigint, int, tinyint, bit, datetime, nvarchar, varchar) and floats for results.
    public sealed class TdsType
    {
        public const byte INTN = 0x26, BITN = 0x68, FLTN = 0x6D, DATETIMN = 0x6F, BIGVARCHR = 0xA7, NVARCHAR = 0xE7;
        public static readonly byte[] DefaultCollation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // Latin1_General_CI_AS-like, lcid 0x0409
        static readonly DateTime Base1900 = new DateTime(1900, 1, 1);

        public byte Type;
        public int MaxLen;       // byte length; 0xFFFF for the (max) types
        public byte[] Collation;

        public bool IsPlp => MaxLen == 0xFFFF && (Type == NVARCHAR || Type == BIGVARCHR);
        bool IsChar => Type == NVARCHAR || Type == BIGVARCHR;

        public static TdsType Of(byte type, int maxLen) => new TdsType { Type = type, MaxLen = maxLen, Collation = DefaultCollation };

        // Reads TYPE_INFO.
        public static TdsType Read(TdsReader r)
        {
            byte t = r.Byte();
            switch (t)
            {
                case INTN: case BITN: case FLTN: case DATETIMN: return Of(t, r.Byte());
                case BIGVARCHR: case NVARCHAR: { var ti = Of(t, r.UShort()); ti.Collation = r.Bytes(5); return ti; }
                // Parameters of any other type, such as decimal, varbinary, uniqueidentifier or
                // datetime2, are rejected here, whereas SQL Server accepts them.
                default: throw new NotSupportedException("TDS type 0x" + t.ToString("X2") + " is not supported by the stand-in");
            }
        }

        // The T-SQL spelling of this type.
        public string Decl()
        {
            string n(int chars) => MaxLen == 0xFFFF ? "max" : Math.Max(1, chars).ToString();
            switch (Type)
            {
                case INTN: return MaxLen == 1 ? "tinyint" : MaxLen == 2 ? "smallint" : MaxLen == 8 ? "bigint" : "int";
                case BITN: return "bit";
                case FLTN: return "float";
                case DATETIMN: return "datetime";
                case BIGVARCHR: return "varchar(" + n(MaxLen) + ")";
                default: return "nvarchar(" + n(MaxLen / 2) + ")";
            }
        }

        static Encoding Ansi => Encoding.Latin1;

        // Reads one value of this type (as sent in an RPC parameter); null for SQL NULL.
        public object ReadValue(TdsReader r)
        {
            byte[] data;
            if (IsPlp) data = ReadPlp(r);
            else if (IsChar) { int len = r.UShort(); data = len == 0xFFFF ? null : r.Bytes(len); }
            else { int len = r.Byte(); data = len == 0 ? null : r.Bytes(len); }
            if (data == null) return null;
            switch (Type)
            {
                case INTN:
                    return data.Length == 1 ? data[0] : data.Length == 2 ? BitConverter.ToInt16(data, 0)
                        : data.Length == 4 ? BitConverter.ToInt32(data, 0) : (object)BitConverter.ToInt64(data, 0);
                case BITN: return data[0] != 0;
                case FLTN: return data.Length == 4 ? BitConverter.ToSingle(data, 0) : BitConverter.ToDouble(data, 0);
                case DATETIMN: return Base1900.AddDays(BitConverter.ToInt32(data, 0)).AddTicks((long)Math.Round(BitConverter.ToUInt32(data, 4) * (10000000.0 / 300)));
                case NVARCHAR: return Encoding.Unicode.GetString(data);
                default: return Ansi.GetString(data);
            }
        }

        static byte[] ReadPlp(TdsReader r)
        {
            ulong total = r.ULong();
            if (total == 0xFFFFFFFFFFFFFFFF) return null;
            var ms = new MemoryStream();
            while (true)
            {
                int n = (int)r.UInt();
                if (n == 0) break;
                ms.Write(r.Buf, r.Pos, n); r.Pos += n;
            }
            return ms.ToArray();
        }

        // Writes this TYPE_INFO (as in COLMETADATA and RETURNVALUE).
        public void WriteInfo(TdsWriter w)
        {
            w.Byte(Type);
            if (IsChar) { w.UShort(MaxLen); w.Bytes(Collation ?? DefaultCollation); }
            else w.Byte(MaxLen);
        }

        // The type used to send back a value of this type.
        public TdsType ForOutput() => new TdsType { Type = Type, MaxLen = MaxLen, Collation = Collation ?? DefaultCollation };

        // Writes one value (null = SQL NULL), converting it to this type.
        public void WriteValue(TdsWriter w, object v)
        {
            if (v is DBNull) v = null;
            if (IsChar)
            {
                byte[] b = v == null ? null : Type == NVARCHAR ? Encoding.Unicode.GetBytes(Str(v)) : Ansi.GetBytes(Str(v));
                if (IsPlp)
                {
                    if (b == null) { w.ULong(0xFFFFFFFFFFFFFFFF); return; }
                    w.ULong((ulong)b.Length);
                    if (b.Length > 0) { w.UInt((uint)b.Length); w.Bytes(b); }
                    w.UInt(0);
                    return;
                }
                if (b == null) { w.UShort(0xFFFF); return; }
                if (b.Length > MaxLen) { int n = MaxLen; if (Type == NVARCHAR) n &= ~1; Array.Resize(ref b, n); }
                w.UShort(b.Length); w.Bytes(b);
                return;
            }
            if (v == null) { w.Byte(0); return; }
            switch (Type)
            {
                case INTN:
                    {
                        long l = Int64(v);
                        w.Byte(MaxLen);
                        var b = BitConverter.GetBytes(l); w.Ms.Write(b, 0, MaxLen);
                        return;
                    }
                case BITN: w.Byte(1); w.Byte(Bool(v) ? 1 : 0); return;
                case FLTN:
                    {
                        double d = Convert.ToDouble(v, System.Globalization.CultureInfo.InvariantCulture);
                        if (MaxLen == 4) { w.Byte(4); w.Bytes(BitConverter.GetBytes((float)d)); } else { w.Byte(8); w.Bytes(BitConverter.GetBytes(d)); }
                        return;
                    }
                default:
                    {
                        DateTime dt = Date(v);
                        int days = (int)(dt.Date - Base1900).TotalDays;
                        long ticks = (long)Math.Round(dt.TimeOfDay.Ticks * 300.0 / 10000000.0);
                        if (ticks >= 300L * 86400) { days++; ticks = 0; }
                        w.Byte(8); w.Int(days); w.UInt((uint)ticks);
                        return;
                    }
            }
        }

        static string Str(object v)
        {
            switch (v)
            {
                case string s: return s;
                case bool b: return b ? "1" : "0";
                case DateTime d: return d.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
                case IFormattable f: return f.ToString(null, System.Globalization.CultureInfo.InvariantCulture);
                default: return v.ToString();
            }
        }
        static long Int64(object v)
        {
            switch (v)
            {
                case bool b: return b ? 1 : 0;
                case string s: return (long)decimal.Parse(s.Trim(), System.Globalization.CultureInfo.InvariantCulture);
                case double d: return (long)d;
                case decimal m: return (long)m;
                default: return Convert.ToInt64(v, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        static bool Bool(object v)
        {
            if (v is bool b) return b;
            if (v is string s) { s = s.Trim(); if (bool.TryParse(s, out var r)) return r; return decimal.Parse(s, System.Globalization.CultureInfo.InvariantCulture) != 0; }
            return Convert.ToDecimal(v, System.Globalization.CultureInfo.InvariantCulture) != 0;
        }
        static DateTime Date(object v) => v is DateTime d ? d : v is string s ? DateTime.Parse(s, System.Globalization.CultureInfo.InvariantCulture) : Convert.ToDateTime(v, System.Globalization.CultureInfo.InvariantCulture);

        // The TDS type for a result column of CLR type t with the given values.
        public static TdsType ForColumn(Type t, IList<object[]> rows, int col)
        {
            if (t == typeof(long)) return Of(INTN, 8);
            if (t == typeof(int)) return Of(INTN, 4);
            if (t == typeof(short)) return Of(INTN, 2);
            if (t == typeof(byte)) return Of(INTN, 1);
            if (t == typeof(bool)) return Of(BITN, 1);
            if (t == typeof(DateTime)) return Of(DATETIMN, 8);
            // Decimal columns go out as 8-byte floats, so the client receives a double and may
            // lose precision, where SQL Server sends decimal with its precision and scale.
            if (t == typeof(double) || t == typeof(decimal)) return Of(FLTN, 8);
            bool longStr = rows.Any(r => r[col] != null && r[col] is not DBNull && Str(r[col]).Length > 4000);
            // Strings and every other CLR type become nvarchar of 8000 bytes, or nvarchar(max)
            // when some value exceeds 4000 characters, so the column type depends on the rows
            // rather than on a declared column type as in SQL Server.
            return Of(NVARCHAR, longStr ? 0xFFFF : 8000);
        }
    }
}

// A stand-in for Microsoft SQL Server, used because none runs here.
// TDS byte helpers and data types: reading RPC parameter values, writing column and RETURNVALUE values.
using System.Numerics;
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
        public int Int() { int v = BitConverter.ToInt32(Buf, Pos); Pos += 4; return v; }
        public uint UInt() { uint v = BitConverter.ToUInt32(Buf, Pos); Pos += 4; return v; }
        public long Long() { long v = BitConverter.ToInt64(Buf, Pos); Pos += 8; return v; }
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

    // One TDS TYPE_INFO: the type byte and its length/precision/scale/collation.
    public sealed class TdsType
    {
        public const byte INTN = 0x26, BITN = 0x68, FLTN = 0x6D, MONEYN = 0x6E, DATETIMN = 0x6F, DECIMALN = 0x6A, NUMERICN = 0x6C,
            GUID = 0x24, DATEN = 0x28, TIMEN = 0x29, DATETIME2N = 0x2A, DTOFFSETN = 0x2B,
            BIGVARBIN = 0xA5, BIGBINARY = 0xAD, BIGVARCHR = 0xA7, BIGCHAR = 0xAF, NVARCHAR = 0xE7, NCHAR = 0xEF,
            TEXT = 0x23, NTEXT = 0x63, IMAGE = 0x22, SSVARIANT = 0x62;
        public static readonly byte[] DefaultCollation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // Latin1_General_CI_AS-like, lcid 0x0409
        static readonly DateTime Base1900 = new DateTime(1900, 1, 1);

        public byte Type;
        public int MaxLen;       // byte length; 0xFFFF for the (max) types
        public byte Prec, Scale;
        public byte[] Collation;

        public bool IsPlp => MaxLen == 0xFFFF && (Type == NVARCHAR || Type == BIGVARCHR || Type == BIGVARBIN);
        bool IsChar => Type == NVARCHAR || Type == NCHAR || Type == BIGVARCHR || Type == BIGCHAR || Type == TEXT || Type == NTEXT;

        public static TdsType Of(byte type, int maxLen, byte prec = 0, byte scale = 0) =>
            new TdsType { Type = type, MaxLen = maxLen, Prec = prec, Scale = scale, Collation = DefaultCollation };

        // Reads TYPE_INFO; fixed-length types become their nullable (N) form with the same meaning.
        public static TdsType Read(TdsReader r)
        {
            byte t = r.Byte();
            switch (t)
            {
                case 0x1F: return Of(INTN, 4); // NULLTYPE
                case 0x30: return Of(INTN, 1).Fixed(1);
                case 0x34: return Of(INTN, 2).Fixed(2);
                case 0x38: return Of(INTN, 4).Fixed(4);
                case 0x7F: return Of(INTN, 8).Fixed(8);
                case 0x32: return Of(BITN, 1).Fixed(1);
                case 0x3B: return Of(FLTN, 4).Fixed(4);
                case 0x3E: return Of(FLTN, 8).Fixed(8);
                case 0x3C: return Of(MONEYN, 8).Fixed(8);
                case 0x7A: return Of(MONEYN, 4).Fixed(4);
                case 0x3A: return Of(DATETIMN, 4).Fixed(4);
                case 0x3D: return Of(DATETIMN, 8).Fixed(8);
                case GUID: case INTN: case BITN: case FLTN: case MONEYN: case DATETIMN:
                    return Of(t, r.Byte());
                case DECIMALN: case NUMERICN:
                    { int len = r.Byte(); byte p = r.Byte(); byte s = r.Byte(); return Of(t, len, p, s); }
                case DATEN: return Of(t, 3);
                case TIMEN: case DATETIME2N: case DTOFFSETN: return Of(t, 0, 0, r.Byte());
                case BIGVARBIN: case BIGBINARY: return Of(t, r.UShort());
                case BIGVARCHR: case BIGCHAR: case NVARCHAR: case NCHAR:
                    { var ti = Of(t, r.UShort()); ti.Collation = r.Bytes(5); return ti; }
                case TEXT: case NTEXT:
                    { var ti = Of(t, r.Int()); ti.Collation = r.Bytes(5); return ti; }
                case IMAGE: return Of(t, r.Int());
                case SSVARIANT: return Of(t, r.Int());
                default: throw new NotSupportedException("TDS type 0x" + t.ToString("X2") + " is not supported by the stand-in");
            }
        }

        int fixedLen; // >0: the value was sent with no length prefix
        TdsType Fixed(int n) { fixedLen = n; return this; }

        // The T-SQL spelling of this type.
        public string Decl()
        {
            string n(int chars) => MaxLen == 0xFFFF ? "max" : Math.Max(1, chars).ToString();
            switch (Type)
            {
                case INTN: return MaxLen == 1 ? "tinyint" : MaxLen == 2 ? "smallint" : MaxLen == 8 ? "bigint" : "int";
                case BITN: return "bit";
                case FLTN: return MaxLen == 4 ? "real" : "float";
                case MONEYN: return MaxLen == 4 ? "smallmoney" : "money";
                case DATETIMN: return MaxLen == 4 ? "smalldatetime" : "datetime";
                case DECIMALN: case NUMERICN: return "decimal(" + Prec + "," + Scale + ")";
                case GUID: return "uniqueidentifier";
                case DATEN: return "date";
                case TIMEN: return "time(" + Scale + ")";
                case DATETIME2N: return "datetime2(" + Scale + ")";
                case DTOFFSETN: return "datetimeoffset(" + Scale + ")";
                case BIGVARBIN: return "varbinary(" + n(MaxLen) + ")";
                case BIGBINARY: return "binary(" + n(MaxLen) + ")";
                case BIGVARCHR: return "varchar(" + n(MaxLen) + ")";
                case BIGCHAR: return "char(" + n(MaxLen) + ")";
                case NVARCHAR: return "nvarchar(" + n(MaxLen / 2) + ")";
                case NCHAR: return "nchar(" + n(MaxLen / 2) + ")";
                case TEXT: return "text";
                case NTEXT: return "ntext";
                case IMAGE: return "image";
                default: return "sql_variant";
            }
        }

        static Encoding Ansi => Encoding.Latin1;

        // Reads one value of this type (as sent in an RPC parameter); null for SQL NULL.
        public object ReadValue(TdsReader r)
        {
            byte[] data;
            if (fixedLen > 0) data = r.Bytes(fixedLen);
            else if (IsPlp) data = ReadPlp(r);
            else if (Type == BIGVARBIN || Type == BIGBINARY || Type == BIGVARCHR || Type == BIGCHAR || Type == NVARCHAR || Type == NCHAR)
            { int len = r.UShort(); data = len == 0xFFFF ? null : r.Bytes(len); }
            else if (Type == TEXT || Type == NTEXT || Type == IMAGE || Type == SSVARIANT)
            { int len = r.Int(); data = len < 0 ? null : r.Bytes(len); }
            else { int len = r.Byte(); data = len == 0 ? null : r.Bytes(len); }
            if (data == null) return null;
            switch (Type)
            {
                case INTN:
                    return data.Length == 1 ? data[0] : data.Length == 2 ? BitConverter.ToInt16(data, 0)
                        : data.Length == 4 ? BitConverter.ToInt32(data, 0) : (object)BitConverter.ToInt64(data, 0);
                case BITN: return data[0] != 0;
                case FLTN: return data.Length == 4 ? (double)BitConverter.ToSingle(data, 0) : BitConverter.ToDouble(data, 0);
                case MONEYN:
                    {
                        long v = data.Length == 4 ? BitConverter.ToInt32(data, 0)
                            : ((long)BitConverter.ToInt32(data, 0) << 32) | BitConverter.ToUInt32(data, 4);
                        return v / 10000m;
                    }
                case DATETIMN:
                    if (data.Length == 4) return Base1900.AddDays(BitConverter.ToUInt16(data, 0)).AddMinutes(BitConverter.ToUInt16(data, 2));
                    return Base1900.AddDays(BitConverter.ToInt32(data, 0)).AddTicks((long)Math.Round(BitConverter.ToUInt32(data, 4) * (10000000.0 / 300)));
                case DECIMALN: case NUMERICN: return ReadDecimal(data, Scale);
                case GUID: return new Guid(data).ToString();
                case DATEN: return DateTime.MinValue.AddDays(Int24(data, 0));
                case TIMEN: return TimeSpan.FromTicks(TimeTicks(data, data.Length, Scale)).ToString();
                case DATETIME2N: case DTOFFSETN:
                    {
                        int tl = Type == DTOFFSETN ? data.Length - 5 : data.Length - 3;
                        return DateTime.MinValue.AddDays(Int24(data, tl)).AddTicks(TimeTicks(data, tl, Scale));
                    }
                case NVARCHAR: case NCHAR: case NTEXT: return Encoding.Unicode.GetString(data);
                case BIGVARCHR: case BIGCHAR: case TEXT: return Ansi.GetString(data);
                case BIGVARBIN: case BIGBINARY: case IMAGE: return data;
                default: return null;
            }
        }

        static int Int24(byte[] d, int o) => d[o] | (d[o + 1] << 8) | (d[o + 2] << 16);
        static long TimeTicks(byte[] d, int len, int scale)
        {
            long v = 0;
            for (int i = len - 1; i >= 0; i--) v = (v << 8) | d[i];
            for (int i = scale; i < 7; i++) v *= 10;
            return v;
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

        static object ReadDecimal(byte[] data, int scale)
        {
            bool positive = data[0] == 1;
            var mag = new byte[data.Length - 1 + 1];
            Array.Copy(data, 1, mag, 0, data.Length - 1); // trailing 0 keeps it unsigned
            var big = new BigInteger(mag);
            if (!positive) big = -big;
            try { return (decimal)big / Pow10(scale); }
            catch (OverflowException) { return (double)big / Math.Pow(10, scale); }
        }
        static decimal Pow10(int n) { decimal d = 1m; for (int i = 0; i < n; i++) d *= 10m; return d; }

        // Writes this TYPE_INFO (as in COLMETADATA and RETURNVALUE).
        public void WriteInfo(TdsWriter w)
        {
            w.Byte(Type);
            switch (Type)
            {
                case INTN: case BITN: case FLTN: case MONEYN: case DATETIMN: case GUID: w.Byte(MaxLen); break;
                case DECIMALN: case NUMERICN: w.Byte(MaxLen); w.Byte(Prec); w.Byte(Scale); break;
                case DATEN: break;
                case TIMEN: case DATETIME2N: case DTOFFSETN: w.Byte(Scale); break;
                case BIGVARBIN: case BIGBINARY: w.UShort(MaxLen); break;
                default: w.UShort(MaxLen); w.Bytes(Collation ?? DefaultCollation); break;
            }
        }

        // The type used to send back a value of this type (text types go back as (max) types).
        public TdsType ForOutput()
        {
            if (Type == NTEXT) return Of(NVARCHAR, 0xFFFF);
            if (Type == TEXT) return Of(BIGVARCHR, 0xFFFF);
            if (Type == IMAGE) return Of(BIGVARBIN, 0xFFFF);
            if (Type == SSVARIANT) return Of(NVARCHAR, 0xFFFF);
            if (Type == DECIMALN || Type == NUMERICN) { var t = Of(Type, DecBytes(Prec) + 1, Prec, Scale); return t; }
            var c = Of(Type, MaxLen, Prec, Scale); c.Collation = Collation ?? DefaultCollation; return c;
        }

        static int DecBytes(int prec) => prec <= 9 ? 4 : prec <= 19 ? 8 : prec <= 28 ? 12 : 16;

        // Writes one value (null = SQL NULL), converting it to this type.
        public void WriteValue(TdsWriter w, object v)
        {
            if (v is DBNull) v = null;
            bool varLen = Type == BIGVARBIN || Type == BIGBINARY || Type == BIGVARCHR || Type == BIGCHAR || Type == NVARCHAR || Type == NCHAR;
            if (varLen)
            {
                byte[] b = v == null ? null : IsChar ? (Type == NVARCHAR || Type == NCHAR ? Encoding.Unicode.GetBytes(Str(v)) : Ansi.GetBytes(Str(v))) : Bin(v);
                if (IsPlp)
                {
                    if (b == null) { w.ULong(0xFFFFFFFFFFFFFFFF); return; }
                    w.ULong((ulong)b.Length);
                    if (b.Length > 0) { w.UInt((uint)b.Length); w.Bytes(b); }
                    w.UInt(0);
                    return;
                }
                if (b == null) { w.UShort(0xFFFF); return; }
                if (b.Length > MaxLen) { int n = MaxLen; if (Type == NVARCHAR || Type == NCHAR) n &= ~1; Array.Resize(ref b, n); }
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
                case MONEYN:
                    {
                        long m = (long)decimal.Round(Convert.ToDecimal(v, System.Globalization.CultureInfo.InvariantCulture) * 10000m);
                        if (MaxLen == 4) { w.Byte(4); w.Int((int)m); } else { w.Byte(8); w.Int((int)(m >> 32)); w.UInt((uint)m); }
                        return;
                    }
                case DATETIMN:
                    {
                        DateTime dt = Date(v);
                        if (MaxLen == 4)
                        {
                            var t = dt - Base1900;
                            w.Byte(4); w.UShort((int)t.TotalDays); w.UShort((int)Math.Round(t.TotalMinutes - Math.Floor(t.TotalDays) * 1440));
                            return;
                        }
                        int days = (int)(dt.Date - Base1900).TotalDays;
                        long ticks = (long)Math.Round(dt.TimeOfDay.Ticks * 300.0 / 10000000.0);
                        if (ticks >= 300L * 86400) { days++; ticks = 0; }
                        w.Byte(8); w.Int(days); w.UInt((uint)ticks);
                        return;
                    }
                case DECIMALN: case NUMERICN:
                    {
                        decimal d = Convert.ToDecimal(v, System.Globalization.CultureInfo.InvariantCulture);
                        d = decimal.Round(d, Math.Min((int)Scale, 28));
                        int[] bits = decimal.GetBits(d);
                        var big = (new BigInteger((uint)bits[2]) << 64) | (new BigInteger((uint)bits[1]) << 32) | new BigInteger((uint)bits[0]);
                        for (int i = (bits[3] >> 16) & 0xFF; i < Scale; i++) big *= 10;
                        int nb = MaxLen - 1;
                        var mag = big.ToByteArray(); var outb = new byte[nb];
                        Array.Copy(mag, outb, Math.Min(nb, mag.Length));
                        w.Byte(MaxLen); w.Byte(d < 0 ? 0 : 1); w.Bytes(outb);
                        return;
                    }
                case GUID:
                    { var g = v is Guid gg ? gg : v is byte[] gb ? new Guid(gb) : Guid.Parse(Str(v)); w.Byte(16); w.Bytes(g.ToByteArray()); return; }
                case DATEN:
                    { int days = (int)(Date(v).Date - DateTime.MinValue).TotalDays; w.Byte(3); Int24(w, days); return; }
                case TIMEN: case DATETIME2N: case DTOFFSETN:
                    {
                        DateTime dt = Type == TIMEN && v is TimeSpan ts ? DateTime.MinValue + ts : Type == TIMEN && v is string tsS ? DateTime.MinValue + TimeSpan.Parse(tsS) : Date(v);
                        int tl = Scale <= 2 ? 3 : Scale <= 4 ? 4 : 5;
                        long t = dt.TimeOfDay.Ticks; for (int i = Scale; i < 7; i++) t /= 10;
                        int len = tl + (Type == TIMEN ? 0 : 3) + (Type == DTOFFSETN ? 2 : 0);
                        w.Byte(len);
                        var tb = BitConverter.GetBytes(t); w.Ms.Write(tb, 0, tl);
                        if (Type != TIMEN) Int24(w, (int)(dt.Date - DateTime.MinValue).TotalDays);
                        if (Type == DTOFFSETN) w.UShort(0);
                        return;
                    }
                default: throw new NotSupportedException("cannot write TDS type 0x" + Type.ToString("X2"));
            }
        }

        static void Int24(TdsWriter w, int v) { w.Byte(v & 0xFF); w.Byte((v >> 8) & 0xFF); w.Byte((v >> 16) & 0xFF); }

        static string Str(object v)
        {
            switch (v)
            {
                case string s: return s;
                case bool b: return b ? "1" : "0";
                case DateTime d: return d.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
                case byte[] bytes: return "0x" + Convert.ToHexString(bytes);
                case IFormattable f: return f.ToString(null, System.Globalization.CultureInfo.InvariantCulture);
                default: return v.ToString();
            }
        }
        static byte[] Bin(object v) => v is byte[] b ? b : v is string s ? Encoding.Unicode.GetBytes(s) : BitConverter.GetBytes(Int64(v));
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
            if (t == typeof(double) || t == typeof(float)) return Of(FLTN, 8);
            if (t == typeof(decimal))
            {
                int scale = 0;
                foreach (var r in rows)
                    if (r[col] is decimal d) scale = Math.Max(scale, (decimal.GetBits(d)[3] >> 16) & 0xFF);
                    else if (r[col] != null && r[col] is not DBNull) scale = Math.Max(scale, 4);
                return Of(DECIMALN, 17, 38, (byte)scale);
            }
            if (t == typeof(byte[]))
            {
                bool big = rows.Any(r => r[col] is byte[] b && b.Length > 8000);
                return Of(BIGVARBIN, big ? 0xFFFF : 8000);
            }
            bool longStr = rows.Any(r => r[col] != null && r[col] is not DBNull && Str(r[col]).Length > 4000);
            return Of(NVARCHAR, longStr ? 0xFFFF : 8000);
        }
    }
}

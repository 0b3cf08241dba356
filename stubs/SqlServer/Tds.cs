// Stand-in for the ERP's SQL Server (stubs/SqlServer): TDS token writer, reader and the data types it
// encodes/decodes (parameters, table-valued parameters, bulk-load rows in; result columns out).
using System.Buffers.Binary;
using System.Globalization;
using System.Numerics;
using System.Text;

namespace SqlServerStub;

sealed class Tds
{
    public static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];   // SQL_Latin1_General_CP1_CI_AS
    readonly MemoryStream m = new();
    public byte[] ToArray() => m.ToArray();
    public void U8(int v) => m.WriteByte((byte)v);
    public void Bytes(ReadOnlySpan<byte> b) => m.Write(b);
    public void U16(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); m.Write(b); }
    public void U16BE(int v) { U8(v >> 8); U8(v); }
    public void I32(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); m.Write(b); }
    public void I64(long v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); m.Write(b); }
    public void BVar(string s) { if (s.Length > 255) s = s[..255]; U8(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void UsVar(string s) { U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void Done(int token, int status, int cmd, long count) { U8(token); U16(status); U16(cmd); I64(count); }

    // A token with a USHORT length: Begin writes the token and a placeholder, End patches the length.
    public int Begin(int token) { U8(token); var at = (int)m.Position; U16(0); return at; }
    public void End(int at)
    {
        var end = m.Position;
        m.Position = at; U16((int)(end - at - 2)); m.Position = end;
    }

    public static void ColMetadata(Tds w, Col[] cols)
    {
        w.U8(0x81); w.U16(cols.Length);
        // In this stub every column is sent with user type 0 and flags 0x0005 (nullable,
        // updatable), whatever the column allows; SQL Server reports each column's own nullability
        // and updatability.
        foreach (var c in cols) { w.I32(0); w.U16(0x0005); TypeInfo(w, c); w.BVar(c.Name); }   // nullable, updatable
    }

    public static void Row(Tds w, Col[] cols, object?[] values)
    {
        w.U8(0xD1);
        for (int i = 0; i < cols.Length; i++) Value(w, cols[i], values[i]);
    }

    public static void TypeInfo(Tds w, Col c)
    {
        w.U8(c.Type);
        switch (c.Type)
        {
            case 0x26 or 0x68 or 0x6D or 0x6F: w.U8(c.Len); break;
            // Decimals are always announced, and sent by Value, at 17 bytes in this stub. SQL
            // Server uses 5, 9 or 13 bytes for precisions up to 9, 19 or 28.
            case 0x6A or 0x6C: w.U8(17); w.U8(c.Prec); w.U8(c.Scale); break;
            // datetime2 is always announced with scale 7 here, ignoring Col.Scale, so Value writes
            // 5 time bytes. SQL Server announces the column's declared scale.
            case 0x2A: w.U8(7); break;
            case 0xE7 or 0xA7: w.U16(c.Len); w.Bytes(Collation); break;
            case 0xA5: w.U16(c.Len); break;
        }
    }

    public static void Value(Tds w, Col c, object? v)
    {
        bool max = c.Len == 0xFFFF;
        if (v is null or DBNull)
        {
            if (c.Type is 0xE7 or 0xA7 or 0xA5) { if (max) w.I64(-1); else w.U16(0xFFFF); }
            else w.U8(0);
            return;
        }
        switch (c.Type)
        {
            case 0x26:
                var n = Convert.ToInt64(v);
                w.U8(c.Len);
                if (c.Len == 1) w.U8((int)n); else if (c.Len == 2) w.U16((int)n); else if (c.Len == 4) w.I32((int)n); else w.I64(n);
                break;
            case 0x68: w.U8(1); w.U8(Convert.ToBoolean(v) ? 1 : 0); break;
            case 0x6D:
                if (c.Len == 4) { w.U8(4); w.I32(BitConverter.SingleToInt32Bits(Convert.ToSingle(v))); }
                else { w.U8(8); w.I64(BitConverter.DoubleToInt64Bits(Convert.ToDouble(v))); }
                break;
            case 0x6A or 0x6C:
            {
                var d = Math.Round(Convert.ToDecimal(v), Math.Min((int)c.Scale, 28));
                var bits = decimal.GetBits(d);
                var mag = (new BigInteger((uint)bits[2]) << 64) | (new BigInteger((uint)bits[1]) << 32) | (uint)bits[0];
                mag *= BigInteger.Pow(10, c.Scale - d.Scale);
                var bytes = new byte[16];
                mag.TryWriteBytes(bytes, out _, isUnsigned: true);
                w.U8(17); w.U8(d < 0 ? 0 : 1); w.Bytes(bytes);
                break;
            }
            case 0x6F:
            {
                var t = (Date(v) - new DateTime(1900, 1, 1)).Ticks;
                long days = Math.DivRem(t, TimeSpan.TicksPerDay, out var rest), ticks300 = (long)Math.Round(rest * 3 / 100000.0);
                if (ticks300 >= 25920000) { days++; ticks300 = 0; }
                w.U8(8); w.I32((int)days); w.I32((int)(uint)ticks300);
                break;
            }
            case 0x28: w.U8(3); Days3(w, Date(v)); break;
            case 0x2A:
            {
                var dt = Date(v);
                w.U8(8); var t = dt.TimeOfDay.Ticks;   // scale 7: 5 bytes of 100ns units
                for (int i = 0; i < 5; i++) w.U8((int)(t >> (8 * i)));
                Days3(w, dt);
                break;
            }
            default:
            {
                // varchar text is encoded as ISO Latin-1 in this stub, while the announced
                // collation uses code page 1252. A euro sign therefore becomes a question mark,
                // where SQL Server would send byte 0x80.
                var b = v as byte[] ?? (c.Type == 0xA7 ? Encoding.Latin1 : Encoding.Unicode).GetBytes(Text(v));
                if (max) { w.I64(b.Length); if (b.Length > 0) { w.I32(b.Length); w.Bytes(b); } w.I32(0); }
                else { w.U16(b.Length); w.Bytes(b); }
                break;
            }
        }
    }

    static DateTime Date(object v) => v switch
    {
        DateTime d => d.Kind == DateTimeKind.Utc ? d.ToLocalTime() : d,
        DateTimeOffset o => o.LocalDateTime,
        DateOnly d => d.ToDateTime(TimeOnly.MinValue),
        _ => Convert.ToDateTime(v, CultureInfo.InvariantCulture),
    };

    static void Days3(Tds w, DateTime d) { var n = (int)(d.Date.Ticks / TimeSpan.TicksPerDay); w.U8(n); w.U8(n >> 8); w.U8(n >> 16); }

    public static string Text(object v) => v switch
    {
        DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
        bool b => b ? "1" : "0",
        _ => Convert.ToString(v, CultureInfo.InvariantCulture) ?? "",
    };
}

sealed class Rd(byte[] b)
{
    public int P;
    public int Length => b.Length;
    public bool End => P >= b.Length;
    public byte Peek => b[P];
    public byte U8() => b[P++];
    public ushort U16() { var v = BinaryPrimitives.ReadUInt16LittleEndian(b.AsSpan(P)); P += 2; return v; }
    public int I32() { var v = BinaryPrimitives.ReadInt32LittleEndian(b.AsSpan(P)); P += 4; return v; }
    public long I64() { var v = BinaryPrimitives.ReadInt64LittleEndian(b.AsSpan(P)); P += 8; return v; }
    public byte[] Bytes(int n) { var v = b.AsSpan(P, n).ToArray(); P += n; return v; }
    public string Str(int chars) { var s = Encoding.Unicode.GetString(b, P, chars * 2); P += chars * 2; return s; }
    public string BVar() => Str(U8());
}

// A TDS type: Type is the TDS type byte, Len its maximum length (0xFFFF = max), Prec/Scale for decimals
// and datetime2.
sealed record Col(byte Type, int Len, byte Prec = 0, byte Scale = 0)
{
    public string Name { get; init; } = "";
    public bool Writable => Type is 0x26 or 0x68 or 0x6D or 0x6A or 0x6C or 0x6F or 0x28 or 0x2A or 0xE7 or 0xA7 or 0xA5;

    public static Col FromPostgres(string type, IEnumerable<object?> values)
    {
        int Size() { var m = System.Text.RegularExpressions.Regex.Match(type, @"\((\d+)"); return m.Success ? int.Parse(m.Groups[1].Value) : 0; }
        if (type.StartsWith("numeric"))
        {
            var m = System.Text.RegularExpressions.Regex.Match(type, @"\((\d+),\s*(\d+)\)");
            return m.Success ? new(0x6A, 17, byte.Parse(m.Groups[1].Value), byte.Parse(m.Groups[2].Value))
                : new(0x6A, 17, 38, (byte)Math.Min(20, values.OfType<decimal>().Select(d => (int)d.Scale).DefaultIfEmpty(0).Max()));
        }
        if (type.StartsWith("timestamp")) return new(0x6F, 8);
        if (type.StartsWith("character")) { int n = Size(); return new(0xE7, n is > 0 and <= 4000 ? n * 2 : 0xFFFF); }
        return type switch
        {
            "boolean" => new(0x68, 1),
            "smallint" => new(0x26, 2),
            "integer" => new(0x26, 4),
            "bigint" or "oid" => new(0x26, 8),
            "real" => new(0x6D, 4),
            "double precision" => new(0x6D, 8),
            "date" => new(0x28, 3),
            "bytea" => new(0xA5, 0xFFFF),
            _ => new(0xE7, 0xFFFF),
        };
    }

    public static Col Read(Rd r)
    {
        byte t = r.U8();
        switch (t)
        {
            case 0x30 or 0x32: return new(t, 1);                       // tinyint, bit
            case 0x34: return new(t, 2);                               // smallint
            case 0x38 or 0x3B or 0x3A or 0x7A: return new(t, 4);       // int, real, smalldatetime, smallmoney
            case 0x7F or 0x3E or 0x3D or 0x3C: return new(t, 8);       // bigint, float, datetime, money
            case 0x26 or 0x68 or 0x6D or 0x6E or 0x6F or 0x24: return new(t, r.U8());
            case 0x6A or 0x6C: return new(t, r.U8(), r.U8(), r.U8());
            case 0x28: return new(t, 3);
            case 0x29 or 0x2A or 0x2B: return new(t, 0, 0, r.U8());
            // The five collation bytes the client sends are skipped in this stub, so Decode reads
            // varchar as Latin-1 whatever collation was given.
            case 0xA7 or 0xAF or 0xE7 or 0xEF: { var c = new Col(t, r.U16()); r.P += 5; return c; }
            case 0xA5 or 0xAD: return new(t, r.U16());
            case 0x23 or 0x63: { var c = new Col(t, r.I32()); r.P += 5; return c; }
            case 0x22: return new(t, r.I32());
            // Type bytes outside this list, among them xml and sql_variant, which SQL Server
            // accepts, fail here with error 50000.
            default: throw new StubError(50000, $"TDS data type 0x{t:X2} is not served by the stand-in.");
        }
    }

    public static object? ReadValue(Rd r, Col c)
    {
        int n;
        switch (c.Type)
        {
            case 0x30: return (short)r.U8();
            case 0x32: return r.U8() != 0;
            case 0x34: return (short)r.U16();
            case 0x38: return r.I32();
            case 0x7F: return r.I64();
            case 0x3B: return BitConverter.Int32BitsToSingle(r.I32());
            case 0x3E: return BitConverter.Int64BitsToDouble(r.I64());
            case 0x3D: return DateTime8(r);
            case 0x3A: return DateTime4(r);
            case 0x3C: return Money8(r);
            case 0x7A: return r.I32() / 10000m;
            case 0x26:
                n = r.U8();
                return n switch { 0 => null, 1 => (short)r.U8(), 2 => (short)r.U16(), 4 => r.I32(), _ => r.I64() };
            case 0x68: return r.U8() == 0 ? null : r.U8() != 0;
            case 0x6D:
                n = r.U8();
                return n == 0 ? null : n == 4 ? BitConverter.Int32BitsToSingle(r.I32()) : BitConverter.Int64BitsToDouble(r.I64());
            case 0x6E:
                n = r.U8();
                return n == 0 ? null : n == 4 ? r.I32() / 10000m : Money8(r);
            case 0x6F:
                n = r.U8();
                return n == 0 ? null : n == 4 ? DateTime4(r) : DateTime8(r);
            case 0x24: return r.U8() == 0 ? null : new Guid(r.Bytes(16));
            case 0x6A or 0x6C:
            {
                n = r.U8();
                if (n == 0) return null;
                bool positive = r.U8() == 1;
                var mag = new BigInteger(r.Bytes(n - 1), isUnsigned: true);
                var d = (decimal)mag / (decimal)BigInteger.Pow(10, c.Scale);
                return positive ? d : -d;
            }
            case 0x28: return r.U8() == 0 ? null : Days(r);
            case 0x29: { n = r.U8(); return n == 0 ? null : TimeSpan.FromTicks(Time(r, n, c.Scale)); }
            case 0x2A:
            {
                n = r.U8();
                if (n == 0) return null;
                var t = Time(r, n - 3, c.Scale);
                return Days(r).AddTicks(t);
            }
            case 0x2B:
            {
                n = r.U8();
                if (n == 0) return null;
                var t = Time(r, n - 5, c.Scale);
                var utc = Days(r).AddTicks(t);
                var offset = (short)r.U16();
                return new DateTimeOffset(utc.AddMinutes(offset), TimeSpan.FromMinutes(offset));
            }
            case 0x23 or 0x63 or 0x22:
            {
                n = r.I32();
                return n == -1 ? null : Decode(c, r.Bytes(n));
            }
            default:   // (n)varchar, (n)char, varbinary, binary
            {
                byte[]? b;
                if (c.Len == 0xFFFF)
                {
                    if (r.I64() == -1) return null;
                    var ms = new MemoryStream();
                    while ((n = r.I32()) != 0) ms.Write(r.Bytes(n));
                    b = ms.ToArray();
                }
                else b = (n = r.U16()) == 0xFFFF ? null : r.Bytes(n);
                return b == null ? null : Decode(c, b);
            }
        }
    }

    static object Decode(Col c, byte[] b) => c.Type switch
    {
        0xE7 or 0xEF or 0x63 => Encoding.Unicode.GetString(b),
        0xA7 or 0xAF or 0x23 => Encoding.Latin1.GetString(b),
        _ => b,
    };

    static DateTime DateTime8(Rd r)
    {
        int days = r.I32(); uint ticks = (uint)r.I32();
        return new DateTime(1900, 1, 1).AddDays(days).AddTicks((long)Math.Round(ticks * 100000L / 3.0));
    }

    static DateTime DateTime4(Rd r) { int days = r.U16(), minutes = r.U16(); return new DateTime(1900, 1, 1).AddDays(days).AddMinutes(minutes); }
    static decimal Money8(Rd r) { long hi = r.I32(); long lo = (uint)r.I32(); return ((hi << 32) | lo) / 10000m; }
    static DateTime Days(Rd r) { int d = r.U8() | (r.U8() << 8) | (r.U8() << 16); return new DateTime(d * TimeSpan.TicksPerDay); }

    static long Time(Rd r, int bytes, int scale)
    {
        long v = 0;
        for (int i = 0; i < bytes; i++) v |= (long)r.U8() << (8 * i);
        for (int i = scale; i < 7; i++) v *= 10;
        return v;
    }
}

// One RPC parameter (or a table-valued one: Rows, in the column order of its table type TvpType).
sealed class Param
{
    public string Name = "";
    public int Ordinal;
    public bool Output, IsDefault;
    public Col Type = new(0xE7, 0xFFFF);
    public object? Value;
    public string? TvpType;
    public List<object?[]>? Rows;
    public string Key => Name.TrimStart('@').ToLowerInvariant();

    public static Param Read(Rd r, int ordinal)
    {
        var p = new Param { Name = r.BVar(), Ordinal = ordinal };
        int status = r.U8();
        p.Output = (status & 1) != 0; p.IsDefault = (status & 2) != 0;
        if (r.Peek != 0xF3) { p.Type = Col.Read(r); p.Value = Col.ReadValue(r, p.Type); return p; }
        r.U8();
        r.BVar(); var schema = r.BVar(); var type = r.BVar();
        p.TvpType = schema.Length > 0 ? schema + "." + type : type;
        var cols = new List<(Col Col, bool Default)>();
        int count = r.U16();
        if (count != 0xFFFF)
            for (int i = 0; i < count; i++) { r.I32(); int flags = r.U16(); var c = Col.Read(r); r.BVar(); cols.Add((c, (flags & 0x200) != 0)); }
        for (int token; (token = r.U8()) != 0;)   // optional ordering tokens, then TVP_END
            r.P += r.U16() * (token == 0x10 ? 3 : 2);
        p.Rows = [];
        while (r.U8() == 0x01) p.Rows.Add(cols.Select(c => c.Default ? null : Col.ReadValue(r, c.Col)).ToArray());
        return p;
    }
}

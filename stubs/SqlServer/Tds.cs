// Stand-in for SQL Server for local runs and tests, not a database server.
// TDS 7.x (per the public [MS-TDS] spec): packet framing, token writing, type encoding, RPC parameter reading.
using System.Buffers.Binary;
using System.Globalization;
using System.Numerics;
using System.Text;

namespace Stubs.SqlServer;

public enum SqlKind { Int, BigInt, SmallInt, TinyInt, Bit, Float, Real, Decimal, NVarChar, VarBinary, DateTime, DateTime2, Date, Time, DateTimeOffset, Guid }

/// <summary>A SQL Server column type as sent in COLMETADATA.</summary>
public sealed record ColType(SqlKind Kind, byte Precision = 18, byte Scale = 0, bool Max = false)
{
    /// <summary>Maps a declared SQL Server type name (e.g. "DECIMAL(18,2)", "NVARCHAR(-1)") to a column type; null if unknown.</summary>
    public static ColType FromDecl(string decl)
    {
        if (string.IsNullOrWhiteSpace(decl)) return null;
        decl = decl.Trim().ToUpperInvariant();
        int p = decl.IndexOf('(');
        string name = (p < 0 ? decl : decl[..p]).Trim().Split(' ')[0];
        string[] args = p < 0 ? [] : decl[(p + 1)..].TrimEnd(')', ' ').Split(',');
        // DECIMAL(p,s) clamps precision to 1–38 and scale to 0–38 independently. A declaration
        // such as DECIMAL(5,10) is therefore accepted here, whereas SQL Server rejects a scale
        // larger than the precision.
        int Arg(int i, int dflt) => args.Length > i && int.TryParse(args[i].Trim(), out var v) ? v : dflt;
        bool max = args.Length > 0 && (Arg(0, 0) < 0 || args[0].Trim() == "MAX");
        // Several declared types collapse into fewer kinds here, unlike SQL Server, which keeps
        // them distinct in result metadata. VARCHAR, CHAR, TEXT, NTEXT and XML become NVARCHAR,
        // MONEY and SMALLMONEY become DECIMAL(19,4) and DECIMAL(10,4), SMALLDATETIME becomes
        // DATETIME, and ROWVERSION and TIMESTAMP become VARBINARY. A name not listed gives null
        // rather than an error.
        return name switch
        {
            "INT" or "INTEGER" => new(SqlKind.Int),
            "BIGINT" => new(SqlKind.BigInt),
            "SMALLINT" => new(SqlKind.SmallInt),
            "TINYINT" => new(SqlKind.TinyInt),
            "BIT" or "BOOLEAN" => new(SqlKind.Bit),
            "FLOAT" or "DOUBLE" => new(SqlKind.Float),
            "REAL" => new(SqlKind.Real),
            "DECIMAL" or "NUMERIC" => new(SqlKind.Decimal, (byte)Math.Clamp(Arg(0, 18), 1, 38), (byte)Math.Clamp(Arg(1, 0), 0, 38)),
            "MONEY" => new(SqlKind.Decimal, 19, 4),
            "SMALLMONEY" => new(SqlKind.Decimal, 10, 4),
            "NVARCHAR" or "VARCHAR" or "NCHAR" or "CHAR" or "TEXT" or "NTEXT" or "XML" or "SYSNAME" or "CLOB" => new(SqlKind.NVarChar, Max: max || name is "TEXT" or "NTEXT" or "XML"),
            "VARBINARY" or "BINARY" or "IMAGE" or "BLOB" or "ROWVERSION" or "TIMESTAMP" => new(SqlKind.VarBinary, Max: max || name is "IMAGE" or "BLOB"),
            "DATETIME" or "SMALLDATETIME" => new(SqlKind.DateTime),
            "DATETIME2" => new(SqlKind.DateTime2, Scale: (byte)Math.Clamp(Arg(0, 7), 0, 7)),
            "DATE" => new(SqlKind.Date),
            "TIME" => new(SqlKind.Time, Scale: (byte)Math.Clamp(Arg(0, 7), 0, 7)),
            "DATETIMEOFFSET" => new(SqlKind.DateTimeOffset, Scale: (byte)Math.Clamp(Arg(0, 7), 0, 7)),
            "UNIQUEIDENTIFIER" => new(SqlKind.Guid),
            _ => null,
        };
    }
}

/// <summary>Reads and writes TDS packets (8-byte header, payload split by negotiated packet size).</summary>
sealed class TdsStream(Stream stream)
{
    public int PacketSize = 4096;

    /// <summary>Reads one whole message; returns null on end of stream.</summary>
    public (byte Type, byte Status, byte[] Data)? Read()
    {
        var ms = new MemoryStream();
        byte type = 0, firstStatus = 0; bool first = true;
        var header = new byte[8];
        while (true)
        {
            if (!ReadExactly(header)) return null;
            int len = BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2));
            var body = new byte[Math.Max(0, len - 8)];
            if (!ReadExactly(body)) return null;
            if (first) { type = header[0]; firstStatus = header[1]; first = false; }
            ms.Write(body);
            if ((header[1] & 1) != 0) return (type, firstStatus, ms.ToArray());
        }
    }

    bool ReadExactly(byte[] buf)
    {
        int off = 0;
        while (off < buf.Length)
        {
            int n = stream.Read(buf, off, buf.Length - off);
            if (n <= 0) return false;
            off += n;
        }
        return true;
    }

    public void Write(byte type, ReadOnlySpan<byte> data)
    {
        int chunk = PacketSize - 8; byte id = 1; int off = 0;
        var packet = new byte[PacketSize];
        do
        {
            int n = Math.Min(chunk, data.Length - off);
            bool last = off + n >= data.Length;
            packet[0] = type; packet[1] = (byte)(last ? 1 : 0);
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)(n + 8));
            packet[4] = 0; packet[5] = 0; packet[6] = id++; packet[7] = 0;
            data.Slice(off, n).CopyTo(packet.AsSpan(8));
            stream.Write(packet, 0, n + 8);
            off += n;
        } while (off < data.Length);
        stream.Flush();
    }
}

/// <summary>Builds a tabular-result message out of tokens.</summary>
sealed class TokenWriter
{
    public const byte DONE = 0xFD, DONEPROC = 0xFE, DONEINPROC = 0xFF;
    public const ushort More = 1, Error = 2, InXact = 4, Count = 0x10, Attn = 0x20;
    static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34]; // SQL_Latin1_General_CP1_CI_AS
    readonly MemoryStream ms = new();
    public byte[] ToArray() => ms.ToArray();
    public void Clear() => ms.SetLength(0);

    public void U8(byte b) => ms.WriteByte(b);
    public void U16(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); ms.Write(b); }
    public void U32(uint v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteUInt32LittleEndian(b, v); ms.Write(b); }
    public void U64(ulong v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteUInt64LittleEndian(b, v); ms.Write(b); }
    public void Bytes(ReadOnlySpan<byte> b) => ms.Write(b);
    public void BVarChar(string s) { s ??= ""; U8((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { s ??= ""; U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    public void EnvChange(byte type, string newValue, string oldValue)
    {
        U8(0xE3); U16(1 + 2 + 2 * ((newValue?.Length ?? 0) + (oldValue?.Length ?? 0)));
        U8(type); BVarChar(newValue); BVarChar(oldValue);
    }

    public void EnvChangeBytes(byte type, byte[] newValue, byte[] oldValue)
    {
        U8(0xE3); U16(1 + 2 + newValue.Length + oldValue.Length);
        U8(type); U8((byte)newValue.Length); Bytes(newValue); U8((byte)oldValue.Length); Bytes(oldValue);
    }

    public void EnvCollation() => EnvChangeBytes(7, Collation, []);

    public void LoginAck(uint tdsVersion)
    {
        const string prog = "Microsoft SQL Server";
        U8(0xAD); U16(1 + 4 + 1 + prog.Length * 2 + 4);
        // The version bytes are constant, unlike SQL Server, whose LOGINACK carries its own build
        // number.
        U8(1); Span<byte> v = stackalloc byte[4]; BinaryPrimitives.WriteUInt32BigEndian(v, tdsVersion); Bytes(v);
        BVarChar(prog); Bytes([16, 0, 0x03, 0xE8]); // 16.0.1000
    }

    public void Message(bool error, int number, byte cls, string text, string server, int line = 1)
    {
        text ??= ""; if (text.Length > 4000) text = text[..4000];
        U8(error ? (byte)0xAA : (byte)0xAB);
        U16(4 + 1 + 1 + 2 + text.Length * 2 + 1 + server.Length * 2 + 1 + 4);
        // The message state is always 1 and the procedure name always empty, and text beyond 4000
        // characters is cut. SQL Server sends the real state and, for a message raised inside a
        // procedure, that procedure's name.
        U32((uint)number); U8(1); U8(cls); UsVarChar(text); BVarChar(server); BVarChar(""); U32((uint)line);
    }

    public void Done(byte token, ushort status, ushort curCmd, long count)
    {
        U8(token); U16(status); U16(curCmd); U64((ulong)count);
    }

    public void ReturnStatus(int value) { U8(0x79); U32((uint)value); }

    public void ColMetadata(IReadOnlyList<(string Name, ColType Type)> cols)
    {
        U8(0x81); U16(cols.Count);
        foreach (var (name, t) in cols)
        {
            // Every column is flagged nullable whatever its declaration, while SQL Server clears
            // that flag for NOT NULL columns.
            U32(0); U16(0x0001 | 0x0008); // nullable, updateable-unknown
            TypeInfo(t); BVarChar(name);
        }
    }

    void TypeInfo(ColType t)
    {
        switch (t.Kind)
        {
            // Integer, bit, float and datetime columns are always described with their nullable
            // variable-length forms (INTN, BITN, FLTN, DATETIMN). SQL Server uses the fixed-length
            // forms, such as INT4, for NOT NULL columns.
            case SqlKind.Int: U8(0x26); U8(4); break;
            case SqlKind.BigInt: U8(0x26); U8(8); break;
            case SqlKind.SmallInt: U8(0x26); U8(2); break;
            case SqlKind.TinyInt: U8(0x26); U8(1); break;
            case SqlKind.Bit: U8(0x68); U8(1); break;
            case SqlKind.Float: U8(0x6D); U8(8); break;
            case SqlKind.Real: U8(0x6D); U8(4); break;
            case SqlKind.Decimal: U8(0x6A); U8(DecLen(t.Precision)); U8(t.Precision); U8(t.Scale); break;
            // Non-MAX strings and binaries always advertise 8000 bytes whatever length was
            // declared, since FromDecl keeps no length. SQL Server sends the declared maximum, for
            // example 100 bytes for NVARCHAR(50).
            case SqlKind.NVarChar: U8(0xE7); U16(t.Max ? 0xFFFF : 8000); Bytes(Collation); break;
            case SqlKind.VarBinary: U8(0xA5); U16(t.Max ? 0xFFFF : 8000); break;
            case SqlKind.DateTime: U8(0x6F); U8(8); break;
            case SqlKind.DateTime2: U8(0x2A); U8(t.Scale); break;
            case SqlKind.Date: U8(0x28); break;
            case SqlKind.Time: U8(0x29); U8(t.Scale); break;
            case SqlKind.DateTimeOffset: U8(0x2B); U8(t.Scale); break;
            case SqlKind.Guid: U8(0x24); U8(16); break;
        }
    }

    static byte DecLen(byte precision) => precision <= 9 ? (byte)5 : precision <= 19 ? (byte)9 : precision <= 28 ? (byte)13 : (byte)17;
    static int TimeLen(byte scale) => scale <= 2 ? 3 : scale <= 4 ? 4 : 5;

    /// <summary>Writes one ROW token; values are already converted to the CLR type of each column kind.</summary>
    public void Row(IReadOnlyList<(string Name, ColType Type)> cols, object[] values)
    {
        U8(0xD1);
        for (int i = 0; i < cols.Count; i++) Value(cols[i].Type, values[i]);
    }

    void Value(ColType t, object v)
    {
        bool isNull = v is null or DBNull;
        switch (t.Kind)
        {
            case SqlKind.Int: if (isNull) U8(0); else { U8(4); U32((uint)Convert.ToInt32(v)); } break;
            case SqlKind.BigInt: if (isNull) U8(0); else { U8(8); U64((ulong)Convert.ToInt64(v)); } break;
            case SqlKind.SmallInt: if (isNull) U8(0); else { U8(2); U16((ushort)Convert.ToInt16(v)); } break;
            case SqlKind.TinyInt: if (isNull) U8(0); else { U8(1); U8(Convert.ToByte(v)); } break;
            case SqlKind.Bit: if (isNull) U8(0); else { U8(1); U8((bool)v ? (byte)1 : (byte)0); } break;
            case SqlKind.Float: if (isNull) U8(0); else { U8(8); U64((ulong)BitConverter.DoubleToInt64Bits(Convert.ToDouble(v))); } break;
            case SqlKind.Real: if (isNull) U8(0); else { U8(4); U32((uint)BitConverter.SingleToInt32Bits(Convert.ToSingle(v))); } break;
            case SqlKind.Decimal:
                if (isNull) { U8(0); break; }
                {
                    var d = Math.Round((decimal)v, t.Scale, MidpointRounding.AwayFromZero);
                    var unscaled = BigInteger.Abs(new BigInteger(d * Pow10(t.Scale)));
                    int len = DecLen(t.Precision);
                    U8((byte)len); U8(d < 0 ? (byte)0 : (byte)1);
                    var buf = new byte[len - 1];
                    unscaled.TryWriteBytes(buf, out _, isUnsigned: true);
                    Bytes(buf);
                }
                break;
            case SqlKind.NVarChar:
                if (t.Max) Plp(isNull ? null : Encoding.Unicode.GetBytes((string)v));
                else if (isNull) U16(0xFFFF);
                else { var b = Encoding.Unicode.GetBytes((string)v); U16(b.Length); Bytes(b); }
                break;
            case SqlKind.VarBinary:
                if (t.Max) Plp(isNull ? null : (byte[])v);
                else if (isNull) U16(0xFFFF);
                else { var b = (byte[])v; U16(b.Length); Bytes(b); }
                break;
            case SqlKind.DateTime:
                if (isNull) { U8(0); break; }
                {
                    var dt = (DateTime)v;
                    U8(8); U32((uint)(dt.Date - new DateTime(1900, 1, 1)).Days);
                    U32((uint)Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond));
                }
                break;
            case SqlKind.Date: if (isNull) U8(0); else { U8(3); Days((DateTime)v); } break;
            case SqlKind.Time: if (isNull) U8(0); else { U8((byte)TimeLen(t.Scale)); Time(((TimeSpan)v).Ticks, t.Scale); } break;
            case SqlKind.DateTime2:
                if (isNull) { U8(0); break; }
                { var dt = (DateTime)v; U8((byte)(TimeLen(t.Scale) + 3)); Time(dt.TimeOfDay.Ticks, t.Scale); Days(dt); }
                break;
            case SqlKind.DateTimeOffset:
                if (isNull) { U8(0); break; }
                {
                    var dto = (DateTimeOffset)v; var utc = dto.UtcDateTime;
                    U8((byte)(TimeLen(t.Scale) + 5)); Time(utc.TimeOfDay.Ticks, t.Scale); Days(utc); U16((short)dto.Offset.TotalMinutes);
                }
                break;
            case SqlKind.Guid: if (isNull) U8(0); else { U8(16); Bytes(((Guid)v).ToByteArray()); } break;
        }
    }

    static decimal Pow10(int n) { decimal r = 1; for (int i = 0; i < n; i++) r *= 10; return r; }
    void Days(DateTime dt) { int days = (int)(dt.Date.Ticks / TimeSpan.TicksPerDay); U8((byte)days); U8((byte)(days >> 8)); U8((byte)(days >> 16)); }
    void Time(long ticks, byte scale)
    {
        long units = ticks / (long)Math.Pow(10, 7 - scale);
        for (int i = 0; i < TimeLen(scale); i++) U8((byte)(units >> (8 * i)));
    }

    void Plp(byte[] data)
    {
        if (data == null) { U64(ulong.MaxValue); return; }
        U64((ulong)data.Length);
        if (data.Length > 0) { U32((uint)data.Length); Bytes(data); }
        U32(0);
    }
}

/// <summary>Reads request payloads: LOGIN7 fields, RPC parameters (TYPE_INFO + value) and plain scalars.</summary>
sealed class PayloadReader(byte[] data, int pos = 0)
{
    public int Pos = pos;
    public bool End => Pos >= data.Length;
    public byte U8() => data[Pos++];
    public ushort U16() { var v = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(Pos)); Pos += 2; return v; }
    public uint U32() { var v = BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(Pos)); Pos += 4; return v; }
    public ulong U64() { var v = BinaryPrimitives.ReadUInt64LittleEndian(data.AsSpan(Pos)); Pos += 8; return v; }
    public byte[] Take(int n) { var b = data.AsSpan(Pos, n).ToArray(); Pos += n; return b; }
    public string Chars(int n) { var s = Encoding.Unicode.GetString(data, Pos, n * 2); Pos += n * 2; return s; }
    public string BVarChar() => Chars(U8());
    public string UsVarChar() => Chars(U16());

    /// <summary>Skips ALL_HEADERS (TDS 7.2+) at the start of batch, RPC and transaction-manager requests.</summary>
    public void SkipAllHeaders()
    {
        if (data.Length >= 4) { uint total = BinaryPrimitives.ReadUInt32LittleEndian(data); if (total >= 4 && total <= data.Length) Pos += (int)total; }
    }

    public string Rest() => Encoding.Unicode.GetString(data, Pos, data.Length - Pos);

    /// <summary>Reads TYPE_INFO and a value of that type; returns the CLR value (null for NULL).</summary>
    public object TypedValue()
    {
        byte type = U8();
        switch (type)
        {
            // fixed-length types
            case 0x30: return U8();
            case 0x32: return U8() != 0;
            case 0x34: return (short)U16();
            case 0x38: return (int)U32();
            case 0x7F: return (long)U64();
            case 0x3B: return BitConverter.Int32BitsToSingle((int)U32());
            case 0x3E: return BitConverter.Int64BitsToDouble((long)U64());
            case 0x3D: return DateTimeValue(8);
            case 0x3C: return Money(8);
            case 0x1F: return null;
            case 0x26: U8(); { int n = U8(); return n switch { 0 => null, 1 => (object)U8(), 2 => (short)U16(), 4 => (int)U32(), _ => (long)U64() }; }
            case 0x68: U8(); { int n = U8(); return n == 0 ? null : U8() != 0; }
            case 0x6D: U8(); { int n = U8(); return n == 0 ? null : n == 4 ? BitConverter.Int32BitsToSingle((int)U32()) : BitConverter.Int64BitsToDouble((long)U64()); }
            case 0x6E: U8(); { int n = U8(); return n == 0 ? null : Money(n); }
            case 0x6F: U8(); { int n = U8(); return n == 0 ? null : DateTimeValue(n); }
            case 0x24: U8(); { int n = U8(); return n == 0 ? null : new Guid(Take(16)); }
            case 0x6A: case 0x6C:
                {
                    U8(); U8(); byte scale = U8(); int n = U8();
                    if (n == 0) return null;
                    bool positive = U8() == 1;
                    var mag = new BigInteger(Take(n - 1), isUnsigned: true);
                    var d = (decimal)mag / (decimal)BigInteger.Pow(10, scale);
                    return positive ? d : -d;
                }
            case 0x28: { int n = U8(); return n == 0 ? null : DateFromDays(ReadInt(3)); }
            case 0x29: { byte s = U8(); int n = U8(); return n == 0 ? null : TimeSpan.FromTicks(ReadInt(n) * (long)Math.Pow(10, 7 - s)); }
            case 0x2A: { byte s = U8(); int n = U8(); if (n == 0) return null; var t = ReadInt(n - 3) * (long)Math.Pow(10, 7 - s); return DateFromDays(ReadInt(3)).AddTicks(t); }
            case 0x2B:
                {
                    byte s = U8(); int n = U8(); if (n == 0) return null;
                    var t = ReadInt(n - 5) * (long)Math.Pow(10, 7 - s); var utc = DateFromDays(ReadInt(3)).AddTicks(t);
                    var off = TimeSpan.FromMinutes((short)U16());
                    return new DateTimeOffset(utc.Add(off).Ticks, off);
                }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                {
                    int max = U16(); bool text = type is 0xE7 or 0xEF or 0xA7 or 0xAF;
                    if (text) Take(5);
                    byte[] b;
                    if (max == 0xFFFF) b = ReadPlp();
                    else { int n = U16(); b = n == 0xFFFF ? null : Take(n); }
                    if (b == null) return null;
                    if (!text) return b;
                    return type is 0xE7 or 0xEF ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b);
                }
            default: throw new NotSupportedException($"parameter type 0x{type:X2} is not supported by the stand-in");
        }
    }

    long ReadInt(int n) { long v = 0; for (int i = 0; i < n; i++) v |= (long)U8() << (8 * i); return v; }
    static DateTime DateFromDays(long days) => new DateTime(days * TimeSpan.TicksPerDay);
    decimal Money(int n) => n == 4 ? (int)U32() / 10000m : (((long)U32() << 32) | U32()) / 10000m;
    DateTime DateTimeValue(int n)
    {
        if (n == 4) return new DateTime(1900, 1, 1).AddDays(U16()).AddMinutes(U16());
        int days = (int)U32(); uint t = U32();
        return new DateTime(1900, 1, 1).AddDays(days).AddTicks((long)Math.Round(t * (double)TimeSpan.TicksPerSecond / 300));
    }

    byte[] ReadPlp()
    {
        ulong total = U64();
        if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        while (true) { int n = (int)U32(); if (n == 0) break; ms.Write(data, Pos, n); Pos += n; }
        return ms.ToArray();
    }
}

static class Values
{
    public const string DateFormat = "yyyy-MM-dd HH:mm:ss.FFFFFFF";

    /// <summary>A request value as SQLite stores it: long, double, string, byte[] or null.</summary>
    public static object ToSqlite(object v) => v switch
    {
        null or DBNull => null,
        bool b => b ? 1L : 0L,
        byte or short or int or long => Convert.ToInt64(v),
        float or double => Convert.ToDouble(v),
        decimal d => (decimal)(double)d == d ? (double)d : d.ToString(CultureInfo.InvariantCulture),
        DateTime dt => dt.ToString(DateFormat, CultureInfo.InvariantCulture),
        DateTimeOffset dto => dto.ToString(DateFormat + "zzz", CultureInfo.InvariantCulture),
        TimeSpan ts => ts.ToString("c", CultureInfo.InvariantCulture),
        Guid g => g.ToString(),
        byte[] or string => v,
        _ => Convert.ToString(v, CultureInfo.InvariantCulture),
    };

    /// <summary>Converts a SQLite value to the CLR type that <see cref="TokenWriter"/> writes for the column kind.</summary>
    public static object FromSqlite(object v, SqlKind kind)
    {
        if (v == null) return null;
        var inv = CultureInfo.InvariantCulture;
        switch (kind)
        {
            case SqlKind.Int: case SqlKind.BigInt: case SqlKind.SmallInt: case SqlKind.TinyInt:
                return v is string s0 ? long.Parse(s0, inv) : v is double d0 ? (long)d0 : Convert.ToInt64(v);
            case SqlKind.Bit:
                return v switch { long l => l != 0, double d => d != 0, string s => s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase), _ => true };
            case SqlKind.Float: case SqlKind.Real: return Convert.ToDouble(v, inv);
            case SqlKind.Decimal: return v is double d1 ? (decimal)d1 : Convert.ToDecimal(v, inv);
            case SqlKind.NVarChar:
                return v switch { byte[] b => Encoding.UTF8.GetString(b), double d => d.ToString("R", inv), _ => Convert.ToString(v, inv) };
            case SqlKind.VarBinary: return v is byte[] ? v : Encoding.UTF8.GetBytes(Convert.ToString(v, inv));
            case SqlKind.DateTime: case SqlKind.DateTime2: case SqlKind.Date:
                if (v is string s2)
                {
                    if (DateTime.TryParse(s2, inv, DateTimeStyles.None, out var dt)) return kind == SqlKind.Date ? dt.Date : dt;
                    return DateTimeOffset.Parse(s2, inv).DateTime;
                }
                return DateTime.UnixEpoch.AddSeconds(Convert.ToDouble(v));
            case SqlKind.Time: return TimeSpan.Parse(Convert.ToString(v, inv), inv);
            case SqlKind.DateTimeOffset: return DateTimeOffset.Parse(Convert.ToString(v, inv), inv, DateTimeStyles.AssumeUniversal);
            case SqlKind.Guid: return v is byte[] gb && gb.Length == 16 ? new Guid(gb) : Guid.Parse(Convert.ToString(v, inv));
        }
        return v;
    }
}

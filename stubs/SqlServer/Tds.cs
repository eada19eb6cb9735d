// SQL Server stand-in (Microsoft SQL Server cannot be had here; this program takes its place).
// This file: the TDS 7.4 wire format — packets in and out, reading request fields and RPC
// parameter values, and writing the reply tokens (ENVCHANGE, LOGINACK, COLMETADATA, ROW,
// DONE, ERROR, RETURNSTATUS).
using System.Buffers.Binary;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

/// <summary>An error reported to the client the way SQL Server reports it (number + message).</summary>
sealed class SqlError(int number, string message) : Exception(message)
{
    public int Number { get; } = number;
}

/// <summary>Packets: 8-byte header (type, status, big-endian length, SPID, packet id, window) + body.</summary>
sealed class TdsStream(Stream stream, int spid)
{
    public int PacketSize = 4096;
    byte packetId;

    /// <summary>Reads one client message, joining its packets (status bit 0x01 ends it); null at end of stream.</summary>
    public (byte Type, byte Status, byte[] Body)? ReadMessage()
    {
        var body = new MemoryStream();
        var header = new byte[8];
        byte type = 0, status = 0;
        bool first = true;
        do
        {
            if (!ReadExactly(header)) return null;
            if (first) { type = header[0]; status = header[1]; first = false; }
            int len = BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2));
            var part = new byte[len - 8];
            if (!ReadExactly(part)) return null;
            body.Write(part);
        } while ((header[1] & 0x01) == 0);
        return (type, status, body.ToArray());
    }

    bool ReadExactly(byte[] buf)
    {
        int got = 0;
        while (got < buf.Length)
        {
            int n = stream.Read(buf, got, buf.Length - got);
            if (n == 0) return false;
            got += n;
        }
        return true;
    }

    /// <summary>Sends a reply message cut into packets no larger than the agreed packet size.</summary>
    public void Send(byte type, byte[] payload)
    {
        int room = PacketSize - 8, pos = 0;
        do
        {
            int n = Math.Min(room, payload.Length - pos);
            var packet = new byte[n + 8];
            packet[0] = type;
            packet[1] = (byte)(pos + n >= payload.Length ? 0x01 : 0x00);
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)(n + 8));
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(4), (ushort)spid);
            packet[6] = ++packetId;
            Array.Copy(payload, pos, packet, 8, n);
            stream.Write(packet);
            pos += n;
        } while (pos < payload.Length);
        stream.Flush();
    }
}

/// <summary>Little-endian reader over a request body.</summary>
sealed class TdsReader(byte[] buf, int pos = 0)
{
    public int Pos = pos;
    public bool AtEnd => Pos >= buf.Length;
    public byte U8() => buf[Pos++];
    public ushort U16() { var v = BinaryPrimitives.ReadUInt16LittleEndian(buf.AsSpan(Pos)); Pos += 2; return v; }
    public int I32() { var v = BinaryPrimitives.ReadInt32LittleEndian(buf.AsSpan(Pos)); Pos += 4; return v; }
    public byte[] Bytes(int n) { var v = buf.AsSpan(Pos, n).ToArray(); Pos += n; return v; }
    public string UStr(int chars) { var v = Encoding.Unicode.GetString(buf, Pos, chars * 2); Pos += chars * 2; return v; }

    /// <summary>Skips ALL_HEADERS (its first 4 bytes give its total length).</summary>
    public void SkipAllHeaders() => Pos += BinaryPrimitives.ReadInt32LittleEndian(buf.AsSpan(Pos));

    /// <summary>Reads one RPC parameter value after its type byte: TYPE_INFO, then the value.
    /// Returns null, long, bool, decimal, double, DateTime or string.</summary>
    public object ReadParamValue(byte type)
    {
        switch (type)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F: // INTN, BITN, FLTN, DATETIMN
                {
                    U8(); // max length
                    int len = U8();
                    if (len == 0) return null;
                    var b = Bytes(len);
                    return type switch
                    {
                        0x26 => len switch { 1 => b[0], 2 => BitConverter.ToInt16(b), 4 => BitConverter.ToInt32(b), _ => BitConverter.ToInt64(b) },
                        0x68 => b[0] != 0,
                        0x6D => len == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b),
                        _ => len == 4
                            ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b)).AddMinutes(BitConverter.ToUInt16(b, 2))
                            : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) * 10 / 3.0)),
                    };
                }
            case 0x6A: case 0x6C: // DECIMALN, NUMERICN
                {
                    U8(); U8(); // max length, precision
                    int scale = U8(), len = U8();
                    if (len == 0) return null;
                    bool positive = U8() == 1;
                    var mag = new BigInteger(Bytes(len - 1), isUnsigned: true);
                    var bits = new int[4];
                    mag.TryWriteBytes(MemoryMarshalBytes(bits), out _, isUnsigned: true);
                    return new decimal(bits[0], bits[1], bits[2], !positive, (byte)scale);
                }
            case 0x28: case 0x2A: // DATEN, DATETIME2N
                {
                    int scale = type == 0x2A ? U8() : 0;
                    int len = U8();
                    if (len == 0) return null;
                    var b = Bytes(len);
                    long time = 0;
                    for (int i = len - 4; i >= 0 && type == 0x2A; i--) time = time * 256 + b[i];
                    int days = b[len - 3] | b[len - 2] << 8 | b[len - 1] << 16;
                    return new DateTime(1, 1, 1).AddDays(days).AddTicks(time * (long)Math.Pow(10, 7 - scale));
                }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: // NVARCHAR, NCHAR, BIGVARCHAR, BIGCHAR
                {
                    int max = U16();
                    Bytes(5); // collation
                    byte[] data;
                    if (max == 0xFFFF) // PLP: total length, then chunks ended by a zero length
                    {
                        if (BitConverter.ToUInt64(Bytes(8)) == ulong.MaxValue) return null;
                        var ms = new MemoryStream();
                        for (int n; (n = I32()) != 0;) ms.Write(Bytes(n));
                        data = ms.ToArray();
                    }
                    else
                    {
                        int len = U16();
                        if (len == 0xFFFF) return null;
                        data = Bytes(len);
                    }
                    return type is 0xE7 or 0xEF ? Encoding.Unicode.GetString(data) : Encoding.GetEncoding(1252).GetString(data);
                }
            case 0x63: case 0x23: // NTEXT, TEXT (the client sends @stmt as NTEXT when over 4000 characters)
                {
                    I32(); // max length
                    Bytes(5); // collation
                    int len = I32();
                    if (len == -1) return null;
                    var data = Bytes(len);
                    return type == 0x63 ? Encoding.Unicode.GetString(data) : Encoding.GetEncoding(1252).GetString(data);
                }
            default:
                // Parameter types outside the cases above, such as binary or uniqueidentifier,
                // fail with 8016 in this stub, whereas SQL Server accepts them.
                throw new SqlError(8016, $"The incoming RPC parameter type 0x{type:X2} is not supported by this stand-in.");
        }
    }

    static Span<byte> MemoryMarshalBytes(int[] ints) => System.Runtime.InteropServices.MemoryMarshal.AsBytes(ints.AsSpan());
}

/// <summary>How a result column goes back to the client.</summary>
enum ColKind { Int2, Int4, Int8, Bit, Decimal, Float4, Float8, DateTime, NVarChar, NVarCharMax }

sealed class Column
{
    public string Name;
    public ColKind Kind;
    public byte Scale;
}

/// <summary>Builds a reply token stream (little-endian).</summary>
sealed class TokenWriter
{
    // SQL_Latin1_General_CP1_CI_AS: LCID 0x0409, ignore case/kana/width, sort id 52.
    public static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];
    public const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
    public const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;

    readonly MemoryStream ms = new();
    public byte[] ToArray() => ms.ToArray();

    void U8(int v) => ms.WriteByte((byte)v);
    void U16(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); ms.Write(b); }
    void I32(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); ms.Write(b); }
    void I64(long v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); ms.Write(b); }
    void Raw(byte[] b) => ms.Write(b);
    void BVarChar(string s) { U8(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }
    void UsVarChar(string s) { U16(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }

    /// <summary>Writes a token whose body starts with a 2-byte length.</summary>
    void WithLength(byte token, Action<TokenWriter> body)
    {
        var inner = new TokenWriter();
        body(inner);
        var bytes = inner.ToArray();
        U8(token); U16(bytes.Length); Raw(bytes);
    }

    public void EnvChange(byte type, string newValue, string oldValue) =>
        WithLength(0xE3, w => { w.U8(type); w.BVarChar(newValue); w.BVarChar(oldValue); });

    public void EnvChangeBytes(byte type, byte[] newValue, byte[] oldValue) =>
        WithLength(0xE3, w => { w.U8(type); w.U8(newValue.Length); w.Raw(newValue); w.U8(oldValue.Length); w.Raw(oldValue); });

    public void LoginAck() => WithLength(0xAD, w =>
    {
        w.U8(1); // interface: T-SQL
        w.Raw([0x74, 0x00, 0x00, 0x04]); // TDS 7.4
        w.BVarChar("Microsoft SQL Server");
        w.Raw([12, 0, 0x07, 0xD0]); // version 12.0.2000
    });

    public void DoneToken(byte token, ushort status, ushort curCmd, long rowCount)
    {
        U8(token); U16(status); U16(curCmd); I64(rowCount);
    }

    public void Error(int number, string message) => WithLength(0xAA, w =>
    {
        w.I32(number); w.U8(1); w.U8(16); // state, class
        w.UsVarChar(message); w.BVarChar("LOCALHOST"); w.BVarChar(""); w.I32(1);
    });

    public void ReturnStatus(int value) { U8(0x79); I32(value); }

    public void ColMetadata(List<Column> cols)
    {
        U8(0x81); U16(cols.Count);
        foreach (var c in cols)
        {
            // Every column is reported as nullable with user type 0, whatever the PostgreSQL
            // column allows, whereas SQL Server sends each column's real nullability.
            I32(0); U16(0x0009); // user type; flags: nullable, updatability unknown
            switch (c.Kind)
            {
                case ColKind.Int2: U8(0x26); U8(2); break;
                case ColKind.Int4: U8(0x26); U8(4); break;
                case ColKind.Int8: U8(0x26); U8(8); break;
                case ColKind.Bit: U8(0x68); U8(1); break;
                // Decimals always go out with precision 38 and a scale taken from the values in
                // the result, not with the declared precision and scale that SQL Server would
                // report.
                case ColKind.Decimal: U8(0x6A); U8(17); U8(38); U8(c.Scale); break;
                case ColKind.Float4: U8(0x6D); U8(4); break;
                case ColKind.Float8: U8(0x6D); U8(8); break;
                // Dates and timestamps both go out as 8-byte DATETIME, so a date-only value comes
                // back with a midnight time and a timestamp is rounded to 1/300 s, whereas SQL
                // Server keeps DATE and DATETIME2 as they are.
                case ColKind.DateTime: U8(0x6F); U8(8); break;
                // Strings always go out as NVARCHAR(4000), given here as 8000 bytes, with the
                // fixed SQL_Latin1_General_CP1_CI_AS collation, whatever the column's real type,
                // length or collation.
                case ColKind.NVarChar: U8(0xE7); U16(8000); Raw(Collation); break;
                case ColKind.NVarCharMax: U8(0xE7); U16(0xFFFF); Raw(Collation); break;
            }
            BVarChar(c.Name);
        }
    }

    public void Row(List<Column> cols, object[] values)
    {
        U8(0xD1);
        for (int i = 0; i < cols.Count; i++)
        {
            var v = values[i];
            var c = cols[i];
            if (v == null)
            {
                if (c.Kind == ColKind.NVarChar) U16(0xFFFF);
                else if (c.Kind == ColKind.NVarCharMax) I64(-1);
                else U8(0);
                continue;
            }
            switch (c.Kind)
            {
                case ColKind.Int2: U8(2); U16(Convert.ToInt16(v)); break;
                case ColKind.Int4: U8(4); I32(Convert.ToInt32(v)); break;
                case ColKind.Int8: U8(8); I64(Convert.ToInt64(v)); break;
                case ColKind.Bit: U8(1); U8(Convert.ToBoolean(v) ? 1 : 0); break;
                case ColKind.Float4: U8(4); Raw(BitConverter.GetBytes(Convert.ToSingle(v))); break;
                case ColKind.Float8: U8(8); Raw(BitConverter.GetBytes(Convert.ToDouble(v))); break;
                case ColKind.Decimal:
                    {
                        var d = Math.Round((decimal)v, c.Scale);
                        var bits = decimal.GetBits(d);
                        var mag = new BigInteger((uint)bits[0]) | new BigInteger((uint)bits[1]) << 32 | new BigInteger((uint)bits[2]) << 64;
                        mag *= BigInteger.Pow(10, c.Scale - d.Scale);
                        var bytes = new byte[16];
                        mag.TryWriteBytes(bytes, out _, isUnsigned: true);
                        U8(17); U8(d < 0 ? 0 : 1); Raw(bytes);
                        break;
                    }
                case ColKind.DateTime:
                    {
                        var t = (DateTime)v;
                        int days = (int)(t.Date - new DateTime(1900, 1, 1)).TotalDays;
                        long ticks = (long)Math.Round(t.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                        if (ticks >= 300L * 86400) { days++; ticks -= 300L * 86400; }
                        U8(8); I32(days); I32((int)ticks);
                        break;
                    }
                case ColKind.NVarChar:
                    {
                        var b = Encoding.Unicode.GetBytes((string)v);
                        U16(b.Length); Raw(b);
                        break;
                    }
                case ColKind.NVarCharMax:
                    {
                        var b = Encoding.Unicode.GetBytes((string)v);
                        I64(b.Length);
                        if (b.Length > 0) { I32(b.Length); Raw(b); }
                        I32(0);
                        break;
                    }
            }
        }
    }
}

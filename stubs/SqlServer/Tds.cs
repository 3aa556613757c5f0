// Plain stand-in for SQL Server, used to run the product on this machine (SQL Server can't run here).
// Tds.cs: TDS 7.4 packet reader/writer, tokens, and the data types sent to and read from the client.
using System.Buffers.Binary;
using System.Globalization;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

namespace SqlServerStub;

/// <summary>Kinds of column/parameter types the stand-in reads and writes.</summary>
public enum TK { Int, Bit, Float, Decimal, Money, DateTime, SmallDateTime, Date, Time, DateTime2, NVarChar, VarChar, NText, Text, VarBinary, Image, Guid }

/// <summary>A TDS type: kind, size, precision/scale, and whether it is a (max) PLP type.</summary>
public class ColType
{
    public TK Kind; public int Size; public byte Prec, Scale; public bool Max;
    /// <summary>
    /// Every character column and return value is described with this one fixed collation, whatever
    /// collation its data has.
    /// </summary>
    public static readonly byte[] Collation = { 0x09, 0x04, 0xd0, 0x00, 0x34 };
    public static ColType Of(TK k, int size = 0) => new ColType { Kind = k, Size = size };
    public static ColType Dec(byte p, byte s) => new ColType { Kind = TK.Decimal, Size = 17, Prec = p, Scale = s };
    public override string ToString() => Kind + "(" + Size + ")";

    /// <summary>Reads TYPE_INFO as the client sends it (RPC parameters, bulk-load COLMETADATA).</summary>
    public static ColType Read(TdsReader r)
    {
        byte t = r.U8();
        switch (t)
        {
            case 0x26: return Of(TK.Int, r.U8());
            case 0x30: return Of(TK.Int, 1);
            case 0x34: return Of(TK.Int, 2);
            case 0x38: return Of(TK.Int, 4);
            case 0x7F: return Of(TK.Int, 8);
            case 0x68: return Of(TK.Bit, r.U8());
            case 0x32: return Of(TK.Bit, 1);
            case 0x6D: return Of(TK.Float, r.U8());
            case 0x3B: return Of(TK.Float, 4);
            case 0x3E: return Of(TK.Float, 8);
            case 0x6E: return Of(TK.Money, r.U8());
            case 0x3C: return Of(TK.Money, 8);
            case 0x7A: return Of(TK.Money, 4);
            case 0x6F: { int n = r.U8(); return Of(n == 4 ? TK.SmallDateTime : TK.DateTime, n); }
            case 0x3D: return Of(TK.DateTime, 8);
            case 0x3A: return Of(TK.SmallDateTime, 4);
            case 0x6A: case 0x6C: case 0x37: case 0x3F: { int n = r.U8(); var c = Dec(r.U8(), r.U8()); c.Size = n; return c; }
            case 0x28: return Of(TK.Date, 3);
            case 0x29: return new ColType { Kind = TK.Time, Scale = r.U8() };
            case 0x2A: return new ColType { Kind = TK.DateTime2, Scale = r.U8() };
            case 0x24: return Of(TK.Guid, r.U8());
            case 0xE7: case 0xEF: case 0xA7: case 0xAF:
                {
                    int n = r.U16(); r.Bytes(5);
                    var c = Of(t == 0xE7 || t == 0xEF ? TK.NVarChar : TK.VarChar, n); c.Max = n == 0xFFFF; return c;
                }
            case 0xA5: case 0xAD: { int n = r.U16(); var c = Of(TK.VarBinary, n); c.Max = n == 0xFFFF; return c; }
            case 0x63: case 0x23: { int n = (int)r.U32(); r.Bytes(5); return Of(t == 0x63 ? TK.NText : TK.Text, n); }
            case 0x22: return Of(TK.Image, (int)r.U32());
            // Type codes not listed here are rejected with this error, including ones SQL Server
            // accepts, such as datetimeoffset, xml and sql_variant.
            default: throw new TdsException(8009, $"The incoming tabular data stream (TDS) protocol stream is incorrect: type 0x{t:X2} is not supported by the stand-in.");
        }
    }

    /// <summary>Reads one value of this type (RPC parameter or bulk-load row).</summary>
    public object ReadValue(TdsReader r, bool inRow = false)
    {
        switch (Kind)
        {
            case TK.Int: { int n = FixedLen(r, Size); return n switch { 0 => null, 1 => (long)r.U8(), 2 => (long)(short)r.U16(), 4 => (long)(int)r.U32(), _ => (long)r.U64() }; }
            case TK.Bit: { int n = FixedLen(r, 1); return n == 0 ? null : (object)(r.U8() != 0); }
            case TK.Float: { int n = FixedLen(r, Size); if (n == 0) return null; return n == 4 ? (double)BitConverter.Int32BitsToSingle((int)r.U32()) : BitConverter.Int64BitsToDouble((long)r.U64()); }
            case TK.Money:
                {
                    int n = FixedLen(r, Size); if (n == 0) return null;
                    long v = n == 4 ? (int)r.U32() : ((long)(int)r.U32() << 32) | r.U32();
                    return v / 10000m;
                }
            case TK.DateTime: case TK.SmallDateTime:
                {
                    int n = FixedLen(r, Size); if (n == 0) return null;
                    if (n == 4) { int d = r.U16(); int m = r.U16(); return new DateTime(1900, 1, 1).AddDays(d).AddMinutes(m); }
                    int days = (int)r.U32(); uint ticks = r.U32();
                    return new DateTime(1900, 1, 1).AddDays(days).AddMilliseconds(Math.Round(ticks * 10 / 3.0));
                }
            case TK.Decimal:
                {
                    int n = r.U8(); if (n == 0) return null;
                    int sign = r.U8(); var mag = new BigInteger(r.Bytes(n - 1), isUnsigned: true);
                    decimal v = (decimal)mag / (decimal)BigInteger.Pow(10, Scale);
                    return sign == 0 ? -v : v;
                }
            case TK.Date: { int n = r.U8(); if (n == 0) return null; return DateTime.MinValue.AddDays(r.U24()); }
            case TK.Time: { int n = r.U8(); if (n == 0) return null; return TimeSpan.FromTicks(TimeUnits(r, n - 0, Scale)); }
            case TK.DateTime2:
                {
                    int n = r.U8(); if (n == 0) return null;
                    long t = TimeUnits(r, n - 3, Scale); int d = r.U24();
                    return DateTime.MinValue.AddDays(d).AddTicks(t);
                }
            case TK.Guid: { int n = r.U8(); if (n == 0) return null; return new Guid(r.Bytes(16)); }
            case TK.NVarChar: case TK.VarChar: case TK.VarBinary:
                {
                    byte[] b;
                    if (Max) b = r.Plp();
                    else { int n = r.U16(); if (n == 0xFFFF) return null; b = r.Bytes(n); }
                    if (b == null) return null;
                    // Varchar and text bytes are always decoded as Latin-1, because the collation
                    // bytes the client sends are skipped when the type is read; SQL Server uses
                    // that collation's code page.
                    return Kind == TK.NVarChar ? Encoding.Unicode.GetString(b) : Kind == TK.VarChar ? Encoding.Latin1.GetString(b) : b;
                }
            case TK.NText: case TK.Text: case TK.Image:
                {
                    if (inRow) { int tp = r.U8(); if (tp == 0) return null; r.Bytes(tp + 8); }
                    uint n = r.U32(); if (n == 0xFFFFFFFF) return null;
                    var b = r.Bytes((int)n);
                    return Kind == TK.NText ? Encoding.Unicode.GetString(b) : Kind == TK.Text ? Encoding.Latin1.GetString(b) : b;
                }
        }
        return null;
    }

    /// <summary>
    /// The size is ignored and a length byte is always read, even for the fixed-length type codes,
    /// whose values carry no length prefix in TDS.
    /// </summary>
    static int FixedLen(TdsReader r, int size) => r.U8();
    static long TimeUnits(TdsReader r, int n, int scale)
    {
        ulong v = 0; var b = r.Bytes(n);
        for (int i = n - 1; i >= 0; i--) v = (v << 8) | b[i];
        long ticks = (long)v; for (int i = scale; i < 7; i++) ticks *= 10;
        return ticks;
    }

    /// <summary>Writes TYPE_INFO for a column or return value.</summary>
    public void WriteInfo(TdsWriter w)
    {
        switch (Kind)
        {
            case TK.Int: w.U8(0x26); w.U8((byte)Size); break;
            case TK.Bit: w.U8(0x68); w.U8(1); break;
            case TK.Float: w.U8(0x6D); w.U8((byte)Size); break;
            // Money and smallmoney are both sent as 8-byte money.
            case TK.Money: w.U8(0x6E); w.U8(8); break;
            case TK.DateTime: w.U8(0x6F); w.U8(8); break;
            case TK.SmallDateTime: w.U8(0x6F); w.U8(4); break;
            // Decimal is always described as 17 bytes, while SQL Server sizes it by precision as
            // 5, 9, 13 or 17 bytes.
            case TK.Decimal: w.U8(0x6A); w.U8(17); w.U8(Prec); w.U8(Scale); break;
            case TK.Date: w.U8(0x28); break;
            // Time and datetime2 are always described with scale 7, whatever scale the column was
            // declared with.
            case TK.Time: w.U8(0x29); w.U8(7); break;
            case TK.DateTime2: w.U8(0x2A); w.U8(7); break;
            case TK.Guid: w.U8(0x24); w.U8(16); break;
            // All four character kinds, text, ntext and varchar included, are sent as nvarchar
            // with UTF-16 data and a fixed 8000-byte length instead of their own type and declared
            // length; image is likewise sent as varbinary.
            case TK.NVarChar: case TK.NText: case TK.VarChar: case TK.Text: w.U8(0xE7); w.U16(Max ? 0xFFFF : 8000); w.Raw(Collation); break;
            case TK.VarBinary: case TK.Image: w.U8(0xA5); w.U16(Max ? 0xFFFF : 8000); break;
        }
    }

    /// <summary>Writes one value (already converted by <see cref="Convert"/>).</summary>
    public void WriteValue(TdsWriter w, object v)
    {
        bool isNull = v == null || v is DBNull;
        switch (Kind)
        {
            case TK.Int:
                if (isNull) { w.U8(0); break; }
                w.U8((byte)Size); long l = (long)v;
                if (Size == 1) w.U8((byte)l); else if (Size == 2) w.U16((ushort)l); else if (Size == 4) w.U32((uint)(int)l); else w.U64((ulong)l);
                break;
            case TK.Bit: if (isNull) w.U8(0); else { w.U8(1); w.U8((bool)v ? (byte)1 : (byte)0); } break;
            case TK.Float:
                if (isNull) { w.U8(0); break; }
                w.U8((byte)Size); if (Size == 4) w.U32((uint)BitConverter.SingleToInt32Bits((float)(double)v)); else w.U64((ulong)BitConverter.DoubleToInt64Bits((double)v));
                break;
            case TK.Money:
                if (isNull) { w.U8(0); break; }
                { long m = (long)decimal.Round((decimal)v * 10000m); w.U8(8); w.U32((uint)(m >> 32)); w.U32((uint)m); }
                break;
            case TK.DateTime:
                if (isNull) { w.U8(0); break; }
                {
                    var d = (DateTime)v; var b = new DateTime(1900, 1, 1);
                    int days = (int)Math.Floor((d - b).TotalDays); var tod = d - b.AddDays(days);
                    uint ticks = (uint)Math.Round(tod.Ticks / (TimeSpan.TicksPerSecond / 300.0));
                    if (ticks >= 25920000) { days++; ticks = 0; }
                    w.U8(8); w.U32((uint)days); w.U32(ticks);
                }
                break;
            // Smalldatetime drops the seconds instead of rounding to the nearest minute as SQL
            // Server does.
            case TK.SmallDateTime:
                if (isNull) { w.U8(0); break; }
                { var d = (DateTime)v; var b = new DateTime(1900, 1, 1); w.U8(4); w.U16((ushort)(d - b).Days); w.U16((ushort)d.TimeOfDay.TotalMinutes); }
                break;
            case TK.Decimal:
                if (isNull) { w.U8(0); break; }
                {
                    decimal d = decimal.Round((decimal)v, Scale);
                    var mag = BigInteger.Abs(new BigInteger(d * (decimal)Math.Pow(10, Scale)));
                    var bytes = new byte[16]; mag.TryWriteBytes(bytes, out _, isUnsigned: true);
                    w.U8(17); w.U8(d < 0 ? (byte)0 : (byte)1); w.Raw(bytes);
                }
                break;
            case TK.Date:
                if (isNull) { w.U8(0); break; }
                { w.U8(3); w.U24((int)(((DateTime)v).Date - DateTime.MinValue).TotalDays); }
                break;
            case TK.Time:
                if (isNull) { w.U8(0); break; }
                { long t = ((TimeSpan)v).Ticks; w.U8(5); for (int i = 0; i < 5; i++) w.U8((byte)(t >> (8 * i))); }
                break;
            case TK.DateTime2:
                if (isNull) { w.U8(0); break; }
                { var d = (DateTime)v; long t = d.TimeOfDay.Ticks; w.U8(8); for (int i = 0; i < 5; i++) w.U8((byte)(t >> (8 * i))); w.U24((int)(d.Date - DateTime.MinValue).TotalDays); }
                break;
            case TK.Guid: if (isNull) w.U8(0); else { w.U8(16); w.Raw(((Guid)v).ToByteArray()); } break;
            case TK.NVarChar: case TK.VarChar: case TK.NText: case TK.Text: case TK.VarBinary: case TK.Image:
                {
                    byte[] b = isNull ? null : v is byte[] bb ? bb : Encoding.Unicode.GetBytes((string)v);
                    if (Max)
                    {
                        if (b == null) { w.U64(ulong.MaxValue); break; }
                        w.U64((ulong)b.Length); if (b.Length > 0) { w.U32((uint)b.Length); w.Raw(b); }
                        w.U32(0);
                    }
                    else if (b == null) w.U16(0xFFFF);
                    else { w.U16((ushort)b.Length); w.Raw(b); }
                }
                break;
        }
    }

    /// <summary>Converts a SQLite/interpreter value to the CLR value this type writes; throws FormatException if it can't.</summary>
    public object Convert(object v)
    {
        if (v == null || v is DBNull) return null;
        switch (Kind)
        {
            case TK.Int: return v is long l ? l : v is bool b ? (b ? 1L : 0L) : v is double d ? (long)d : v is decimal m ? (long)m : long.Parse(v.ToString().Trim(), CultureInfo.InvariantCulture);
            case TK.Bit: return v is long l2 ? l2 != 0 : v is bool b2 ? b2 : v is double d2 ? d2 != 0 : v.ToString().Trim() is var s && (s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) ? true : s == "0" || s.Equals("false", StringComparison.OrdinalIgnoreCase) ? false : throw new FormatException());
            case TK.Float: return v is double d3 ? d3 : v is long l3 ? (double)l3 : v is decimal m3 ? (double)m3 : double.Parse(v.ToString(), CultureInfo.InvariantCulture);
            case TK.Decimal: case TK.Money: return v is double d4 ? (decimal)d4 : v is long l4 ? (decimal)l4 : v is decimal m4 ? m4 : decimal.Parse(v.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture);
            case TK.DateTime: case TK.SmallDateTime: case TK.Date: case TK.DateTime2: return v is DateTime dt ? dt : Values.ParseDate(v) ?? throw new FormatException();
            case TK.Time: return v is TimeSpan ts ? ts : TimeSpan.Parse(v.ToString().Length > 8 && v.ToString().Contains(' ') ? v.ToString().Split(' ')[1] : v.ToString(), CultureInfo.InvariantCulture);
            case TK.Guid: return v is Guid g ? g : v is byte[] gb && gb.Length == 16 ? new Guid(gb) : Guid.Parse(v.ToString());
            // A long becomes its 8 bytes in little-endian order, whereas SQL Server converts
            // bigint to varbinary in big-endian order.
            case TK.VarBinary: case TK.Image: return v is byte[] ? v : v is string s5 ? Encoding.Unicode.GetBytes(s5) : BitConverter.GetBytes((long)v);
            default: return Values.ToText(v);
        }
    }
}

/// <summary>A protocol-level failure reported to the client as an ERROR token.</summary>
public class TdsException : Exception
{
    public int Number; public byte Class;
    public TdsException(int number, string msg, byte cls = 16) : base(msg) { Number = number; Class = cls; }
}

/// <summary>Reads little-endian fields from one TDS message payload.</summary>
public class TdsReader
{
    public byte[] B; public int P;
    public TdsReader(byte[] b, int p = 0) { B = b; P = p; }
    public bool End => P >= B.Length;
    public byte U8() => B[P++];
    public ushort U16() { var v = BinaryPrimitives.ReadUInt16LittleEndian(B.AsSpan(P)); P += 2; return v; }
    public int U24() { int v = B[P] | B[P + 1] << 8 | B[P + 2] << 16; P += 3; return v; }
    public uint U32() { var v = BinaryPrimitives.ReadUInt32LittleEndian(B.AsSpan(P)); P += 4; return v; }
    public ulong U64() { var v = BinaryPrimitives.ReadUInt64LittleEndian(B.AsSpan(P)); P += 8; return v; }
    public byte[] Bytes(int n) { var r = B.AsSpan(P, n).ToArray(); P += n; return r; }
    public string UStr(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));
    public string BVarChar() => UStr(U8());
    public byte[] Plp()
    {
        ulong total = U64(); if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        while (true) { uint n = U32(); if (n == 0) break; ms.Write(B, P, (int)n); P += (int)n; }
        return ms.ToArray();
    }
}

/// <summary>Buffers reply tokens and sends them as TDS packets of the negotiated size.</summary>
public class TdsWriter
{
    public MemoryStream M = new MemoryStream();
    int lastDoneAt = -1;
    public void U8(byte v) => M.WriteByte(v);
    public void U16(int v) { U8((byte)v); U8((byte)(v >> 8)); }
    public void U24(int v) { U8((byte)v); U8((byte)(v >> 8)); U8((byte)(v >> 16)); }
    public void U32(uint v) { Span<byte> s = stackalloc byte[4]; BinaryPrimitives.WriteUInt32LittleEndian(s, v); M.Write(s); }
    public void U64(ulong v) { Span<byte> s = stackalloc byte[8]; BinaryPrimitives.WriteUInt64LittleEndian(s, v); M.Write(s); }
    public void Raw(byte[] b) => M.Write(b, 0, b.Length);
    public void UStr(string s) => Raw(Encoding.Unicode.GetBytes(s ?? ""));
    public void BVarChar(string s) { s ??= ""; if (s.Length > 255) s = s.Substring(0, 255); U8((byte)s.Length); UStr(s); }
    public void USVarChar(string s) { s ??= ""; U16(s.Length); UStr(s); }

    public const int DONE_MORE = 1, DONE_ERROR = 2, DONE_INXACT = 4, DONE_COUNT = 0x10, DONE_ATTN = 0x20;
    /// <summary>DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF).</summary>
    public void Done(byte token, int status, ushort curCmd, long count)
    {
        lastDoneAt = (int)M.Length;
        U8(token); U16(status); U16(curCmd); U64((ulong)Math.Max(0, count));
    }
    public void Error(int number, byte state, byte cls, string msg, string proc = "", int line = 1)
    {
        var body = new TdsWriter();
        // The server name in every error and message is the fixed text SQLSTUB, not the instance
        // name SQL Server sends.
        body.U32((uint)number); body.U8(state); body.U8(cls); body.USVarChar(msg); body.BVarChar("SQLSTUB"); body.BVarChar(proc); body.U32((uint)line);
        U8(cls <= 10 ? (byte)0xAB : (byte)0xAA); U16((int)body.M.Length); Raw(body.M.ToArray());
    }
    public void EnvChange(byte type, byte[] newV, byte[] oldV)
    {
        U8(0xE3); U16(1 + 1 + newV.Length + 1 + oldV.Length); U8(type);
        U8((byte)newV.Length); Raw(newV); U8((byte)oldV.Length); Raw(oldV);
    }
    public void EnvChangeStr(byte type, string newV, string oldV)
    {
        U8(0xE3); U16(1 + 1 + newV.Length * 2 + 1 + oldV.Length * 2); U8(type); BVarChar(newV); BVarChar(oldV);
    }
    public void ColMetadata(IList<(string name, ColType type)> cols)
    {
        U8(0x81); U16(cols.Count);
        // Every column is marked nullable with user type 0, whatever the column actually allows.
        foreach (var c in cols) { U32(0); U16(0x0001 | 0x0008 /*nullable, updateable-unknown*/); c.type.WriteInfo(this); BVarChar(c.name); }
    }
    public void Row(IList<ColType> types, object[] vals)
    {
        U8(0xD1);
        for (int i = 0; i < types.Count; i++) types[i].WriteValue(this, vals[i]);
    }
    public void ReturnStatus(int v) { U8(0x79); U32((uint)v); }
    public void ReturnValue(int ordinal, string name, ColType t, object v)
    {
        U8(0xAC); U16(ordinal); BVarChar(name); U8(1); U32(0); U16(0x0001); t.WriteInfo(this); t.WriteValue(this, v);
    }
    /// <summary>True if the last token written is a DONE-family token.</summary>
    public bool EndsWithDone => lastDoneAt >= 0 && lastDoneAt == M.Length - 13;
    public void ClearLastMore() { if (EndsWithDone) { var buf = M.GetBuffer(); buf[lastDoneAt + 1] &= unchecked((byte)~DONE_MORE); } }

    /// <summary>Sends the buffered tokens as a reply message (type 0x04) and clears the buffer.</summary>
    public void Send(Stream s, int packetSize, byte type = 0x04)
    {
        var data = M.ToArray(); M.SetLength(0); lastDoneAt = -1;
        int max = Math.Max(512, packetSize) - 8, off = 0; byte id = 1;
        do
        {
            int n = Math.Min(max, data.Length - off);
            bool last = off + n >= data.Length;
            // The header's SPID bytes are always 0, where SQL Server puts the session's process
            // ID.
            var hdr = new byte[8] { type, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, id++, 0 };
            s.Write(hdr, 0, 8); s.Write(data, off, n); off += n;
        } while (off < data.Length);
        s.Flush();
    }
}

/// <summary>Reads whole TDS messages (packets up to EOM) from the socket.</summary>
public static class TdsIO
{
    public static bool ReadFull(Stream s, byte[] b, int n)
    {
        int got = 0;
        while (got < n) { int k = s.Read(b, got, n - got); if (k <= 0) return false; got += k; }
        return true;
    }
    /// <summary>Returns (type, first packet status, payload) or null on end of stream.</summary>
    public static (byte type, byte status, byte[] data)? ReadMessage(Stream s)
    {
        var ms = new MemoryStream(); var hdr = new byte[8]; byte type = 0, first = 0; bool started = false;
        while (true)
        {
            if (!ReadFull(s, hdr, 8)) return null;
            int len = hdr[2] << 8 | hdr[3];
            var body = new byte[len - 8];
            if (!ReadFull(s, body, body.Length)) return null;
            if (!started) { type = hdr[0]; first = hdr[1]; started = true; }
            ms.Write(body);
            if ((hdr[1] & 1) != 0) break;
        }
        return (type, first, ms.ToArray());
    }
}

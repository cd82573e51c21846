// Stand-in for SQL Server for this project's tests and start: TDS 7.4 packet framing, reading of
// incoming messages and writing of response tokens (only the parts Mono's SqlClient uses here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>Reads and writes whole TDS messages (one or more packets) on a stream.</summary>
    class TdsStream
    {
        readonly Stream _stream;
        public int PacketSize = 4096;

        public TdsStream(Stream stream) { _stream = stream; }

        /// <summary>Reads one message; returns false at end of stream. Status holds the first packet's status byte.</summary>
        public bool Read(out byte type, out byte status, out byte[] payload)
        {
            var body = new MemoryStream();
            var header = new byte[8];
            type = 0; status = 0; payload = null;
            var first = true;
            while (true)
            {
                if (!ReadExactly(header, 8)) return false;
                if (first) { type = header[0]; status = header[1]; first = false; }
                var length = (header[2] << 8) | header[3];
                var data = new byte[length - 8];
                if (!ReadExactly(data, data.Length)) return false;
                body.Write(data, 0, data.Length);
                if ((header[1] & 0x01) != 0) break;
            }
            payload = body.ToArray();
            return true;
        }

        bool ReadExactly(byte[] buffer, int count)
        {
            var done = 0;
            while (done < count)
            {
                var n = _stream.Read(buffer, done, count - done);
                if (n <= 0) return false;
                done += n;
            }
            return true;
        }

        /// <summary>Sends a message, split into packets of the negotiated size.</summary>
        public void Write(byte type, byte[] data)
        {
            var chunk = PacketSize - 8;
            var offset = 0;
            byte packetId = 1;
            do
            {
                var n = Math.Min(chunk, data.Length - offset);
                var last = offset + n >= data.Length;
                var packet = new byte[n + 8];
                packet[0] = type;
                packet[1] = (byte)(last ? 1 : 0);
                packet[2] = (byte)((n + 8) >> 8);
                packet[3] = (byte)(n + 8);
                // The SPID is always 51 in byte 5, with byte 4 left at zero, for every session,
                // whereas SQL Server puts each session's own process id in bytes 4 and 5.
                packet[5] = 51; // SPID
                packet[6] = packetId++;
                Buffer.BlockCopy(data, offset, packet, 8, n);
                _stream.Write(packet, 0, packet.Length);
                offset += n;
            } while (offset < data.Length);
            _stream.Flush();
        }
    }

    /// <summary>Sequential little-endian reader over an incoming message.</summary>
    class TdsReader
    {
        readonly byte[] _data;
        public int Pos;

        public TdsReader(byte[] data, int pos = 0) { _data = data; Pos = pos; }

        public bool AtEnd => Pos >= _data.Length;
        public byte U8() => _data[Pos++];
        public ushort U16() { var v = BitConverter.ToUInt16(_data, Pos); Pos += 2; return v; }
        public int I32() { var v = BitConverter.ToInt32(_data, Pos); Pos += 4; return v; }
        public long I64() { var v = BitConverter.ToInt64(_data, Pos); Pos += 8; return v; }
        public byte[] Bytes(int n) { var b = new byte[n]; Buffer.BlockCopy(_data, Pos, b, 0, n); Pos += n; return b; }
        public string Ucs2(int chars) { var s = Encoding.Unicode.GetString(_data, Pos, chars * 2); Pos += chars * 2; return s; }

        /// <summary>Skips ALL_HEADERS (transaction descriptor etc.) at the start of SQLBatch, RPC and TM requests.</summary>
        public void SkipAllHeaders() { var total = BitConverter.ToInt32(_data, Pos); Pos += total; }

        /// <summary>Reads a PLP value; null for PLP NULL.</summary>
        public byte[] Plp()
        {
            var total = (ulong)I64();
            if (total == ulong.MaxValue) return null;
            var ms = new MemoryStream();
            while (true)
            {
                var n = I32();
                if (n == 0) break;
                ms.Write(_data, Pos, n);
                Pos += n;
            }
            return ms.ToArray();
        }

        /// <summary>Reads one RPC parameter value (TYPE_INFO followed by the value) as a .NET value or DBNull.</summary>
        public object ParamValue(out byte type)
        {
            type = U8();
            switch (type)
            {
                case 0x30: return (int)U8();                       // tinyint
                case 0x34: return (short)U16();                    // smallint
                case 0x38: return I32();                           // int
                case 0x7F: return I64();                           // bigint
                case 0x32: return U8() != 0;                       // bit
                case 0x26:                                         // intn
                    {
                        U8();
                        var len = U8();
                        if (len == 0) return DBNull.Value;
                        if (len == 1) return (int)U8();
                        if (len == 2) return (short)U16();
                        if (len == 4) return I32();
                        return I64();
                    }
                case 0x68: U8(); return U8() == 0 ? (object)DBNull.Value : U8() != 0; // bitn
                case 0x6D:                                         // floatn
                    {
                        U8();
                        var len = U8();
                        if (len == 0) return DBNull.Value;
                        var b = Bytes(len);
                        return len == 4 ? (double)BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
                    }
                case 0x6A: case 0x6C:                              // decimaln, numericn
                    {
                        U8(); U8();
                        var scale = U8();
                        var len = U8();
                        if (len == 0) return DBNull.Value;
                        var positive = U8() == 1;
                        var magnitude = new BigInteger(Bytes(len - 1).Concat(new byte[] { 0 }).ToArray());
                        var value = (decimal)magnitude / (decimal)BigInteger.Pow(10, scale);
                        return positive ? value : -value;
                    }
                case 0x6F:                                         // datetimen
                    {
                        U8();
                        var len = U8();
                        if (len == 0) return DBNull.Value;
                        if (len == 4) { var d = U16(); var m = U16(); return new DateTime(1900, 1, 1).AddDays(d).AddMinutes(m); }
                        var days = I32();
                        var ticks = (uint)I32();
                        return new DateTime(1900, 1, 1).AddDays(days).AddMilliseconds(Math.Round(ticks * 10 / 3.0));
                    }
                case 0x28:                                         // date
                    {
                        var len = U8();
                        return len == 0 ? (object)DBNull.Value : DateFrom3(Bytes(3));
                    }
                case 0x2A:                                         // datetime2
                    {
                        var scale = U8();
                        var len = U8();
                        if (len == 0) return DBNull.Value;
                        var b = Bytes(len);
                        var timeBytes = new byte[8];
                        Buffer.BlockCopy(b, 0, timeBytes, 0, len - 3);
                        var time = BitConverter.ToInt64(timeBytes, 0) * (long)Math.Pow(10, 7 - scale);
                        return DateFrom3(new[] { b[len - 3], b[len - 2], b[len - 1] }).AddTicks(time);
                    }
                case 0x24:                                         // uniqueidentifier
                    {
                        U8();
                        var len = U8();
                        return len == 0 ? (object)DBNull.Value : new Guid(Bytes(16)).ToString();
                    }
                case 0xE7: case 0xEF: case 0xA7: case 0xAF:        // nvarchar, nchar, varchar, char
                    {
                        var max = U16();
                        Bytes(5); // collation
                        var raw = max == 0xFFFF ? Plp() : ShortLenBytes();
                        if (raw == null) return DBNull.Value;
                        // Non-Unicode strings are decoded as UTF-8 whatever the skipped collation
                        // bytes say, whereas SQL Server decodes them with that collation's code
                        // page.
                        return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(raw) : Encoding.UTF8.GetString(raw);
                    }
                case 0xA5: case 0xAD:                              // varbinary, binary
                    {
                        var max = U16();
                        var raw = max == 0xFFFF ? Plp() : ShortLenBytes();
                        return raw == null ? (object)DBNull.Value : raw;
                    }
                case 0x63: case 0x23: case 0x22:                   // ntext, text, image (long sp_executesql text)
                    {
                        I32();
                        if (type != 0x22) Bytes(5);
                        var len = I32();
                        if (len == -1) return DBNull.Value;
                        var raw = Bytes(len);
                        if (type == 0x22) return raw;
                        return type == 0x63 ? Encoding.Unicode.GetString(raw) : Encoding.UTF8.GetString(raw);
                    }
                default:
                    // Any type not listed here, such as money or datetimeoffset, makes the whole
                    // request fail in this stub, whereas SQL Server accepts every TDS parameter
                    // type.
                    throw new NotSupportedException("TDS parameter type 0x" + type.ToString("X2") + " is not handled by the stand-in");
            }
        }

        byte[] ShortLenBytes()
        {
            var len = U16();
            return len == 0xFFFF ? null : Bytes(len);
        }

        static DateTime DateFrom3(byte[] b) => new DateTime(1, 1, 1).AddDays(b[0] | (b[1] << 8) | (b[2] << 16));

    }

    enum ColKind { Int, Bit, Decimal, Float, DateTime, NVarChar, VarBinary }

    /// <summary>One result column as sent in COLMETADATA.</summary>
    class Column
    {
        public string Name;
        public ColKind Kind;
        public int Size;   // Int: 1/2/4/8 bytes
        public int Scale;  // Decimal
        public int Precision = 38;
    }

    /// <summary>Builds the response tokens of one message.</summary>
    class TokenWriter
    {
        public const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;
        public const ushort CmdSelect = 0xC1, CmdInsert = 0xC3, CmdDelete = 0xC4, CmdUpdate = 0xC5;
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS

        readonly MemoryStream _ms = new MemoryStream();
        readonly BinaryWriter _w;

        public TokenWriter() { _w = new BinaryWriter(_ms, Encoding.Unicode); }

        public byte[] ToArray() => _ms.ToArray();

        void WithLength(byte token, byte[] body)
        {
            _w.Write(token);
            _w.Write((ushort)body.Length);
            _w.Write(body);
        }

        static byte[] Build(Action<BinaryWriter> body)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms, Encoding.Unicode);
            body(w);
            w.Flush();
            return ms.ToArray();
        }

        static void BVarChar(BinaryWriter w, string s) { w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

        public void PreLoginResponse()
        {
            // VERSION, ENCRYPTION (2 = not supported), INSTOPT, THREADID, MARS, terminator
            var options = new byte[][] { new byte[] { 11, 0, 0x0C, 0x38, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            var offset = options.Length * 5 + 1;
            for (var i = 0; i < options.Length; i++)
            {
                _w.Write((byte)i);
                _w.Write((byte)(offset >> 8)); _w.Write((byte)offset);
                _w.Write((byte)(options[i].Length >> 8)); _w.Write((byte)options[i].Length);
                offset += options[i].Length;
            }
            _w.Write((byte)0xFF);
            foreach (var o in options) _w.Write(o);
        }

        public void LoginAck()
        {
            WithLength(0xAD, Build(w =>
            {
                w.Write((byte)1);
                // The TDS version and server version bytes are fixed whatever the client sent in
                // its login, whereas SQL Server answers with the version it agreed to and its own
                // build.
                w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                BVarChar(w, "Microsoft SQL Server");
                w.Write(new byte[] { 11, 0, 0x0C, 0x38 });
            }));
        }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            WithLength(0xE3, Build(w => { w.Write(type); BVarChar(w, newValue); BVarChar(w, oldValue); }));
        }

        public void EnvChangeCollation()
        {
            WithLength(0xE3, Build(w => { w.Write((byte)7); w.Write((byte)5); w.Write(Collation); w.Write((byte)0); }));
        }

        /// <summary>Transaction ENVCHANGE: 8 = begin (new descriptor), 9 = commit, 10 = rollback (old descriptor).</summary>
        public void EnvChangeTransaction(byte type, long descriptor)
        {
            WithLength(0xE3, Build(w =>
            {
                w.Write(type);
                if (type == 8) { w.Write((byte)8); w.Write(descriptor); w.Write((byte)0); }
                else { w.Write((byte)0); w.Write((byte)8); w.Write(descriptor); }
            }));
        }

        public void Error(int number, byte state, byte cls, string message)
        {
            if (message.Length > 4000) message = message.Substring(0, 4000);
            WithLength(0xAA, Build(w =>
            {
                w.Write(number); w.Write(state); w.Write(cls);
                w.Write((ushort)message.Length); w.Write(Encoding.Unicode.GetBytes(message));
                BVarChar(w, "zentara-standin"); BVarChar(w, "");
                w.Write(1);
            }));
        }

        /// <summary>token: 0xFD DONE, 0xFE DONEPROC, 0xFF DONEINPROC.</summary>
        public void Done(byte token, ushort status, ushort curCmd, long count)
        {
            _w.Write(token); _w.Write(status); _w.Write(curCmd); _w.Write(count);
        }

        public void ReturnStatus(int value) { _w.Write((byte)0x79); _w.Write(value); }

        public void ColMetadata(IList<Column> columns)
        {
            _w.Write((byte)0x81);
            _w.Write((ushort)columns.Count);
            foreach (var c in columns)
            {
                _w.Write(0);              // user type
                // Every column is declared nullable whatever its data, whereas SQL Server reports
                // each column's real nullability.
                _w.Write((ushort)0x0009); // nullable, updatable unknown
                switch (c.Kind)
                {
                    case ColKind.Int: _w.Write((byte)0x26); _w.Write((byte)c.Size); break;
                    case ColKind.Bit: _w.Write((byte)0x68); _w.Write((byte)1); break;
                    // Decimals always use the 17-byte form, here and in Row, whereas SQL Server
                    // uses 5, 9, 13 or 17 bytes depending on precision.
                    case ColKind.Decimal: _w.Write((byte)0x6A); _w.Write((byte)17); _w.Write((byte)c.Precision); _w.Write((byte)c.Scale); break;
                    case ColKind.Float: _w.Write((byte)0x6D); _w.Write((byte)8); break;
                    case ColKind.DateTime: _w.Write((byte)0x6F); _w.Write((byte)8); break;
                    // Strings and binaries are always declared as max types and sent in PLP form,
                    // whereas SQL Server sends the declared length and uses PLP only for max
                    // columns.
                    case ColKind.NVarChar: _w.Write((byte)0xE7); _w.Write((ushort)0xFFFF); _w.Write(Collation); break;
                    case ColKind.VarBinary: _w.Write((byte)0xA5); _w.Write((ushort)0xFFFF); break;
                }
                BVarChar(_w, c.Name ?? "");
            }
        }

        public void Row(IList<Column> columns, object[] values)
        {
            _w.Write((byte)0xD1);
            for (var i = 0; i < columns.Count; i++)
            {
                var v = values[i];
                var c = columns[i];
                var isNull = v == null || v is DBNull;
                switch (c.Kind)
                {
                    case ColKind.Int:
                        if (isNull) { _w.Write((byte)0); break; }
                        _w.Write((byte)c.Size);
                        var n = Convert.ToInt64(v);
                        if (c.Size == 2) _w.Write((short)n); else if (c.Size == 4) _w.Write((int)n); else _w.Write(n);
                        break;
                    case ColKind.Bit:
                        if (isNull) _w.Write((byte)0); else { _w.Write((byte)1); _w.Write((byte)((bool)v ? 1 : 0)); }
                        break;
                    case ColKind.Decimal:
                        if (isNull) { _w.Write((byte)0); break; }
                        _w.Write((byte)17);
                        WriteDecimal((decimal)v, c.Scale);
                        break;
                    case ColKind.Float:
                        if (isNull) _w.Write((byte)0); else { _w.Write((byte)8); _w.Write(Convert.ToDouble(v)); }
                        break;
                    case ColKind.DateTime:
                        if (isNull) { _w.Write((byte)0); break; }
                        var dt = (DateTime)v;
                        var since = dt - new DateTime(1900, 1, 1);
                        _w.Write((byte)8);
                        _w.Write((int)Math.Floor(since.TotalDays));
                        _w.Write((uint)Math.Round((dt - dt.Date).TotalMilliseconds * 3 / 10.0));
                        break;
                    case ColKind.NVarChar:
                        Plp(isNull ? null : Encoding.Unicode.GetBytes(v as string ?? Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)));
                        break;
                    case ColKind.VarBinary:
                        Plp(isNull ? null : (byte[])v);
                        break;
                }
            }
        }

        void Plp(byte[] data)
        {
            if (data == null) { _w.Write(ulong.MaxValue); return; }
            _w.Write((ulong)data.Length);
            if (data.Length > 0) { _w.Write(data.Length); _w.Write(data); }
            _w.Write(0);
        }

        /// <summary>Writes sign byte and 16-byte magnitude of value at the column scale.</summary>
        void WriteDecimal(decimal value, int scale)
        {
            var bits = decimal.GetBits(value);
            var valueScale = (bits[3] >> 16) & 0xFF;
            var mantissa = new BigInteger((uint)bits[0]) | (new BigInteger((uint)bits[1]) << 32) | (new BigInteger((uint)bits[2]) << 64);
            if (scale >= valueScale) mantissa *= BigInteger.Pow(10, scale - valueScale);
            else mantissa /= BigInteger.Pow(10, valueScale - scale);
            _w.Write((byte)(value < 0 ? 0 : 1));
            var bytes = mantissa.ToByteArray();
            var fixedBytes = new byte[16];
            Buffer.BlockCopy(bytes, 0, fixedBytes, 0, Math.Min(16, bytes.Length));
            _w.Write(fixedBytes);
        }
    }
}

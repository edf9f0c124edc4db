using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// Writes the token stream of a reply (little-endian, strings in UTF-16).
    /// </summary>
    internal sealed class TokenWriter
    {
        public const byte Done = 0xFD;
        public const byte DoneProc = 0xFE;
        public const byte DoneInProc = 0xFF;
        public const int DoneMore = 0x01;
        public const int DoneError = 0x02;
        public const int DoneCount = 0x10;
        public const int DoneAttention = 0x20;
        public const int SelectCommand = 0xC1;

        /// <summary>
        /// SQL_Latin1_General_CP1_CI_AS, the collation of every nvarchar value.
        /// </summary>
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly MemoryStream _buffer = new MemoryStream();
        private readonly BinaryWriter _writer;
        private readonly int _packetPayload;

        /// <summary>
        /// Where a packet is ended before it is full; the last one is where the current packet began.
        /// </summary>
        private readonly List<int> _breaks = new List<int> { 0 };

        /// <summary>
        /// The reply goes out in packets holding at most packetPayload bytes of it.
        /// </summary>
        public TokenWriter(int packetPayload)
        {
            _writer = new BinaryWriter(_buffer);
            _packetPayload = packetPayload;
        }

        private int Room => _packetPayload - ((int)_buffer.Position - _breaks[_breaks.Count - 1]) % _packetPayload;

        /// <summary>
        /// The reply cut into the payloads of its packets.
        /// </summary>
        public IEnumerable<ArraySegment<byte>> Packets()
        {
            var data = _buffer.ToArray();
            for (var i = 0; i < _breaks.Count; i++)
            {
                var end = i + 1 < _breaks.Count ? _breaks[i + 1] : data.Length;
                var offset = _breaks[i];
                do
                {
                    var length = Math.Min(_packetPayload, end - offset);
                    yield return new ArraySegment<byte>(data, offset, length);
                    offset += length;
                }
                while (offset < end);
            }
        }

        private void EnsureRoom(int bytes)
        {
            if (Room < bytes)
            {
                _breaks.Add((int)_buffer.Position);
            }
        }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            WithLength(0xE3, w =>
            {
                w.Write(type);
                BVarChar(w, newValue);
                BVarChar(w, oldValue);
            });
        }

        public void CollationChange()
        {
            WithLength(0xE3, w =>
            {
                w.Write((byte)7);
                w.Write((byte)Collation.Length);
                w.Write(Collation);
                w.Write((byte)0);
            });
        }

        /// <summary>
        /// TDS 7.4, whose version LOGINACK gives with its high byte first.
        /// </summary>
        public void LoginAck()
        {
            WithLength(0xAD, w =>
            {
                w.Write((byte)1);
                w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                // The program name and version sent here are fixed values, not those of a real
                // server build.
                BVarChar(w, "SQL Server stand-in");
                w.Write(new byte[] { 16, 0, 0, 0 });
            });
        }

        public void WriteDone(byte token, int status, int command, long rowCount)
        {
            _writer.Write(token);
            _writer.Write((ushort)status);
            _writer.Write((ushort)command);
            _writer.Write(rowCount);
        }

        public void ReturnStatus(int value)
        {
            _writer.Write((byte)0x79);
            _writer.Write(value);
        }

        /// <summary>
        /// Severity 16, so the client raises a SqlException with the message.
        /// </summary>
        public void Error(Exception error)
        {
            // State 1, line number 1, this server name and the empty procedure name are always
            // sent. SQL Server reports the failing statement's line and its own server name.
            WithLength(0xAA, w =>
            {
                w.Write((error as SqlError)?.Number ?? 50000);
                w.Write((byte)1);
                w.Write((byte)16);
                w.Write((ushort)error.Message.Length);
                w.Write(Encoding.Unicode.GetBytes(error.Message));
                BVarChar(w, "SqlServerStandIn");
                BVarChar(w, "");
                w.Write(1);
            });
        }

        public void ColumnMetadata(List<Column> columns)
        {
            _writer.Write((byte)0x81);
            _writer.Write((ushort)columns.Count);
            foreach (var column in columns)
            {
                _writer.Write(0u);
                // Flags 0x0001 mark every column nullable, including NOT NULL ones, unlike SQL
                // Server's column metadata.
                _writer.Write((ushort)0x0001);
                if (column.IsInt)
                {
                    _writer.Write(new byte[] { 0x26, 4 });
                }
                else
                {
                    _writer.Write((byte)0xE7);
                    _writer.Write((ushort)(column.Length < 0 ? 0xFFFF : column.Length * 2));
                    _writer.Write(Collation);
                }

                BVarChar(_writer, column.Name);
            }
        }

        /// <summary>
        /// int as INTN; nvarchar(n) with a two-byte length; nvarchar(MAX) as PLP, in chunks that each
        /// fit in their packet.
        /// </summary>
        public void Row(List<Column> columns, object[] row)
        {
            _writer.Write((byte)0xD1);
            for (var i = 0; i < columns.Count; i++)
            {
                if (columns[i].IsInt)
                {
                    _writer.Write((byte)(row[i] == null ? 0 : 4));
                    if (row[i] != null)
                    {
                        _writer.Write((int)row[i]);
                    }
                }
                else if (columns[i].Length >= 0)
                {
                    var bytes = row[i] == null ? null : Encoding.Unicode.GetBytes((string)row[i]);
                    _writer.Write((ushort)(bytes?.Length ?? 0xFFFF));
                    _writer.Write(bytes ?? Array.Empty<byte>());
                }
                else if (row[i] == null)
                {
                    _writer.Write(ulong.MaxValue);
                }
                else
                {
                    // SqlClient reads a PLP chunk, and the terminator, only from within one packet.
                    var bytes = Encoding.Unicode.GetBytes((string)row[i]);
                    _writer.Write((ulong)bytes.Length);
                    for (var offset = 0; offset < bytes.Length;)
                    {
                        EnsureRoom(6);
                        var length = Math.Min((Room - 4) & ~1, bytes.Length - offset);
                        _writer.Write(length);
                        _writer.Write(bytes, offset, length);
                        offset += length;
                    }

                    EnsureRoom(4);
                    _writer.Write(0);
                }
            }
        }

        private void WithLength(byte token, Action<BinaryWriter> write)
        {
            var body = new MemoryStream();
            write(new BinaryWriter(body));
            _writer.Write(token);
            _writer.Write((ushort)body.Length);
            _writer.Write(body.ToArray());
        }

        private static void BVarChar(BinaryWriter writer, string text)
        {
            writer.Write((byte)text.Length);
            writer.Write(Encoding.Unicode.GetBytes(text));
        }
    }

    /// <summary>
    /// Reads the parts of a request message in order, from a given offset.
    /// </summary>
    internal sealed class PayloadReader
    {
        private readonly byte[] _payload;
        private int _position;

        public PayloadReader(byte[] payload, int position)
        {
            _payload = payload;
            _position = position;
        }

        public bool End => _position >= _payload.Length;

        public byte Byte()
        {
            return _payload[_position++];
        }

        public ushort UShort()
        {
            _position += 2;
            return BitConverter.ToUInt16(_payload, _position - 2);
        }

        public string Chars(int count)
        {
            _position += count * 2;
            return Encoding.Unicode.GetString(_payload, _position - count * 2, count * 2);
        }

        /// <summary>
        /// A parameter's TYPE_INFO and value: INTN as a long, NVARCHAR (also as PLP) as a string.
        /// </summary>
        public object Value()
        {
            var type = Byte();
            if (type == 0x26)
            {
                Byte();
                var length = Byte();
                _position += length;
                switch (length)
                {
                    case 0: return null;
                    case 1: return (long)_payload[_position - 1];
                    case 2: return (long)BitConverter.ToInt16(_payload, _position - 2);
                    case 4: return (long)BitConverter.ToInt32(_payload, _position - 4);
                    default: return BitConverter.ToInt64(_payload, _position - 8);
                }
            }

            if (type != 0xE7)
            {
                // Only INTN and NVARCHAR parameters are read. Any other type a client sends, such
                // as bit or datetime, fails here with error 50000, while SQL Server accepts it.
                throw new SqlError(50000, $"Parameters of type 0x{type:X2} are not supported.");
            }

            var maxLength = UShort();
            _position += 5;
            if (maxLength != 0xFFFF)
            {
                var length = UShort();
                return length == 0xFFFF ? null : Chars(length / 2);
            }

            var total = BitConverter.ToUInt64(_payload, _position);
            _position += 8;
            if (total == ulong.MaxValue)
            {
                return null;
            }

            var text = new MemoryStream();
            for (var chunk = BitConverter.ToInt32(_payload, _position); chunk != 0; chunk = BitConverter.ToInt32(_payload, _position))
            {
                text.Write(_payload, _position + 4, chunk);
                _position += 4 + chunk;
            }

            _position += 4;
            return Encoding.Unicode.GetString(text.ToArray());
        }
    }
}

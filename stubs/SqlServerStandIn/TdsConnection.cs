using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// One client connection speaking TDS 7.4 without encryption: PRELOGIN, LOGIN7 (any SQL login
    /// is accepted), SQL batches and sp_executesql RPC requests, each answered with the tokens of
    /// its results in packets of the negotiated size.
    /// </summary>
    internal sealed class TdsConnection
    {
        private const byte SqlBatchPacket = 0x01;
        private const byte RpcPacket = 0x03;
        private const byte ReplyPacket = 0x04;
        private const byte AttentionPacket = 0x06;
        private const byte Login7Packet = 0x10;
        private const byte PreloginPacket = 0x12;
        private const int SpExecuteSqlId = 10;

        private readonly Stream _stream;
        private readonly SqlEngine _engine = new SqlEngine();
        private int _packetSize = 4096;
        private byte _packetId;

        public TdsConnection(Stream stream)
        {
            _stream = stream;
        }

        /// <summary>
        /// Answers one request message after another until the client goes away.
        /// </summary>
        public void Serve()
        {
            while (true)
            {
                var payload = ReadMessage(out var type, out var resetConnection);
                if (resetConnection)
                {
                    _engine.Reset();
                }

                var reply = new TokenWriter(_packetSize - 8);
                switch (type)
                {
                    case PreloginPacket:
                        Send(new[] { new ArraySegment<byte>(PreloginReply()) });
                        continue;
                    case Login7Packet:
                        Login(payload, reply);
                        break;
                    case SqlBatchPacket:
                        var headersLength = BitConverter.ToInt32(payload, 0);
                        Run(reply, TokenWriter.Done, () => (Encoding.Unicode.GetString(payload, headersLength, payload.Length - headersLength), new Dictionary<string, object>()));
                        break;
                    case RpcPacket:
                        Run(reply, TokenWriter.DoneInProc, () => ReadExecuteSql(payload));
                        reply.ReturnStatus(0);
                        reply.WriteDone(TokenWriter.DoneProc, 0, 0, 0);
                        break;
                    case AttentionPacket:
                        reply.WriteDone(TokenWriter.Done, TokenWriter.DoneAttention, 0, 0);
                        break;
                    default:
                        reply.Error(new SqlError(50000, $"Packet type 0x{type:X2} is not supported."));
                        reply.WriteDone(TokenWriter.Done, TokenWriter.DoneError, 0, 0);
                        break;
                }

                Send(reply.Packets());
            }
        }

        /// <summary>
        /// Joins the packets of one message up to the one marked end of message.
        /// </summary>
        private byte[] ReadMessage(out byte type, out bool resetConnection)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            resetConnection = false;
            while (true)
            {
                _stream.ReadExactly(header);
                type = header[0];
                resetConnection |= (header[1] & 0x08) != 0;
                var body = new byte[((header[2] << 8) | header[3]) - header.Length];
                _stream.ReadExactly(body);
                message.Write(body);
                if ((header[1] & 0x01) != 0)
                {
                    return message.ToArray();
                }
            }
        }

        /// <summary>
        /// Sends a reply in its packets, the last marked end of message.
        /// </summary>
        private void Send(IEnumerable<ArraySegment<byte>> payloads)
        {
            var packets = payloads.ToList();
            for (var i = 0; i < packets.Count; i++)
            {
                var packet = new byte[packets[i].Count + 8];
                packet[0] = ReplyPacket;
                packet[1] = (byte)(i == packets.Count - 1 ? 0x01 : 0x00);
                packet[2] = (byte)(packet.Length >> 8);
                packet[3] = (byte)packet.Length;
                packet[6] = ++_packetId;
                packets[i].CopyTo(packet, 8);
                _stream.Write(packet);
            }
        }

        /// <summary>
        /// Version 16.0, encryption not supported, no instance name, no MARS.
        /// </summary>
        private static byte[] PreloginReply()
        {
            // VERSION, ENCRYPTION, INSTOPT, THREADID and MARS, in the order of their option numbers.
            byte[][] options = { new byte[] { 16, 0, 0, 0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            var reply = new MemoryStream();
            var offset = options.Length * 5 + 1;
            for (var i = 0; i < options.Length; i++)
            {
                reply.Write(new[] { (byte)i, (byte)(offset >> 8), (byte)offset, (byte)0, (byte)options[i].Length });
                offset += options[i].Length;
            }

            reply.WriteByte(0xFF);
            foreach (var option in options)
            {
                reply.Write(option);
            }

            return reply.ToArray();
        }

        /// <summary>
        /// Takes the client's packet size and database and acknowledges the login.
        /// </summary>
        private void Login(byte[] login, TokenWriter reply)
        {
            var packetSize = BitConverter.ToInt32(login, 8);
            if (packetSize > 0)
            {
                _packetSize = packetSize;
            }

            // The database name's offset and length in characters stand at byte 68 of LOGIN7.
            var database = Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, 68), BitConverter.ToUInt16(login, 70) * 2);
            reply.EnvChange(1, database.Length > 0 ? database : "master", "master");
            reply.CollationChange();
            reply.LoginAck();
            reply.EnvChange(4, _packetSize.ToString(), "4096");
            reply.WriteDone(TokenWriter.Done, 0, 0, 0);
        }

        /// <summary>
        /// Reads an RPC request for sp_executesql: the statement, the parameter declarations and
        /// the parameters by name.
        /// </summary>
        private static (string Sql, Dictionary<string, object> Parameters) ReadExecuteSql(byte[] payload)
        {
            var reader = new PayloadReader(payload, BitConverter.ToInt32(payload, 0));
            var nameLength = reader.UShort();
            var isExecuteSql = nameLength == 0xFFFF ? reader.UShort() == SpExecuteSqlId : reader.Chars(nameLength).Equals("sp_executesql", StringComparison.OrdinalIgnoreCase);
            if (!isExecuteSql)
            {
                throw new SqlError(2812, "Only sp_executesql can be called.");
            }

            reader.UShort();
            var values = new List<KeyValuePair<string, object>>();
            while (!reader.End)
            {
                var name = reader.Chars(reader.Byte());
                reader.Byte();
                values.Add(new KeyValuePair<string, object>(name, reader.Value()));
            }

            return ((string)values[0].Value, values.Skip(2).ToDictionary(x => x.Key, x => x.Value));
        }

        /// <summary>
        /// Runs the statements and writes each one's result and DONE token; the last DONE token of
        /// a batch ends the reply unless an error follows it.
        /// </summary>
        private void Run(TokenWriter reply, byte doneToken, Func<(string Sql, Dictionary<string, object> Parameters)> read)
        {
            var results = new List<StatementResult>();
            Exception error = null;
            try
            {
                var (sql, parameters) = read();
                results.AddRange(_engine.Execute(sql, parameters));
            }
            catch (Exception ex)
            {
                error = ex;
            }

            for (var i = 0; i < results.Count; i++)
            {
                var result = results[i];
                if (result.Columns != null)
                {
                    reply.ColumnMetadata(result.Columns);
                    result.Rows.ForEach(x => reply.Row(result.Columns, x));
                }

                var more = doneToken != TokenWriter.Done || error != null || i < results.Count - 1;
                var status = (more ? TokenWriter.DoneMore : 0) | (result.RowCount.HasValue ? TokenWriter.DoneCount : 0);
                reply.WriteDone(doneToken, (ushort)status, (ushort)(result.Columns != null ? TokenWriter.SelectCommand : 0), result.RowCount ?? 0);
            }

            if (error != null)
            {
                reply.Error(error);
                reply.WriteDone(doneToken, (ushort)(TokenWriter.DoneError | (doneToken == TokenWriter.Done ? 0 : TokenWriter.DoneMore)), 0, 0);
            }
            else if (results.Count == 0 && doneToken == TokenWriter.Done)
            {
                reply.WriteDone(doneToken, 0, 0, 0);
            }
        }
    }
}

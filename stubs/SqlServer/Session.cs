// One client of the SQL Server stand-in: reads TDS messages (prelogin without encryption, login,
// SQL batches, RPC, transaction requests, attention) and answers them with TDS tokens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// Serves one TCP client: Run reads each TDS message, joined from packets until one has the
    /// end-of-message bit, and passes it to Handle, which builds the reply that Send writes as
    /// REPLY packets; each request runs to its end on the session's single SQLite connection before
    /// the next is read, and at most one transaction is open at a time.
    /// </summary>
    internal sealed class Session
    {
        private const byte SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, TransactionManager = 0x0E, Login7 = 0x10, PreLogin = 0x12;
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly TcpClient client;
        private readonly Engine engine;
        private NetworkStream stream;
        private SqliteConnection connection;
        private SqliteTransaction transaction;
        private long transactionId;
        private int packetSize = 4096;
        private byte packetId;

        public Session(TcpClient client, Engine engine)
        {
            this.client = client;
            this.engine = engine;
        }

        public void Run()
        {
            try
            {
                using (client)
                using (connection = engine.Open())
                {
                    stream = client.GetStream();
                    byte type, status;
                    byte[] message;
                    while ((message = Read(out type, out status)) != null)
                    {
                        Handle(type, status, message);
                    }
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                transaction?.Dispose();
            }
        }

        private byte[] Read(out byte type, out byte status)
        {
            MemoryStream message = new MemoryStream();
            type = 0;
            status = 0;
            bool first = true;
            while (true)
            {
                byte[] header = ReadExactly(8);
                if (header == null) return null;
                type = header[0];
                if (first) status = header[1];
                first = false;
                byte[] body = ReadExactly(((header[2] << 8) | header[3]) - 8);
                if (body == null) return null;
                message.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0) return message.ToArray();
            }
        }

        private byte[] ReadExactly(int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0) return null;
                read += n;
            }
            return buffer;
        }

        private void Send(byte[] payload, int size)
        {
            int offset = 0;
            do
            {
                int n = Math.Min(size - 8, payload.Length - offset);
                bool last = offset + n >= payload.Length;
                byte[] header = { Reply, (byte)(last ? 0x01 : 0x00), (byte)((n + 8) >> 8), (byte)((n + 8) & 0xFF), 0, 0, packetId++, 0 };
                stream.Write(header, 0, 8);
                stream.Write(payload, offset, n);
                offset += n;
            }
            while (offset < payload.Length);
        }

        private void Handle(byte type, byte status, byte[] data)
        {
            // Status bit 0x08 asks for a connection reset; SQL Server then also clears session
            // state such as temporary tables and SET options, while here only an open transaction
            // is rolled back, and the 0x10 variant that keeps the transaction is not read.
            if ((status & 0x08) != 0) EndTransaction(false);
            Tokens w = new Tokens();
            switch (type)
            {
                case PreLogin:
                    Send(PreLoginReply(), packetSize);
                    return;
                case Login7:
                    Login(data, w);
                    Send(w.ToArray(), 4096);
                    packetSize = Math.Max(512, Math.Min(32767, BitConverter.ToInt32(data, 8)));
                    return;
                case SqlBatch:
                    int start = HeadersLength(data);
                    string sql = Encoding.Unicode.GetString(data, start, data.Length - start);
                    Answer(w, () => engine.Execute(connection, transaction, sql, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)), false);
                    break;
                case Rpc:
                    RemoteCall(data, w);
                    break;
                case TransactionManager:
                    TransactionRequest(data, w);
                    break;
                case Attention:
                    // SQL Server cancels the running request on attention; here that request has
                    // already finished before this message is read, so only the DONE with the
                    // attention bit is sent.
                    w.Done(0xFD, 0x20, 0, 0);
                    break;
                default:
                    w.Error(50000, "Unsupported request type " + type + ".");
                    w.Done(0xFD, 0x02, 0, 0);
                    break;
            }
            Send(w.ToArray(), packetSize);
        }

        private static int HeadersLength(byte[] data)
        {
            return data.Length >= 4 ? BitConverter.ToInt32(data, 0) : 0;
        }

        private static byte[] PreLoginReply()
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS; then the terminator.
            byte[][] values = { new byte[] { 16, 0, 0x0F, 0xA0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            MemoryStream m = new MemoryStream();
            int offset = values.Length * 5 + 1;
            for (int i = 0; i < values.Length; i++)
            {
                m.Write(new[] { (byte)i, (byte)(offset >> 8), (byte)offset, (byte)(values[i].Length >> 8), (byte)values[i].Length }, 0, 5);
                offset += values[i].Length;
            }
            m.WriteByte(0xFF);
            foreach (byte[] value in values) m.Write(value, 0, value.Length);
            return m.ToArray();
        }

        private void Login(byte[] data, Tokens w)
        {
            // The user name and password in the login record are never read, so every login
            // succeeds, and the database named in it is reported back unchecked, where SQL Server
            // refuses unknown logins and databases.
            int at = BitConverter.ToUInt16(data, 68), length = BitConverter.ToUInt16(data, 70);
            string database = length > 0 ? Encoding.Unicode.GetString(data, at, length * 2) : "master";
            w.EnvChange(1, database, "master");
            w.EnvChangeBytes(7, Collation, new byte[0]);
            w.EnvChange(4, BitConverter.ToInt32(data, 8).ToString(), "4096");
            w.LoginAck("SqlServerStandIn");
            w.Done(0xFD, 0, 0, 0);
        }

        private void RemoteCall(byte[] data, Tokens w)
        {
            Answer(w, () =>
            {
                Reader r = new Reader(data, HeadersLength(data));
                int nameLength = r.UInt16();
                // Of the procedure IDs SQL Server accepts in place of a name, only 10
                // (sp_executesql) is recognised here; others, such as sp_prepexec, become
                // "unknown".
                string name = nameLength == 0xFFFF ? (r.UInt16() == 10 ? "sp_executesql" : "unknown") : r.Unicode(nameLength);
                r.UInt16();
                List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
                while (!r.AtEnd && r.Peek() != 0x80 && r.Peek() != 0xFF)
                {
                    string parameter = r.Unicode(r.Byte());
                    // The parameter status byte is skipped, so output parameters are treated as
                    // input and never sent back, unlike SQL Server.
                    r.Byte();
                    parameters.Add(new KeyValuePair<string, object>(parameter.Length == 0 ? null : parameter, r.TypedValue()));
                }
                if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    foreach (KeyValuePair<string, object> p in parameters.Skip(2)) values[p.Key] = p.Value;
                    return engine.Execute(connection, transaction, (string)parameters[0].Value, values);
                }
                return engine.CallProcedure(connection, transaction, name, parameters);
            }, true);
        }

        private void TransactionRequest(byte[] data, Tokens w)
        {
            int request = BitConverter.ToUInt16(data, HeadersLength(data));
            byte[] id = BitConverter.GetBytes(transactionId);
            if (request == 5)
            {
                // SQL Server nests a begin inside an open transaction; here the open one is rolled
                // back and a new one is started.
                EndTransaction(false);
                transaction = connection.BeginTransaction();
                id = BitConverter.GetBytes(++transactionId);
                w.EnvChangeBytes(8, id, new byte[0]);
            }
            else if (request == 7 || request == 8)
            {
                EndTransaction(request == 7);
                w.EnvChangeBytes((byte)(request == 7 ? 9 : 10), new byte[0], id);
            }
            // Other requests, such as a savepoint or a promote, get only a DONE here, with no
            // change made.
            w.Done(0xFD, 0, 0, 0);
        }

        private void EndTransaction(bool commit)
        {
            if (transaction == null) return;
            if (commit) transaction.Commit(); else transaction.Rollback();
            transaction.Dispose();
            transaction = null;
        }

        /// <summary>Writes the results of a request, or its error, ending as a batch or as a procedure.</summary>
        private void Answer(Tokens w, Func<List<Result>> run, bool procedure)
        {
            try
            {
                List<Result> results = run();
                foreach (Result result in results)
                {
                    bool last = result == results[results.Count - 1] && !procedure;
                    if (result.Columns != null) w.Table(result);
                    w.Done((byte)(procedure ? 0xFF : 0xFD), (ushort)(0x10 | (last ? 0 : 0x01)), (ushort)(result.Columns != null ? 0xC1 : 0), result.Count);
                }
                if (procedure)
                {
                    // The return status is always 0 here, where SQL Server sends the procedure's
                    // RETURN value.
                    w.ReturnStatus(0);
                    w.Done(0xFE, 0, 0, 0);
                }
                else if (results.Count == 0)
                {
                    w.Done(0xFD, 0, 0, 0);
                }
            }
            catch (SqlError e)
            {
                w.Error(e.Number, e.Message);
                w.Done((byte)(procedure ? 0xFE : 0xFD), 0x02, 0, 0);
            }
        }

        /// <summary>Reads the parts of a request: integers, UCS-2 text and typed parameter values.</summary>
        private sealed class Reader
        {
            private readonly byte[] data;
            private int p;

            public Reader(byte[] data, int start)
            {
                this.data = data;
                p = start;
            }

            public bool AtEnd { get { return p >= data.Length; } }
            public byte Peek() { return data[p]; }
            public byte Byte() { return data[p++]; }
            public int UInt16() { p += 2; return BitConverter.ToUInt16(data, p - 2); }
            public int Int32() { p += 4; return BitConverter.ToInt32(data, p - 4); }
            public byte[] Bytes(int n) { byte[] b = new byte[n]; Array.Copy(data, p, b, 0, n); p += n; return b; }
            public string Unicode(int chars) { p += chars * 2; return Encoding.Unicode.GetString(data, p - chars * 2, chars * 2); }

            private static long Little(byte[] b)
            {
                long value = 0;
                for (int i = b.Length - 1; i >= 0; i--) value = (value << 8) | b[i];
                return value;
            }

            /// <summary>A parameter's TYPE_INFO and value, as the .NET value it stands for.</summary>
            public object TypedValue()
            {
                byte type = Byte();
                switch (type)
                {
                    case 0x30: return (long)Byte();
                    case 0x32: return Byte() != 0;
                    case 0x34: return (long)BitConverter.ToInt16(Bytes(2), 0);
                    case 0x38: return (long)Int32();
                    case 0x7F: return BitConverter.ToInt64(Bytes(8), 0);
                    case 0x3E: return BitConverter.ToDouble(Bytes(8), 0);
                    case 0x3D: return DateTimeValue(Bytes(8));
                    case 0x26:
                    case 0x68:
                    case 0x6D:
                    case 0x6E:
                    case 0x6F:
                    case 0x24:
                        Byte();
                        return FixedValue(type, Bytes(Byte()));
                    case 0x6A:
                    case 0x6C:
                        Byte();
                        Byte();
                        int scale = Byte();
                        byte[] number = Bytes(Byte());
                        if (number.Length == 0) return DBNull.Value;
                        decimal magnitude = (decimal)new BigInteger(number.Skip(1).Concat(new byte[] { 0 }).ToArray()) / (decimal)Math.Pow(10, scale);
                        return number[0] == 1 ? magnitude : -magnitude;
                    case 0x28:
                        byte[] date = Bytes(Byte());
                        return date.Length == 0 ? (object)DBNull.Value : new DateTime(1, 1, 1).AddDays(Little(date));
                    case 0x29:
                    case 0x2A:
                        int timeScale = Byte();
                        byte[] value = Bytes(Byte());
                        if (value.Length == 0) return DBNull.Value;
                        int timeLength = type == 0x29 ? value.Length : value.Length - 3;
                        long ticks = Little(value.Take(timeLength).ToArray()) * (long)Math.Pow(10, 7 - timeScale);
                        DateTime day = type == 0x29 ? new DateTime(1900, 1, 1) : new DateTime(1, 1, 1).AddDays(Little(value.Skip(timeLength).ToArray()));
                        return day.AddTicks(ticks);
                    case 0xE7:
                    case 0xEF:
                    case 0xA7:
                    case 0xAF:
                    case 0xA5:
                    case 0xAD:
                        int maxLength = UInt16();
                        bool text = type != 0xA5 && type != 0xAD;
                        if (text) Bytes(5);
                        byte[] content = maxLength == 0xFFFF ? Plp() : Counted(UInt16(), 0xFFFF);
                        return Decode(type, content);
                    case 0x63:
                    case 0x23:
                        Int32();
                        Bytes(5);
                        return Decode(type, Counted(Int32(), -1));
                    default:
                        throw new SqlError(8009, "The parameter type " + type + " is not supported.");
                }
            }

            private byte[] Counted(int length, int nullLength)
            {
                return length == nullLength ? null : Bytes(length);
            }

            private byte[] Plp()
            {
                ulong total = BitConverter.ToUInt64(Bytes(8), 0);
                if (total == ulong.MaxValue) return null;
                MemoryStream m = new MemoryStream();
                int chunk;
                while ((chunk = Int32()) != 0) m.Write(Bytes(chunk), 0, chunk);
                return m.ToArray();
            }

            private static object Decode(byte type, byte[] content)
            {
                if (content == null) return DBNull.Value;
                if (type == 0xA5 || type == 0xAD) return content;
                return type == 0xE7 || type == 0xEF || type == 0x63 ? Encoding.Unicode.GetString(content) : Encoding.Latin1.GetString(content);
            }

            private static object FixedValue(byte type, byte[] b)
            {
                if (b.Length == 0) return DBNull.Value;
                switch (type)
                {
                    case 0x68: return b[0] != 0;
                    case 0x6D: return b.Length == 4 ? BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
                    case 0x6E: return (b.Length == 4 ? BitConverter.ToInt32(b, 0) : ((long)BitConverter.ToInt32(b, 0) << 32) | BitConverter.ToUInt32(b, 4)) / 10000m;
                    case 0x6F: return DateTimeValue(b);
                    case 0x24: return new Guid(b);
                    default: return b.Length == 1 ? b[0] : Little(b);
                }
            }

            private static DateTime DateTimeValue(byte[] b)
            {
                DateTime origin = new DateTime(1900, 1, 1);
                if (b.Length == 4) return origin.AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2));
                return origin.AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) / 0.3));
            }
        }

        /// <summary>Builds the tokens of a reply.</summary>
        private sealed class Tokens
        {
            private readonly MemoryStream m = new MemoryStream();
            private readonly BinaryWriter w;

            public Tokens()
            {
                w = new BinaryWriter(m, Encoding.Unicode);
            }

            public byte[] ToArray() { w.Flush(); return m.ToArray(); }

            private void BVarChar(string s) { w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

            public void EnvChange(byte type, string newValue, string oldValue)
            {
                w.Write((byte)0xE3);
                w.Write((ushort)(3 + 2 * (newValue.Length + oldValue.Length)));
                w.Write(type);
                BVarChar(newValue);
                BVarChar(oldValue);
            }

            public void EnvChangeBytes(byte type, byte[] newValue, byte[] oldValue)
            {
                w.Write((byte)0xE3);
                w.Write((ushort)(3 + newValue.Length + oldValue.Length));
                w.Write(type);
                w.Write((byte)newValue.Length);
                w.Write(newValue);
                w.Write((byte)oldValue.Length);
                w.Write(oldValue);
            }

            public void LoginAck(string program)
            {
                w.Write((byte)0xAD);
                w.Write((ushort)(10 + 2 * program.Length));
                w.Write((byte)1);
                w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                BVarChar(program);
                w.Write(new byte[] { 16, 0, 0x0F, 0xA0 });
            }

            public void Done(byte token, ushort status, ushort command, long count)
            {
                w.Write(token);
                w.Write(status);
                w.Write(command);
                w.Write(count);
            }

            public void ReturnStatus(int value)
            {
                w.Write((byte)0x79);
                w.Write(value);
            }

            public void Error(int number, string message)
            {
                const string server = "SqlServerStandIn";
                w.Write((byte)0xAA);
                w.Write((ushort)(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * server.Length + 1 + 4));
                w.Write(number);
                // State 1 and class 16 are fixed here, and the line number written last is always
                // 1, where SQL Server reports the real values of each error.
                w.Write((byte)1);
                w.Write((byte)16);
                w.Write((ushort)message.Length);
                w.Write(Encoding.Unicode.GetBytes(message));
                BVarChar(server);
                BVarChar(string.Empty);
                w.Write(1);
            }

            /// <summary>COLMETADATA and a ROW for each row.</summary>
            public void Table(Result result)
            {
                bool[] plp = result.Columns.Select((c, i) => c.Kind == Kind.NVarChar && result.Rows.Any(r => r[i] is string s && s.Length > 4000)).ToArray();
                w.Write((byte)0x81);
                w.Write((ushort)result.Columns.Count);
                for (int i = 0; i < result.Columns.Count; i++)
                {
                    Column column = result.Columns[i];
                    w.Write(0);
                    // Every column is flagged nullable and all text is described as nvarchar, with
                    // nvarchar(max) chosen only when a value is longer than 4000 characters, where
                    // SQL Server describes each column as it is declared.
                    w.Write((ushort)0x0001);
                    switch (column.Kind)
                    {
                        case Kind.Int: w.Write(new byte[] { 0x26, 4 }); break;
                        case Kind.BigInt: w.Write(new byte[] { 0x26, 8 }); break;
                        case Kind.Bit: w.Write(new byte[] { 0x68, 1 }); break;
                        case Kind.Float: w.Write(new byte[] { 0x6D, 8 }); break;
                        case Kind.Decimal: w.Write(new byte[] { 0x6A, 17, 38, column.Scale }); break;
                        case Kind.DateTime: w.Write(new byte[] { 0x6F, 8 }); break;
                        default:
                            w.Write((byte)0xE7);
                            w.Write((ushort)(plp[i] ? 0xFFFF : 8000));
                            w.Write(Collation);
                            break;
                    }
                    BVarChar(column.Name);
                }
                foreach (object[] row in result.Rows)
                {
                    w.Write((byte)0xD1);
                    for (int i = 0; i < row.Length; i++) Value(result.Columns[i], row[i], plp[i]);
                }
            }

            private void Value(Column column, object value, bool plp)
            {
                if (value == DBNull.Value)
                {
                    if (column.Kind != Kind.NVarChar) w.Write((byte)0);
                    else if (plp) w.Write(ulong.MaxValue);
                    else w.Write((ushort)0xFFFF);
                    return;
                }
                switch (column.Kind)
                {
                    case Kind.Int: w.Write((byte)4); w.Write((int)value); break;
                    case Kind.BigInt: w.Write((byte)8); w.Write((long)value); break;
                    case Kind.Bit: w.Write((byte)1); w.Write((byte)((bool)value ? 1 : 0)); break;
                    case Kind.Float: w.Write((byte)8); w.Write((double)value); break;
                    case Kind.Decimal:
                        decimal number = (decimal)value;
                        byte[] magnitude = new BigInteger(Math.Abs(number) * (decimal)Math.Pow(10, column.Scale)).ToByteArray();
                        w.Write((byte)17);
                        w.Write((byte)(number >= 0 ? 1 : 0));
                        w.Write(magnitude.Concat(new byte[16]).Take(16).ToArray());
                        break;
                    case Kind.DateTime:
                        DateTime date = (DateTime)value;
                        w.Write((byte)8);
                        w.Write((int)(date.Date - new DateTime(1900, 1, 1)).TotalDays);
                        w.Write((uint)Math.Min(25919999, Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3)));
                        break;
                    default:
                        byte[] text = Encoding.Unicode.GetBytes((string)value);
                        if (plp)
                        {
                            w.Write((ulong)text.Length);
                            if (text.Length > 0)
                            {
                                w.Write(text.Length);
                                w.Write(text);
                            }
                            w.Write(0);
                        }
                        else
                        {
                            w.Write((ushort)text.Length);
                            w.Write(text);
                        }
                        break;
                }
            }
        }
    }
}

// A stand-in for SQL Server, for running and testing RssOrm on machines that have none. It is not a
// database server: it speaks just enough of SQL Server's wire protocol (TDS 7.4) for
// System.Data.SqlClient to log in and run plain batches and parameterised commands (sp_executesql),
// and hands every statement to one in-memory SQLite database. It checks no password and offers no TLS.
// Usage: SqlServer PORT [SCRIPT.sql ...]  (the scripts run at start, in order)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    public class Program
    {
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        readonly SqliteConnection database = new SqliteConnection("Data Source=:memory:");

        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]), args.Skip(1).ToArray());
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts a server with a database of its own on 127.0.0.1 at the port (0 takes a free one),
        /// after running the scripts, and returns the port it listens on.
        /// </summary>
        public static int Start(int port, params string[] scripts)
        {
            var server = new Program();
            server.database.Open();
            foreach (var script in scripts)
                server.Execute(File.ReadAllText(script), new List<(string, object)>());
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + port);
            new Thread(() =>
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    new Thread(() => server.Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return port;
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    while (true)
                    {
                        byte type;
                        var message = ReadMessage(stream, out type);
                        if (type == 0x12)
                            Send(stream, new byte[] { 0x01, 0x00, 0x06, 0x00, 0x01, 0xFF, 0x02 });
                        else if (type == 0x10)
                            Send(stream, LoginReply());
                        else if (type == 0x01)
                        {
                            int headers = BitConverter.ToInt32(message, 0);
                            Send(stream, Execute(Encoding.Unicode.GetString(message, headers, message.Length - headers), new List<(string, object)>()));
                        }
                        else if (type == 0x03)
                        {
                            var parameters = ReadRpcParameters(message);
                            Send(stream, Execute((string)parameters[0].Item2, parameters.Skip(2).ToList()));
                        }
                    }
                }
                catch (Exception)
                {
                    // The client closed the connection, or sent what the stand-in does not read.
                }
            }
        }

        /// <summary>
        /// Joins the packets of one message; the 8-byte header holds the type, the status (bit 0x01
        /// on the last packet) and the big-endian length.
        /// </summary>
        static byte[] ReadMessage(Stream stream, out byte type)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            do
            {
                stream.ReadExactly(header);
                var body = new byte[(header[2] << 8 | header[3]) - 8];
                stream.ReadExactly(body);
                message.Write(body);
            } while ((header[1] & 0x01) == 0);
            type = header[0];
            return message.ToArray();
        }

        static void Send(Stream stream, byte[] payload)
        {
            int offset = 0;
            byte packetID = 1;
            do
            {
                int length = Math.Min(4088, payload.Length - offset);
                bool last = offset + length == payload.Length;
                stream.Write(new byte[] { 0x04, (byte)(last ? 0x01 : 0x00), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetID++, 0 });
                stream.Write(payload, offset, length);
                offset += length;
            } while (offset < payload.Length);
        }

        static byte[] LoginReply()
        {
            var reply = new MemoryStream();
            var writer = new BinaryWriter(reply);
            writer.Write((byte)0xE3); // ENVCHANGE: the SQL collation
            writer.Write((ushort)8);
            writer.Write((byte)7);
            writer.Write((byte)5);
            writer.Write(Collation);
            writer.Write((byte)0);
            var name = Encoding.Unicode.GetBytes("SqlServer stand-in");
            writer.Write((byte)0xAD); // LOGINACK
            writer.Write((ushort)(1 + 4 + 1 + name.Length + 4));
            writer.Write((byte)1);
            writer.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            writer.Write((byte)(name.Length / 2));
            writer.Write(name);
            writer.Write(new byte[] { 16, 0, 0, 0 });
            WriteDone(writer, 0, 0);
            return reply.ToArray();
        }

        /// <summary>
        /// Reads the parameters of an sp_executesql RPC: the statement, its declarations, then the
        /// values, each with its name.
        /// </summary>
        static List<(string, object)> ReadRpcParameters(byte[] message)
        {
            int p = BitConverter.ToInt32(message, 0);
            int nameLength = BitConverter.ToUInt16(message, p);
            p += nameLength == 0xFFFF ? 4 : 2 + nameLength * 2;
            p += 2; // option flags
            var parameters = new List<(string, object)>();
            while (p < message.Length)
            {
                int length = message[p++];
                string name = Encoding.Unicode.GetString(message, p, length * 2);
                p += length * 2 + 1; // the name, then the status flags
                byte type = message[p++];
                object value = null;
                if (type == 0x26) // INTN: maximum length, length, value
                {
                    length = message[p + 1];
                    p += 2;
                    if (length > 0)
                        value = length == 1 ? message[p] : length == 2 ? BitConverter.ToInt16(message, p)
                            : length == 4 ? BitConverter.ToInt32(message, p) : (object)BitConverter.ToInt64(message, p);
                    p += length;
                }
                else if (type == 0xE7 && BitConverter.ToUInt16(message, p) != 0xFFFF) // NVARCHAR
                {
                    length = BitConverter.ToUInt16(message, p + 7);
                    p += 9;
                    if (length != 0xFFFF)
                        value = Encoding.Unicode.GetString(message, p, length);
                    p += length == 0xFFFF ? 0 : length;
                }
                else if (type == 0xE7) // NVARCHAR(MAX): a total length, then chunks up to one of length 0
                {
                    bool isNull = BitConverter.ToInt64(message, p + 7) == -1;
                    var text = new StringBuilder();
                    for (p += 15; !isNull && (length = BitConverter.ToInt32(message, p)) > 0; p += length)
                        text.Append(Encoding.Unicode.GetString(message, p += 4, length));
                    p += isNull ? 0 : 4;
                    value = isNull ? null : text.ToString();
                }
                else if (type == 0x63) // NTEXT
                {
                    length = BitConverter.ToInt32(message, p + 9);
                    p += 13;
                    if (length != -1)
                        value = Encoding.Unicode.GetString(message, p, length);
                    p += Math.Max(length, 0);
                }
                else
                    throw new NotSupportedException("parameter type 0x" + type.ToString("X2"));
                parameters.Add((name, value));
            }
            return parameters;
        }

        /// <summary>
        /// Runs one batch on the database and returns the reply: the rows, if any, and the count in
        /// the last DONE; or the error as an ERROR token.
        /// </summary>
        byte[] Execute(string sql, List<(string, object)> parameters)
        {
            var reply = new MemoryStream();
            var writer = new BinaryWriter(reply);
            lock (database)
            {
                try
                {
                    using var command = database.CreateCommand();
                    command.CommandText = sql.Replace("int IDENTITY(1,1)", "INTEGER");
                    foreach (var (name, value) in parameters)
                        command.Parameters.AddWithValue(name, value ?? DBNull.Value);
                    using var reader = command.ExecuteReader();
                    long count = reader.RecordsAffected;
                    if (reader.FieldCount > 0)
                    {
                        var isInt = new bool[reader.FieldCount];
                        writer.Write((byte)0x81); // COLMETADATA
                        writer.Write((ushort)reader.FieldCount);
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            isInt[i] = reader.GetDataTypeName(i).ToUpperInvariant().Contains("INT");
                            writer.Write(0u);
                            writer.Write((ushort)0x0001); // nullable
                            writer.Write(isInt[i] ? new byte[] { 0x26, 4 } : new byte[] { 0xE7, 0x40, 0x1F });
                            if (!isInt[i])
                                writer.Write(Collation);
                            writer.Write((byte)reader.GetName(i).Length);
                            writer.Write(Encoding.Unicode.GetBytes(reader.GetName(i)));
                        }
                        for (count = 0; reader.Read(); count++)
                        {
                            writer.Write((byte)0xD1); // ROW
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                if (isInt[i] && reader.IsDBNull(i))
                                    writer.Write((byte)0);
                                else if (isInt[i])
                                {
                                    writer.Write((byte)4);
                                    writer.Write(reader.GetInt32(i));
                                }
                                else if (reader.IsDBNull(i))
                                    writer.Write((ushort)0xFFFF);
                                else
                                {
                                    var text = Encoding.Unicode.GetBytes(reader.GetString(i));
                                    writer.Write((ushort)text.Length);
                                    writer.Write(text);
                                }
                            }
                        }
                    }
                    Console.WriteLine("{0}  -- {1} row(s)", sql.Trim(), count);
                    WriteDone(writer, 0x10, count);
                }
                catch (Exception e)
                {
                    Console.WriteLine("{0}  -- error: {1}", sql.Trim(), e.Message);
                    reply.SetLength(0);
                    var text = Encoding.Unicode.GetBytes(e.Message);
                    writer.Write((byte)0xAA); // ERROR
                    writer.Write((ushort)(4 + 1 + 1 + 2 + text.Length + 1 + 1 + 4));
                    writer.Write(50000);
                    writer.Write((byte)1); // state
                    writer.Write((byte)16); // class: an error in the statement
                    writer.Write((ushort)(text.Length / 2));
                    writer.Write(text);
                    writer.Write((ushort)0); // no server name, no procedure name
                    writer.Write(1); // line number
                    WriteDone(writer, 0x02, 0);
                }
            }
            return reply.ToArray();
        }

        static void WriteDone(BinaryWriter writer, ushort status, long count)
        {
            writer.Write((byte)0xFD);
            writer.Write(status);
            writer.Write((ushort)0);
            writer.Write(count);
        }
    }
}

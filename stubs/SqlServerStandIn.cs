// Stand-in for SQL Server: a small TDS 7.4 server on 127.0.0.1 that hands the SQL to SQLite
// (Mono.Data.Sqlite). SQL batches run as given; an RPC call runs the body of the procedure that
// the schema scripts created, with the call's parameters bound. No TLS, MARS, transactions or
// cursors: only what the project's calls use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

namespace Stubs
{
    class ResultSet
    {
        public List<string> Columns = new List<string>();
        public List<object[]> Rows = new List<object[]>();
    }

    /// <summary>
    /// The SQLite database behind the stand-ins, and the procedures that the scripts created.
    /// </summary>
    static class Database
    {
        static SqliteConnection connection;
        static readonly Dictionary<string, string> procedures = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Starts a new database in the file and runs the scripts, batch by batch (split on GO).
        /// A CREATE PROCEDURE keeps its body, the text after AS, to run on each call.
        /// </summary>
        public static void Open(string file, IEnumerable<string> scripts)
        {
            File.Delete(file);
            connection = new SqliteConnection("Data Source=" + file);
            connection.Open();
            int count;
            foreach (string script in scripts)
                foreach (string batch in Regex.Split(File.ReadAllText(script), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    Match procedure = Regex.Match(batch, @"\bCREATE\s+PROC(?:EDURE)?\s+(\w+).*?\bAS\b(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                    if (procedure.Success)
                        procedures[procedure.Groups[1].Value] = procedure.Groups[2].Value;
                    else if (batch.Trim().Length > 0)
                        Run(batch, null, out count);
                }
        }

        public static List<ResultSet> Run(string sql, IDictionary<string, object> parameters, out int recordsAffected)
        {
            lock (connection)
                using (SqliteCommand command = new SqliteCommand(sql, connection))
                {
                    if (parameters != null)
                        foreach (var parameter in parameters)
                            command.Parameters.AddWithValue(parameter.Key, parameter.Value);
                    List<ResultSet> sets = new List<ResultSet>();
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        do
                        {
                            if (reader.FieldCount == 0) continue;
                            ResultSet set = new ResultSet();
                            for (int i = 0; i < reader.FieldCount; i++) set.Columns.Add(reader.GetName(i));
                            while (reader.Read())
                            {
                                object[] row = new object[reader.FieldCount];
                                reader.GetValues(row);
                                set.Rows.Add(row);
                            }
                            sets.Add(set);
                        } while (reader.NextResult());
                        recordsAffected = Math.Max(reader.RecordsAffected, 0);
                    }
                    return sets;
                }
        }

        public static List<ResultSet> RunProcedure(string name, IDictionary<string, object> parameters, out int recordsAffected)
        {
            string body;
            if (!procedures.TryGetValue(name, out body))
                throw new Exception("Could not find stored procedure '" + name + "'.");
            return Run(body, parameters, out recordsAffected);
        }
    }

    static class SqlServerStandIn
    {
        /// <summary>
        /// Latin1_General, case-insensitive: the collation that varchar parameters are encoded in.
        /// </summary>
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        public static void Start(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    byte type;
                    byte[] message;
                    while ((message = ReadMessage(stream, out type)) != null)
                        Send(stream, Answer(type, message));
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// Joins the packets of one message; null when the client has closed the connection.
        /// </summary>
        static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!ReadExactly(stream, header)) return null;
                type = header[0];
                byte[] payload = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadExactly(stream, payload)) return null;
                message.Write(payload, 0, payload.Length);
            } while ((header[1] & 1) == 0);
            return message.ToArray();
        }

        static bool ReadExactly(Stream stream, byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
                if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0) return false;
            return true;
        }

        /// <summary>
        /// Sends a reply as tabular result packets of at most 4096 bytes.
        /// </summary>
        static void Send(Stream stream, byte[] payload)
        {
            int offset = 0;
            byte id = 1;
            do
            {
                int n = Math.Min(4096 - 8, payload.Length - offset);
                byte last = (byte)(offset + n == payload.Length ? 1 : 0);
                stream.Write(new byte[] { 4, last, (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, id++, 0 }, 0, 8);
                stream.Write(payload, offset, n);
                offset += n;
            } while (offset < payload.Length);
        }

        static byte[] Answer(byte type, byte[] message)
        {
            MemoryStream reply = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(reply);
            if (type == 0x12) PreLogin(writer);
            else if (type == 0x10) Login(writer);
            else if (type == 0x01 || type == 0x03)
            {
                byte done = type == 0x01 ? (byte)0xFD : (byte)0xFE;
                try
                {
                    int count;
                    List<ResultSet> sets = type == 0x01 ? Batch(message, out count) : Rpc(message, out count);
                    foreach (ResultSet set in sets) Results(writer, set, done == 0xFD ? (byte)0xFD : (byte)0xFF);
                    if (done == 0xFE)
                    {
                        // The return status is written as 0 for every RPC, while SQL Server sends
                        // the value the procedure returned.
                        writer.Write((byte)0x79);
                        writer.Write(0);
                    }
                    Done(writer, done, 0x10, count);
                }
                catch (Exception e)
                {
                    reply.SetLength(0);
                    Error(writer, e.Message, done);
                }
            }
            else Done(writer, 0xFD, 0, 0);
            writer.Flush();
            return reply.ToArray();
        }

        /// <summary>
        /// VERSION, ENCRYPTION = NOT_SUP (TLS stays off), INSTOPT and MARS off.
        /// </summary>
        static void PreLogin(BinaryWriter w)
        {
            byte[] tokens = { 0, 1, 2, 4 };
            byte[][] values = { new byte[] { 16, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
            int offset = tokens.Length * 5 + 1;
            for (int i = 0; i < tokens.Length; i++)
            {
                w.Write(new byte[] { tokens[i], (byte)(offset >> 8), (byte)offset, 0, (byte)values[i].Length });
                offset += values[i].Length;
            }
            w.Write((byte)0xFF);
            foreach (byte[] value in values) w.Write(value);
        }

        /// <summary>
        /// Any login is accepted: the collation, then LOGINACK for TDS 7.4.
        /// </summary>
        static void Login(BinaryWriter w)
        {
            // The first ENVCHANGE, type 7, hands the client this collation no matter what the
            // login asked for.
            w.Write((byte)0xE3);
            w.Write((ushort)8);
            w.Write(new byte[] { 7, 5 });
            w.Write(Collation);
            w.Write((byte)0);
            string name = "Stand-in";
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + 1 + name.Length * 2 + 4));
            w.Write(new byte[] { 1, 0x74, 0, 0, 4 });
            BVarchar(w, name);
            w.Write(new byte[] { 16, 0, 0, 0 });
            Done(w, 0xFD, 0, 0);
        }

        static List<ResultSet> Batch(byte[] message, out int count)
        {
            int start = BitConverter.ToInt32(message, 0);
            return Database.Run(Encoding.Unicode.GetString(message, start, message.Length - start), null, out count);
        }

        /// <summary>
        /// A call by procedure name. Output parameters are accepted and get no value back.
        /// </summary>
        static List<ResultSet> Rpc(byte[] message, out int count)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(message));
            r.BaseStream.Position = r.ReadInt32();
            string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadUInt16() * 2));
            r.ReadUInt16();
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            while (r.BaseStream.Position < message.Length)
            {
                string parameter = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                r.ReadByte();
                parameters[parameter] = ReadValue(r);
            }
            return Database.RunProcedure(name, parameters, out count);
        }

        /// <summary>
        /// int (INTN) and varchar, nvarchar, char or nchar, of a set length or MAX.
        /// </summary>
        static object ReadValue(BinaryReader r)
        {
            byte type = r.ReadByte();
            if (type == 0x26)
            {
                r.ReadByte();
                byte length = r.ReadByte();
                if (length == 0) return DBNull.Value;
                byte[] value = new byte[8];
                r.Read(value, 0, length);
                return BitConverter.ToInt64(value, 0);
            }
            // Any other parameter type, such as datetime, bit or decimal, fails the whole call
            // here, where SQL Server would accept it.
            if (type != 0xA7 && type != 0xAF && type != 0xE7 && type != 0xEF)
                throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not supported.");
            ushort max = r.ReadUInt16();
            // These five bytes are the parameter's collation and are skipped, so varchar data is
            // always read as code page 1252, whereas SQL Server decodes it by the collation given.
            r.ReadBytes(5);
            byte[] data;
            if (max == 0xFFFF)
            {
                if (r.ReadInt64() == -1) return DBNull.Value;
                MemoryStream chunks = new MemoryStream();
                for (int n; (n = r.ReadInt32()) > 0; ) chunks.Write(r.ReadBytes(n), 0, n);
                data = chunks.ToArray();
            }
            else
            {
                ushort length = r.ReadUInt16();
                if (length == 0xFFFF) return DBNull.Value;
                data = r.ReadBytes(length);
            }
            return (type >= 0xE7 ? Encoding.Unicode : Encoding.GetEncoding(1252)).GetString(data);
        }

        /// <summary>
        /// A column whose values are all integers goes as bigint, any other as nvarchar(max).
        /// </summary>
        static void Results(BinaryWriter w, ResultSet set, byte done)
        {
            // SQL Server describes each column by its declared type. Here the type comes from the
            // values alone, so a column with no rows or only nulls goes as nvarchar(max), and a
            // text column always comes back as nvarchar.
            bool[] integer = new bool[set.Columns.Count];
            for (int c = 0; c < integer.Length; c++)
                integer[c] = set.Rows.Any(row => row[c] != DBNull.Value) && set.Rows.All(row => row[c] == DBNull.Value || IsInteger(row[c]));
            w.Write((byte)0x81);
            w.Write((ushort)integer.Length);
            for (int c = 0; c < integer.Length; c++)
            {
                w.Write(0);
                w.Write((ushort)1);
                if (integer[c]) w.Write(new byte[] { 0x26, 8 });
                else
                {
                    w.Write((byte)0xE7);
                    w.Write((ushort)0xFFFF);
                    w.Write(Collation);
                }
                BVarchar(w, set.Columns[c]);
            }
            foreach (object[] row in set.Rows)
            {
                w.Write((byte)0xD1);
                for (int c = 0; c < integer.Length; c++)
                {
                    if (integer[c])
                    {
                        w.Write((byte)(row[c] == DBNull.Value ? 0 : 8));
                        if (row[c] != DBNull.Value) w.Write(Convert.ToInt64(row[c]));
                    }
                    else if (row[c] == DBNull.Value) w.Write(-1L);
                    else
                    {
                        byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(row[c]));
                        w.Write((long)text.Length);
                        if (text.Length > 0)
                        {
                            w.Write(text.Length);
                            w.Write(text);
                        }
                        w.Write(0);
                    }
                }
            }
            Done(w, done, 0x11, set.Rows.Count);
        }

        static bool IsInteger(object value)
        {
            return value is long || value is int || value is short || value is byte;
        }

        static void Error(BinaryWriter w, string text, byte done)
        {
            string server = "Stand-in";
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + text.Length * 2 + 1 + server.Length * 2 + 1 + 4));
            w.Write(50000);
            w.Write(new byte[] { 1, 16 });
            w.Write((ushort)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
            BVarchar(w, server);
            w.Write((byte)0);
            w.Write(1);
            Done(w, done, 2, 0);
        }

        static void Done(BinaryWriter w, byte token, ushort status, long count)
        {
            w.Write(token);
            w.Write(status);
            w.Write((ushort)0);
            w.Write(count);
        }

        static void BVarchar(BinaryWriter w, string text)
        {
            w.Write((byte)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
        }
    }
}

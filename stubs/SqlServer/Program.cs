// A stand-in for Microsoft SQL Server, which can't be had on this machine. It listens on 127.0.0.1,
// speaks the part of TDS 7.4 that SqlClient and LINQ to SQL use, rewrites their T-SQL for PostgreSQL
// and hands every statement on to PostgreSQL (through Npgsql), which does the real work.
// Usage: dotnet SqlServer.dll PORT POSTGRES-CONNECTION-STRING
//        (or the environment variables SQLSERVER_PORT and SQLSERVER_POSTGRES).
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Npgsql;
using NpgsqlTypes;

namespace SqlServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = int.Parse(args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("SQLSERVER_PORT"));
            var postgres = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("SQLSERVER_POSTGRES");
            // Listens only on the loopback address, so only this machine can connect; SQL Server
            // can also accept connections on other network interfaces.
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in on 127.0.0.1,{0}", port);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => new Session(client, postgres).Run()) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>
    /// One client connection: TDS requests in, PostgreSQL work, TDS replies out.
    /// </summary>
    internal sealed class Session
    {
        private const int PacketSize = 4096;
        private const ushort Select = 0xC1, Insert = 0xC3, Delete = 0xC4, Update = 0xC5;
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        // VERSION 10.50.1600, ENCRYPTION = ENCRYPT_NOT_SUP, INSTOPT, THREADID, MARS off.
        private static readonly byte[] PreLoginReply =
            { 0, 0, 26, 0, 6, 1, 0, 32, 0, 1, 2, 0, 33, 0, 1, 3, 0, 34, 0, 0, 4, 0, 34, 0, 1, 0xFF, 10, 50, 6, 0x40, 0, 0, 2, 0, 0 };

        private readonly Stream _Stream;
        private readonly NpgsqlConnection _Db;
        private readonly MemoryStream _Reply = new MemoryStream();
        private readonly BinaryWriter _Out;
        private NpgsqlTransaction _Transaction;
        private long _TransactionId;

        public Session(TcpClient client, string postgres)
        {
            _Stream = client.GetStream();
            _Db = new NpgsqlConnection(postgres);
            _Out = new BinaryWriter(_Reply);
        }

        public void Run()
        {
            try
            {
                using (_Stream)
                using (_Db)
                {
                    _Db.Open();
                    byte type;
                    byte[] message;
                    while ((message = Receive(out type)) != null)
                    {
                        var reader = new BinaryReader(new MemoryStream(message));
                        if (type == 0x01 || type == 0x03 || type == 0x0E)
                            reader.ReadBytes(reader.ReadInt32() - 4); // ALL_HEADERS
                        switch (type)
                        {
                            // The same fixed pre-login reply goes back whatever options the client
                            // sent; SQL Server builds its reply from the client's pre-login
                            // options, including the encryption it asks for.
                            case 0x12: _Out.Write(PreLoginReply); break;
                            // Any user name and password are accepted without a check; SQL Server
                            // answers a failed login with an error instead of a LOGINACK. The
                            // database the client names is only echoed back in an ENVCHANGE token,
                            // and all work runs in whatever database the PostgreSQL connection
                            // string names.
                            case 0x10: Login(message); break;
                            case 0x01: Batch(Encoding.Unicode.GetString(reader.ReadBytes(message.Length))); break;
                            case 0x03: Rpc(reader); break;
                            case 0x0E: Transaction(reader); break;
                            case 0x06: Done(0xFD, 0x20, 0, 0); break;
                        }
                        Send();
                    }
                }
            }
            catch (Exception e)
            {
                // The client went away, or sent what this stand-in does not handle.
                Console.WriteLine("Session ended: " + e.Message);
            }
        }

        private byte[] Receive(out byte type)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            type = 0;
            do
            {
                if (!ReadAll(header)) return null;
                type = header[0];
                var body = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadAll(body)) return null;
                message.Write(body, 0, body.Length);
            } while ((header[1] & 1) == 0);
            return message.ToArray();
        }

        private bool ReadAll(byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
                if ((n = _Stream.Read(buffer, read, buffer.Length - read)) == 0) return false;
            return true;
        }

        private void Send()
        {
            var data = _Reply.ToArray();
            for (int offset = 0, id = 1; ; offset += PacketSize - 8, id++)
            {
                var length = Math.Min(PacketSize - 8, data.Length - offset);
                var last = offset + length >= data.Length;
                _Stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, (byte)id, 0 }, 0, 8);
                _Stream.Write(data, offset, length);
                if (last) break;
            }
            _Reply.SetLength(0);
        }

        private void Login(byte[] login7)
        {
            var database = Encoding.Unicode.GetString(login7, BitConverter.ToUInt16(login7, 68), BitConverter.ToUInt16(login7, 70) * 2);
            Token(0xE3, w => { w.Write((byte)1); VarChar(w, database); VarChar(w, "master"); });
            Token(0xE3, w => { w.Write((byte)2); VarChar(w, "us_english"); VarChar(w, ""); });
            Token(0xE3, w => { w.Write((byte)7); w.Write((byte)5); w.Write(Collation); w.Write((byte)0); });
            // The packet size is fixed at 4096 and reported as both the old and the new value,
            // whatever size the client asked for; SQL Server can accept the size that the client
            // requests.
            Token(0xE3, w => { w.Write((byte)4); VarChar(w, PacketSize.ToString()); VarChar(w, PacketSize.ToString()); });
            // TDS 7.4 and program version 10.50.1600, so that LINQ to SQL works in its SQL Server 2008 mode.
            Token(0xAD, w => { w.Write((byte)1); w.Write(new byte[] { 0x74, 0, 0, 4 }); VarChar(w, "Microsoft SQL Server"); w.Write(new byte[] { 10, 50, 6, 0x40 }); });
            _Out.Write(new byte[] { 0xAE, 0xFF });
            Done(0xFD, 0, 0, 0);
        }

        private void Batch(string sql)
        {
            Execute(sql, new NpgsqlParameter[0], 0xFD, 0x10);
        }

        /// <summary>
        /// An RPC to sp_executesql: the statement, its declarations, then the parameters.
        /// </summary>
        private void Rpc(BinaryReader reader)
        {
            var nameLength = reader.ReadUInt16();
            reader.ReadBytes(nameLength == 0xFFFF ? 2 : nameLength * 2);
            reader.ReadUInt16();
            var parameters = new List<NpgsqlParameter>();
            while (reader.BaseStream.Position < reader.BaseStream.Length)
                parameters.Add(ReadParameter(reader));

            // The RPC's procedure name or id is skipped, and every RPC runs as sp_executesql: the
            // first parameter is the statement and the second, the declarations, is dropped. SQL
            // Server runs the procedure that the RPC names.
            var value = Execute((string)parameters[0].Value, parameters.Skip(2).Where(p => p.Direction == ParameterDirection.Input), 0xFF, 0x11);
            _Out.Write((byte)0x79);
            _Out.Write(0);
            for (int i = 0; i < parameters.Count; i++)
            {
                if (parameters[i].Direction != ParameterDirection.Output) continue;
                _Out.Write((byte)0xAC);
                _Out.Write((ushort)i);
                VarChar(_Out, "@" + parameters[i].ParameterName.TrimStart('@'));
                _Out.Write((byte)1);
                _Out.Write(0);
                _Out.Write((ushort)0);
                // Every output parameter goes back as a nullable 4-byte INT, whatever its declared
                // type. Each one carries the same value: the called function's result, 0 after a
                // statement that returned no single value, or null after an error. SQL Server
                // returns each output parameter in its own type with its own value.
                _Out.Write(new byte[] { 0x26, 4 });
                if (value == null || value is DBNull)
                    _Out.Write((byte)0);
                else
                {
                    _Out.Write((byte)4);
                    _Out.Write(Convert.ToInt32(value));
                }
            }
            Done(0xFE, 0, 0, 0);
        }

        private static NpgsqlParameter ReadParameter(BinaryReader reader)
        {
            var name = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadByte() * 2));
            var output = (reader.ReadByte() & 1) != 0;
            var type = reader.ReadByte();
            var size = type == 0xE7 ? reader.ReadUInt16() : reader.ReadByte();
            object value = null;
            NpgsqlDbType dbType;
            switch (type)
            {
                case 0x24:
                    dbType = NpgsqlDbType.Uuid;
                    if (reader.ReadByte() > 0) value = new Guid(reader.ReadBytes(16));
                    break;
                case 0x26:
                    dbType = size == 8 ? NpgsqlDbType.Bigint : size == 4 ? NpgsqlDbType.Integer : NpgsqlDbType.Smallint;
                    var bytes = reader.ReadBytes(reader.ReadByte());
                    if (bytes.Length > 0) value = size == 8 ? BitConverter.ToInt64(bytes, 0) : size == 4 ? BitConverter.ToInt32(bytes, 0) : bytes.Length == 2 ? BitConverter.ToInt16(bytes, 0) : (short)bytes[0];
                    break;
                case 0x68:
                    dbType = NpgsqlDbType.Boolean;
                    if (reader.ReadByte() > 0) value = reader.ReadByte() != 0;
                    break;
                case 0x6F:
                    dbType = NpgsqlDbType.Timestamp;
                    if (reader.ReadByte() > 0) value = new DateTime(1900, 1, 1).AddDays(reader.ReadInt32()).AddMilliseconds(reader.ReadUInt32() / 0.3);
                    break;
                case 0xE7:
                    dbType = NpgsqlDbType.Text;
                    reader.ReadBytes(5);
                    value = size == 0xFFFF ? ReadPlp(reader) : ReadUnicode(reader, reader.ReadUInt16());
                    break;
                default:
                    throw new NotSupportedException("TDS type 0x" + type.ToString("X2"));
            }
            return new NpgsqlParameter(name, dbType) { Value = value ?? DBNull.Value, Direction = output ? ParameterDirection.Output : ParameterDirection.Input };
        }

        private static string ReadUnicode(BinaryReader reader, int length)
        {
            return length == 0xFFFF ? null : Encoding.Unicode.GetString(reader.ReadBytes(length));
        }

        private static string ReadPlp(BinaryReader reader)
        {
            if (reader.ReadUInt64() == ulong.MaxValue) return null;
            var text = new StringBuilder();
            for (uint chunk; (chunk = reader.ReadUInt32()) > 0; )
                text.Append(Encoding.Unicode.GetString(reader.ReadBytes((int)chunk)));
            return text.ToString();
        }

        /// <summary>
        /// Runs the statement on PostgreSQL and writes its results; returns the value of a called
        /// function that returns one value (the procedure's @RETURN_VALUE), else 0.
        /// </summary>
        private object Execute(string sql, IEnumerable<NpgsqlParameter> parameters, byte done, ushort status)
        {
            try
            {
                bool returnsValue;
                var command = new NpgsqlCommand(Rewrite(sql, out returnsValue), _Db, _Transaction);
                command.Parameters.AddRange(parameters.ToArray());
                using (var reader = command.ExecuteReader())
                {
                    if (returnsValue)
                    {
                        reader.Read();
                        return reader.GetValue(0);
                    }
                    var keyword = command.CommandText.Split(' ')[0];
                    var kind = keyword == "INSERT" ? Insert : keyword == "UPDATE" ? Update : keyword == "DELETE" ? Delete : Select;
                    do
                    {
                        long rows = 0;
                        if (reader.FieldCount > 0)
                        {
                            Columns(reader);
                            for (; reader.Read(); rows++) Row(reader);
                        }
                        Done(done, status, kind, kind == Select ? rows : reader.RecordsAffected);
                    } while (reader.NextResult());
                }
                return 0;
            }
            catch (Exception e)
            {
                Error(e.Message);
                Done(done, 0x02, 0, 0);
                return null;
            }
        }

        /// <summary>
        /// Rewrites the T-SQL that LINQ to SQL writes for PostgreSQL.
        /// </summary>
        private string Rewrite(string sql, out bool returnsValue)
        {
            // Only the few statement shapes below are translated, plus bracket quoting and the
            // COUNT(*) cast. All other T-SQL goes to PostgreSQL unchanged, so anything PostgreSQL
            // does not accept fails with a PostgreSQL error; SQL Server parses the full T-SQL
            // language.
            returnsValue = false;
            // DECLARE @output TABLE(...) INSERT INTO t(...) OUTPUT INSERTED.[c] INTO @output VALUES (...) SELECT ... FROM @output
            var insert = Regex.Match(sql, @"^DECLARE @output TABLE\(.*?\)\s*(INSERT INTO .*?)\s*OUTPUT (.*?) INTO @output\s*(VALUES .*?)\s*SELECT .*$", RegexOptions.Singleline);
            if (insert.Success)
                sql = insert.Groups[1].Value + " " + insert.Groups[3].Value + " RETURNING " + insert.Groups[2].Value.Replace("INSERTED.", "");
            // EXEC @RETURN_VALUE = [dbo].[X] @A = @p0, ...
            var exec = Regex.Match(sql, @"^EXEC @RETURN_VALUE = (\S+)(.*)$", RegexOptions.Singleline);
            if (exec.Success)
            {
                var name = Quote(exec.Groups[1].Value);
                var lookup = new NpgsqlCommand("SELECT proretset FROM pg_proc WHERE oid = to_regproc(@name)", _Db, _Transaction);
                lookup.Parameters.AddWithValue("name", name);
                returnsValue = !(bool)lookup.ExecuteScalar();
                sql = (returnsValue ? "SELECT " : "SELECT * FROM ") + name + "(" + Regex.Replace(exec.Groups[2].Value, @"@(\w+) = ", "\"$1\" => ").Trim() + ")";
            }
            // CONVERT(Type,expression) -> CAST(expression AS type)
            for (int start; (start = sql.IndexOf("CONVERT(", StringComparison.Ordinal)) >= 0; )
            {
                int comma = sql.IndexOf(',', start), end = comma + 1;
                for (int depth = 0; sql[end] != ')' || depth-- > 0; end++)
                    if (sql[end] == '(') depth++;
                var type = sql.Substring(start + 8, comma - start - 8);
                sql = sql.Substring(0, start) + "CAST(" + sql.Substring(comma + 1, end - comma - 1) + " AS " + Types[type.Split('(')[0].ToLowerInvariant()] + sql.Substring(end);
            }
            // SELECT TOP (n) ... -> SELECT ... LIMIT n
            var top = Regex.Match(sql, @"TOP \((.+?)\) ");
            if (top.Success)
                sql = sql.Remove(top.Index, top.Length) + " LIMIT " + top.Groups[1].Value;
            return Quote(sql).Replace("COUNT(*)", "CAST(COUNT(*) AS integer)");
        }

        private static readonly Dictionary<string, string> Types = new Dictionary<string, string>
        {
            { "bit", "boolean" }, { "int", "integer" }, { "smallint", "smallint" }, { "bigint", "bigint" }, { "uniqueidentifier", "uuid" }, { "nvarchar", "text" }
        };

        private static string Quote(string sql)
        {
            return Regex.Replace(sql, @"\[([^\]]*)\]", "\"$1\"");
        }

        /// <summary>
        /// Transaction manager requests: begin, commit, rollback.
        /// </summary>
        private void Transaction(BinaryReader reader)
        {
            var request = reader.ReadUInt16();
            var descriptor = BitConverter.GetBytes(request == 5 ? ++_TransactionId : _TransactionId);
            try
            {
                if (request == 5)
                    _Transaction = _Db.BeginTransaction();
                else if (request == 7)
                    _Transaction.Commit();
                else
                    _Transaction.Rollback();
            }
            catch (Exception e)
            {
                Error(e.Message);
            }
            if (request != 5) _Transaction = null;
            Token(0xE3, w =>
            {
                w.Write((byte)(request == 5 ? 8 : request == 7 ? 9 : 10));
                if (request != 5) w.Write((byte)0);
                w.Write((byte)8);
                w.Write(descriptor);
                if (request == 5) w.Write((byte)0);
            });
            Done(0xFD, 0, 0, 0);
        }

        /// <summary>
        /// TYPE_INFO of the column types sent as GUIDN, INTN, BITN and DATETIMN; all others go as NVARCHAR(MAX).
        /// </summary>
        private static readonly Dictionary<Type, byte[]> FixedTypes = new Dictionary<Type, byte[]>
        {
            { typeof(Guid), new byte[] { 0x24, 16 } }, { typeof(long), new byte[] { 0x26, 8 } }, { typeof(int), new byte[] { 0x26, 4 } },
            { typeof(short), new byte[] { 0x26, 2 } }, { typeof(bool), new byte[] { 0x68, 1 } }, { typeof(DateTime), new byte[] { 0x6F, 8 } }
        };

        private void Columns(NpgsqlDataReader reader)
        {
            _Out.Write((byte)0x81);
            _Out.Write((ushort)reader.FieldCount);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                _Out.Write(0);
                _Out.Write((ushort)1);
                byte[] typeInfo;
                if (FixedTypes.TryGetValue(reader.GetFieldType(i), out typeInfo))
                    _Out.Write(typeInfo);
                else
                {
                    // Column types not in FixedTypes, such as decimal or float, are announced as
                    // NVARCHAR(MAX) and sent as their ToString text; SQL Server sends each column
                    // in its own type.
                    _Out.Write(new byte[] { 0xE7, 0xFF, 0xFF });
                    _Out.Write(Collation);
                }
                VarChar(_Out, reader.GetName(i));
            }
        }

        private void Row(NpgsqlDataReader reader)
        {
            _Out.Write((byte)0xD1);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                var value = reader.GetValue(i);
                if (value is DBNull)
                {
                    if (FixedTypes.ContainsKey(reader.GetFieldType(i)))
                        _Out.Write((byte)0);
                    else
                        _Out.Write(ulong.MaxValue);
                }
                else if (value is Guid) { _Out.Write((byte)16); _Out.Write(((Guid)value).ToByteArray()); }
                else if (value is long) { _Out.Write((byte)8); _Out.Write((long)value); }
                else if (value is int) { _Out.Write((byte)4); _Out.Write((int)value); }
                else if (value is short) { _Out.Write((byte)2); _Out.Write((short)value); }
                else if (value is bool) { _Out.Write((byte)1); _Out.Write((bool)value); }
                else if (value is DateTime)
                {
                    var date = (DateTime)value;
                    _Out.Write((byte)8);
                    _Out.Write((date.Date - new DateTime(1900, 1, 1)).Days);
                    _Out.Write((uint)Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3));
                }
                else
                {
                    var bytes = Encoding.Unicode.GetBytes(value.ToString());
                    _Out.Write((ulong)bytes.Length);
                    if (bytes.Length > 0)
                    {
                        _Out.Write(bytes.Length);
                        _Out.Write(bytes);
                    }
                    _Out.Write(0);
                }
            }
        }

        private void Error(string message)
        {
            // Every error is sent with number 50000, state 1 and severity 16, carrying
            // PostgreSQL's message text; SQL Server sends its own number, state and severity for
            // each error.
            Token(0xAA, w => { w.Write(50000); w.Write((byte)1); w.Write((byte)16); w.Write((ushort)message.Length); w.Write(Encoding.Unicode.GetBytes(message)); VarChar(w, ""); VarChar(w, ""); w.Write(1); });
        }

        private void Done(byte token, ushort status, ushort command, long count)
        {
            _Out.Write(token);
            _Out.Write(status);
            _Out.Write(command);
            _Out.Write(count);
        }

        /// <summary>
        /// A token whose body follows its USHORT length.
        /// </summary>
        private void Token(byte type, Action<BinaryWriter> body)
        {
            var data = new MemoryStream();
            body(new BinaryWriter(data));
            _Out.Write(type);
            _Out.Write((ushort)data.Length);
            _Out.Write(data.ToArray());
        }

        private static void VarChar(BinaryWriter writer, string text)
        {
            writer.Write((byte)text.Length);
            writer.Write(Encoding.Unicode.GetBytes(text));
        }
    }
}

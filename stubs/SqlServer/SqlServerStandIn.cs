// A stand-in for SQL Server, for the library's tests and example only: it listens on a loopback port, speaks the
// part of TDS 7.4 that System.Data.SqlClient sends for the library's calls, and hands the SQL, as it comes, to
// SQLite on one database file that every connection shares. It translates no T-SQL: callers write SQL that SQLite
// also runs. Start: dotnet run --project stubs/SqlServer -- PORT DBFILE
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace QuasaRa.Stubs
{
    public class SqlServerStandIn
    {
        private readonly TcpListener listener;
        private readonly string database;

        public static void Main(string[] args)
        {
            SqlServerStandIn server = new SqlServerStandIn(int.Parse(args[0]), args[1]);
            Console.WriteLine("SQL Server stand-in on 127.0.0.1," + server.Port + ", database " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        public SqlServerStandIn(int port, string file)
        {
            database = new SqliteConnectionStringBuilder { DataSource = file }.ToString();
            using (SqliteConnection db = new SqliteConnection(database))
            {
                db.Open();
                new SqliteCommand("PRAGMA journal_mode=WAL", db).ExecuteNonQuery();
            }
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new Session(client, database).Serve()) { IsBackground = true }.Start();
            }
        }
    }

    internal class Session
    {
        private static readonly byte[] collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        // PRELOGIN answer: VERSION (6 bytes at 11), ENCRYPTION (1 byte at 17) = 2, not supported
        private static readonly byte[] prelogin = { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2 };
        /// <summary>
        /// Procedures live only in this process and are shared by every session. A second CREATE
        /// PROCEDURE of the same name replaces the first, whereas SQL Server keeps procedures in
        /// the database and refuses a name already taken.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> procedures = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static long lastTransaction;
        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly SqliteConnection db;
        private readonly MemoryStream reply = new MemoryStream();
        private readonly BinaryWriter output;
        private byte[] input;
        private int position;
        private long transaction;
        private string bulkTable;
        private byte packetId;

        public Session(TcpClient client, string database)
        {
            this.client = client;
            stream = client.GetStream();
            db = new SqliteConnection(database);
            output = new BinaryWriter(reply);
        }

        public void Serve()
        {
            using (client)
            using (db)
            {
                db.Open();
                try
                {
                    while (true)
                    {
                        byte type = Receive();
                        reply.SetLength(0);
                        try
                        {
                            Handle(type);
                        }
                        catch (Exception ex)
                        {
                            Error(ex.Message);
                        }
                        Send();
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private void Handle(byte type)
        {
            switch (type)
            {
                case 0x12:
                    output.Write(prelogin);
                    break;
                // Any login is accepted without checking its name or password, unlike SQL Server.
                case 0x10:
                    EnvChange(7, collation, new byte[0]);
                    byte[] name = Encoding.Unicode.GetBytes("SQL Server stand-in");
                    output.Write((byte)0xAD);
                    output.Write((ushort)(10 + name.Length));
                    output.Write(new byte[] { 1, 0x74, 0, 0, 4, (byte)(name.Length / 2) });
                    output.Write(name);
                    output.Write(new byte[] { 16, 0, 0, 0 });
                    Done(0, 0, 0);
                    break;
                case 0x01:
                    position = ReadInt();
                    Run(Text((input.Length - position) / 2), new List<KeyValuePair<string, object>>());
                    break;
                case 0x03:
                    position = ReadInt();
                    Rpc();
                    break;
                case 0x0E:
                    position = ReadInt();
                    Transaction(ReadUShort());
                    break;
                case 0x07:
                    BulkLoad();
                    break;
                default:
                    throw new NotSupportedException("The SQL Server stand-in takes no packet of type " + type + ".");
            }
        }

        private void Rpc()
        {
            int nameLength = ReadUShort();
            string name = nameLength == 0xFFFF ? "#" + ReadUShort() : Text(nameLength);
            position += 2;
            List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
            while (position < input.Length)
            {
                string parameter = Text(input[position++]);
                position++;
                parameters.Add(new KeyValuePair<string, object>(parameter, Value(TypeInfo())));
            }
            string body;
            if (name == "#10")
            {
                Run((string)parameters[0].Value, parameters.Skip(2).ToList());
            }
            else if (procedures.TryGetValue(BareName(name), out body))
            {
                Run(body, parameters);
            }
            else
            {
                throw new InvalidOperationException("Could not find stored procedure '" + name + "'.");
            }
        }

        private void Run(string sql, List<KeyValuePair<string, object>> parameters)
        {
            Match match = Regex.Match(sql, @"^\s*CREATE\s+PROC(?:EDURE)?\s+([\w\.\[\]]+).*?\bAS\b(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (match.Success)
            {
                procedures[BareName(match.Groups[1].Value)] = match.Groups[2].Value;
            }
            else if ((match = Regex.Match(sql, @"SET FMTONLY ON select \* from (.+?) SET FMTONLY OFF", RegexOptions.IgnoreCase)).Success)
            {
                BulkMetadata(match.Groups[1].Value);
            }
            else if ((match = Regex.Match(sql, @"^\s*insert bulk\s+(.+?)\s*\(", RegexOptions.IgnoreCase)).Success)
            {
                bulkTable = BareName(match.Groups[1].Value);
            }
            else
            {
                Query(sql, parameters);
                return;
            }
            Done(0, 0, 0);
        }

        private void Query(string sql, List<KeyValuePair<string, object>> parameters)
        {
            using (SqliteCommand command = new SqliteCommand(sql, db))
            {
                foreach (KeyValuePair<string, object> parameter in parameters)
                {
                    command.Parameters.AddWithValue(parameter.Key, parameter.Value);
                }
                int affected;
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount > 0)
                        {
                            List<object[]> rows = Rows(reader);
                            string[] names = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
                            Result(names, new string(Enumerable.Range(0, names.Length).Select(i => Kind(rows, i)).ToArray()), rows);
                        }
                    }
                    while (reader.NextResult());
                    affected = reader.RecordsAffected;
                }
                Done((ushort)(affected < 0 ? 0 : 0x10), 0, Math.Max(affected, 0));
            }
        }

        // SqlBulkCopy first asks for @@trancount, the destination's columns, and their collations (here none)
        private void BulkMetadata(string table)
        {
            List<object[]> columns;
            using (SqliteCommand command = new SqliteCommand("SELECT cid + 1, name, NULL, NULL, upper(type) FROM pragma_table_info(@table)", db))
            {
                command.Parameters.AddWithValue("@table", BareName(table));
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    columns = Rows(reader);
                }
            }
            if (columns.Count == 0)
            {
                throw new InvalidOperationException("Invalid object name '" + table + "'.");
            }
            Result(new[] { "" }, "i", new List<object[]> { new object[] { transaction == 0 ? 0L : 1L } });
            string kinds = new string(columns.Select(c => ((string)c[4]).Contains("INT") ? 'i' : Regex.IsMatch((string)c[4], "REAL|FLOA|DOUB|DEC|NUM") ? 'f' : 's').ToArray());
            Result(columns.Select(c => (string)c[1]).ToArray(), kinds, new List<object[]>());
            Result(new[] { "colid", "name", "tds_collation_100", "collation_name" }, "isss", columns);
        }

        // A type 7 packet: the columns and rows of a SqlBulkCopy, for the table named by the last "insert bulk"
        private void BulkLoad()
        {
            int count = input[1] | input[2] << 8;
            position = 3;
            string[] columns = new string[count];
            (byte Code, int Length, byte Scale)[] types = new (byte, int, byte)[count];
            for (int i = 0; i < count; i++)
            {
                position += 6;
                types[i] = TypeInfo();
                columns[i] = Text(input[position++]);
            }
            string sql = "INSERT INTO \"" + bulkTable + "\" (\"" + string.Join("\",\"", columns) + "\") VALUES (" + string.Join(",", columns.Select((c, i) => "@p" + i)) + ")";
            int rows = 0;
            using (SqliteCommand insert = new SqliteCommand(sql, db))
            {
                while (input[position++] == 0xD1)
                {
                    insert.Parameters.Clear();
                    for (int i = 0; i < count; i++)
                    {
                        insert.Parameters.AddWithValue("@p" + i, Value(types[i]));
                    }
                    rows += insert.ExecuteNonQuery();
                }
            }
            Done(0x10, 0, rows);
        }

        private void Transaction(int request)
        {
            if (request == 5)
            {
                new SqliteCommand("BEGIN", db).ExecuteNonQuery();
                transaction = Interlocked.Increment(ref lastTransaction);
                EnvChange(8, BitConverter.GetBytes(transaction), new byte[0]);
            }
            else
            {
                if (transaction != 0)
                {
                    new SqliteCommand(request == 7 ? "COMMIT" : "ROLLBACK", db).ExecuteNonQuery();
                }
                EnvChange((byte)(request == 7 ? 9 : 10), new byte[0], BitConverter.GetBytes(transaction));
                transaction = 0;
            }
            Done(0, 0, 0);
        }

        private static List<object[]> Rows(SqliteDataReader reader)
        {
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
            return rows;
        }

        private static char Kind(List<object[]> rows, int column)
        {
            List<object> values = rows.Select(row => row[column]).Where(value => value != DBNull.Value).ToList();
            // A column with no non-null value, or with text mixed among numbers, is sent as
            // NVARCHAR(MAX). SQL Server types a column from its declaration, not from its values.
            if (values.Count == 0 || !values.All(value => value is long || value is double))
            {
                return 's';
            }
            return values.All(value => value is long) ? 'i' : 'f';
        }

        private static string BareName(string name)
        {
            return Regex.Replace(name, @".*\.|[\[\]]", "");
        }

        // Columns go back as BIGINT ('i'), FLOAT ('f') or NVARCHAR(MAX) ('s')
        private void Result(string[] names, string kinds, List<object[]> rows)
        {
            output.Write((byte)0x81);
            output.Write((ushort)names.Length);
            for (int i = 0; i < names.Length; i++)
            {
                output.Write(0);
                output.Write((ushort)1);
                if (kinds[i] == 's')
                {
                    output.Write((byte)0xE7);
                    output.Write((ushort)0xFFFF);
                    output.Write(collation);
                }
                else
                {
                    // An INT column comes back as BIGINT, so readers get a long where SQL Server
                    // would give an int.
                    output.Write(new byte[] { (byte)(kinds[i] == 'i' ? 0x26 : 0x6D), 8 });
                }
                output.Write((byte)names[i].Length);
                output.Write(Encoding.Unicode.GetBytes(names[i]));
            }
            foreach (object[] row in rows)
            {
                output.Write((byte)0xD1);
                for (int i = 0; i < names.Length; i++)
                {
                    if (kinds[i] == 's')
                    {
                        if (row[i] == DBNull.Value)
                        {
                            output.Write(ulong.MaxValue);
                            continue;
                        }
                        byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(row[i], CultureInfo.InvariantCulture));
                        output.Write((ulong)text.Length);
                        if (text.Length > 0)
                        {
                            output.Write(text.Length);
                            output.Write(text);
                        }
                        output.Write(0);
                    }
                    else if (row[i] == DBNull.Value)
                    {
                        output.Write((byte)0);
                    }
                    else
                    {
                        output.Write((byte)8);
                        if (kinds[i] == 'i')
                        {
                            output.Write(Convert.ToInt64(row[i]));
                        }
                        else
                        {
                            output.Write(Convert.ToDouble(row[i]));
                        }
                    }
                }
            }
            Done(0x11, 0xC1, rows.Count);
        }

        private void Done(ushort status, ushort command, long count)
        {
            output.Write((byte)0xFD);
            output.Write(status);
            output.Write(command);
            output.Write(count);
        }

        private void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            output.Write((byte)0xE3);
            output.Write((ushort)(3 + newValue.Length + oldValue.Length));
            output.Write(new byte[] { type, (byte)newValue.Length });
            output.Write(newValue);
            output.Write((byte)oldValue.Length);
            output.Write(oldValue);
        }

        private void Error(string message)
        {
            output.Write((byte)0xAA);
            output.Write((ushort)(14 + message.Length * 2));
            output.Write(50000);
            output.Write(new byte[] { 1, 16 });
            output.Write((ushort)message.Length);
            output.Write(Encoding.Unicode.GetBytes(message));
            output.Write(new byte[] { 0, 0, 1, 0, 0, 0 });
            Done(2, 0, 0);
        }

        private (byte Code, int Length, byte Scale) TypeInfo()
        {
            byte code = input[position++];
            switch (code)
            {
                case 0xE7:
                    int length = ReadUShort();
                    position += 5;
                    return (code, length, 0);
                case 0x63:
                    length = ReadInt();
                    position += 5;
                    return (code, length, 0);
                case 0x6C:
                case 0x6A:
                    position += 3;
                    return (code, input[position - 3], input[position - 1]);
                case 0x26:
                case 0x6D:
                case 0x68:
                case 0x6F:
                    return (code, input[position++], 0);
                default:
                    throw new NotSupportedException("The SQL Server stand-in takes no data of type " + code + ".");
            }
        }

        private object Value((byte Code, int Length, byte Scale) type)
        {
            if (type.Code == 0xE7 || type.Code == 0x63)
            {
                bool plp = type.Code == 0xE7 && type.Length == 0xFFFF;
                long length = plp ? BitConverter.ToInt64(input, (position += 8) - 8) : type.Code == 0xE7 ? (short)ReadUShort() : ReadInt();
                if (length == -1)
                {
                    return DBNull.Value;
                }
                if (!plp)
                {
                    return Text((int)length / 2);
                }
                StringBuilder text = new StringBuilder();
                for (int chunk = ReadInt(); chunk > 0; chunk = ReadInt())
                {
                    text.Append(Text(chunk / 2));
                }
                return text.ToString();
            }
            int size = input[position++];
            int at = position;
            position += size;
            if (size == 0)
            {
                return DBNull.Value;
            }
            switch (type.Code)
            {
                case 0x26:
                    return size == 1 ? input[at] : size == 2 ? BitConverter.ToInt16(input, at) : size == 4 ? BitConverter.ToInt32(input, at) : BitConverter.ToInt64(input, at);
                case 0x6D:
                    return size == 4 ? BitConverter.ToSingle(input, at) : BitConverter.ToDouble(input, at);
                case 0x68:
                    return input[at] != 0;
                case 0x6F:
                    DateTime day = new DateTime(1900, 1, 1);
                    return size == 4 ? day.AddDays(BitConverter.ToUInt16(input, at)).AddMinutes(BitConverter.ToUInt16(input, at + 2)) : day.AddDays(BitConverter.ToInt32(input, at)).AddTicks(BitConverter.ToUInt32(input, at + 4) * 100000L / 3);
                default:
                    byte[] digits = new byte[12];
                    Array.Copy(input, at + 1, digits, 0, Math.Min(12, size - 1));
                    return new decimal(BitConverter.ToInt32(digits, 0), BitConverter.ToInt32(digits, 4), BitConverter.ToInt32(digits, 8), input[at] == 0, type.Scale);
            }
        }

        private string Text(int characters)
        {
            position += characters * 2;
            return Encoding.Unicode.GetString(input, position - characters * 2, characters * 2);
        }

        private int ReadUShort()
        {
            position += 2;
            return BitConverter.ToUInt16(input, position - 2);
        }

        private int ReadInt()
        {
            position += 4;
            return BitConverter.ToInt32(input, position - 4);
        }

        private byte Receive()
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            do
            {
                stream.ReadExactly(header, 0, 8);
                byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
                stream.ReadExactly(body, 0, body.Length);
                message.Write(body, 0, body.Length);
            }
            while ((header[1] & 0x01) == 0);
            input = message.ToArray();
            position = 0;
            return header[0];
        }

        private void Send()
        {
            byte[] data = reply.ToArray();
            int offset = 0;
            do
            {
                int size = Math.Min(4088, data.Length - offset);
                byte status = (byte)(offset + size == data.Length ? 1 : 0);
                stream.Write(new byte[] { 4, status, (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, ++packetId, 0 }, 0, 8);
                stream.Write(data, offset, size);
                offset += size;
            }
            while (offset < data.Length);
        }
    }
}

// Stand-in for Microsoft SQL Server (which can't be had here): speaks the TDS protocol on loopback to the real
// SQL Server clients (prelogin without encryption, SQL login, SQL batches and sp_executesql calls, result sets,
// errors) and runs the statements on a SQLite database file.
// Start: dotnet SqlServer.dll --port 14330 --database pos.db [--password P] [--schema file.sql ...]
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

/// <summary>
/// All connections run on one SQLite file, whatever database a login names, and every statement is
/// rewritten into SQLite's dialect before it runs; SQL Server keeps its databases apart and runs
/// T-SQL as sent.
/// </summary>
public class TdsServer : IDisposable
{
    private readonly TcpListener _listener;
    private readonly string _connectionString;
    private readonly string? _password;

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    /// <param name="password">when given, a login must bring it</param>
    public TdsServer(int port, string databaseFile, string? password, IEnumerable<string> schemaFiles)
    {
        _connectionString = new SqliteConnectionStringBuilder { DataSource = databaseFile, Pooling = false }.ToString();
        _password = password;
        using (var db = Open())
            foreach (var file in schemaFiles)
                foreach (var statement in Split(File.ReadAllText(file)))
                {
                    // A database file from an earlier start already has the tables.
                    try { Command(db, statement, []).ExecuteNonQuery(); }
                    catch (SqliteException e) when (e.Message.Contains("already exists")) { }
                }
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        _ = AcceptAsync();
    }

    public static void Main(string[] args)
    {
        string Arg(string name, string fallback) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault() ?? fallback;
        var schemas = args.Select((a, i) => (a, i)).Where(p => p.a == "--schema").Select(p => args[p.i + 1]);
        using var server = new TdsServer(int.Parse(Arg("--port", "14330")), Arg("--database", "pos.db"),
            args.Contains("--password") ? Arg("--password", "") : null, schemas);
        Console.WriteLine($"SQL Server stand-in on 127.0.0.1:{server.Port}");
        Thread.Sleep(Timeout.Infinite);
    }

    public void Dispose() => _listener.Stop();

    private SqliteConnection Open()
    {
        var connection = new SqliteConnection(_connectionString);
        connection.Open();
        return connection;
    }

    private async Task AcceptAsync()
    {
        while (true)
        {
            TcpClient client;
            try { client = await _listener.AcceptTcpClientAsync(); } catch { return; }
            _ = Task.Run(() => Serve(client));
        }
    }

    // ---------------------------------------------------------------- session

    private void Serve(TcpClient client)
    {
        using var _ = client;
        using var stream = client.GetStream();
        using var db = Open();
        var session = new Session(stream);
        try
        {
            while (session.Read() is { } message)
            {
                var reply = new Reply();
                switch (message.Type)
                {
                    // The prelogin reply always declares encryption not supported, so TLS is never
                    // set up; SQL Server negotiates encryption at this step and can encrypt the
                    // login packet or the whole connection.
                    case 0x12: PreLogin(reply); break;
                    case 0x10: if (!Login(message.Data, reply, session)) { session.Send(reply); return; } break;
                    case 0x01: Batch(db, message.Data, reply); break;
                    case 0x03: Rpc(db, message.Data, reply); break;
                    // A transaction manager request (a begin, commit or rollback sent by the
                    // client library) only gets an empty DONE and changes nothing, where SQL
                    // Server carries it out and answers with a transaction ENVCHANGE.
                    case 0x0E: reply.Done(0, 0, 0); break;
                    // An attention is only read after the request it should stop has been
                    // answered, since messages are handled one at a time; SQL Server cancels the
                    // running request before it acknowledges.
                    case 0x06: reply.Done(0x20, 0, 0); break;
                    default: return;
                }
                session.Send(reply);
            }
        }
        catch (IOException) { }
        catch (ObjectDisposedException) { }
    }

    private record Message(byte Type, byte[] Data);

    private class Session(NetworkStream stream)
    {
        public int PacketSize = 4096;

        public Message? Read()
        {
            var data = new MemoryStream();
            byte type = 0;
            var header = new byte[8];
            while (true)
            {
                if (!Fill(header)) return null;
                type = header[0];
                var payload = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
                if (!Fill(payload)) return null;
                data.Write(payload);
                if ((header[1] & 0x01) != 0) return new Message(type, data.ToArray());
            }
        }

        private bool Fill(byte[] buffer)
        {
            for (int read = 0; read < buffer.Length;)
            {
                int n = stream.Read(buffer, read, buffer.Length - read);
                if (n == 0) return false;
                read += n;
            }
            return true;
        }

        public void Send(Reply reply)
        {
            byte[] data = reply.ToArray();
            int chunk = PacketSize - 8;
            byte id = 1;
            for (int offset = 0; offset < data.Length || offset == 0; offset += chunk)
            {
                int length = Math.Min(chunk, data.Length - offset);
                var packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(offset + length >= data.Length ? 0x01 : 0x00);
                BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)packet.Length);
                packet[6] = id++;
                Array.Copy(data, offset, packet, 8, length);
                stream.Write(packet);
                if (data.Length == 0) break;
            }
        }
    }

    // ---------------------------------------------------------------- prelogin and login

    private static void PreLogin(Reply reply)
    {
        // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS (off); then the values.
        byte[] values = [16, 0, 0x03, 0xE8, 0, 0, /*enc*/ 2, /*instopt*/ 0, /*thread*/ 0, 0, 0, 0, /*mars*/ 0];
        (byte token, int offset, int length)[] options = [(0, 0, 6), (1, 6, 1), (2, 7, 1), (3, 8, 4), (4, 12, 1)];
        int start = options.Length * 5 + 1;
        foreach (var (token, offset, length) in options)
        {
            reply.Byte(token);
            reply.UShortBE((ushort)(start + offset));
            reply.UShortBE((ushort)length);
        }
        reply.Byte(0xFF);
        reply.Bytes(values);
    }

    private bool Login(byte[] data, Reply reply, Session session)
    {
        string Field(int at)
        {
            int offset = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(at)), length = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(at + 2));
            return Encoding.Unicode.GetString(data, offset, length * 2);
        }
        session.PacketSize = (int)BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(8));
        string database = Field(68);
        // The login's database is only echoed back in the ENVCHANGE: nothing switches to it, and a
        // database that does not exist doesn't fail the login with error 4060 as it does on SQL
        // Server.
        if (database == "") database = "master";
        // The user name is never checked, and when no password was given at start any login
        // succeeds; SQL Server checks both the login name and its password.
        if (_password != null)
        {
            // The login's password bytes are sent with each byte's nibbles swapped and XOR-ed with 0xA5.
            int offset = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(44)), length = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(46));
            var bytes = data.Skip(offset).Take(length * 2).Select(b => { b ^= 0xA5; return (byte)((b << 4) | (b >> 4)); }).ToArray();
            if (Encoding.Unicode.GetString(bytes) != _password)
            {
                reply.Error(18456, 14, $"Login failed for user '{Field(40)}'.");
                reply.Done(0x02, 0, 0);
                return false;
            }
        }
        reply.EnvChange(1, database, database);
        reply.EnvChangeCollation();
        reply.EnvChange(2, "us_english", "");
        reply.LoginAck();
        reply.EnvChange(4, session.PacketSize.ToString(), "4096");
        reply.Done(0, 0, 0);
        return true;
    }

    // ---------------------------------------------------------------- batches and RPC

    private static int SkipAllHeaders(byte[] data) => (int)BinaryPrimitives.ReadUInt32LittleEndian(data);

    private void Batch(SqliteConnection db, byte[] data, Reply reply)
    {
        string sql = Encoding.Unicode.GetString(data, SkipAllHeaders(data), data.Length - SkipAllHeaders(data));
        Execute(db, sql, [], reply, inProc: false);
        reply.Done(0, 0, 0);
    }

    private void Rpc(SqliteConnection db, byte[] data, Reply reply)
    {
        var reader = new Reader(data, SkipAllHeaders(data));
        ushort nameLength = reader.UShort();
        string procedure = nameLength == 0xFFFF ? (reader.UShort() == 10 ? "sp_executesql" : "?") : reader.Chars(nameLength);
        reader.UShort(); // option flags
        var parameters = new List<(string Name, object? Value)>();
        while (!reader.End)
        {
            string name = reader.Chars(reader.Byte());
            reader.Byte(); // status flags
            parameters.Add((name, reader.TypedValue()));
        }
        // Only sp_executesql runs, by name or as procedure id 10; any other procedure, including
        // the other well-known ids such as sp_prepexec, gets error 2812, where SQL Server would
        // run it.
        if (procedure != "sp_executesql")
        {
            reply.Error(2812, 16, $"Could not find stored procedure '{procedure}'.");
            reply.Done(0x02, 0, 0);
            return;
        }
        string sql = (string)parameters[0].Value!;
        var declared = ParameterNames(parameters.Count > 1 ? parameters[1].Value as string : null);
        var values = parameters.Skip(2).Select((p, i) => (p.Name != "" ? p.Name : declared[i], p.Value)).ToList();
        Execute(db, sql, values, reply, inProc: true);
        reply.Byte(0x79);
        reply.Int(0);
        reply.Token(0xFE, 0, 0, 0);
    }

    // Parameter names from an sp_executesql declaration such as "@p0 int,@p1 nvarchar(4000)".
    private static List<string> ParameterNames(string? declaration) =>
        Regex.Matches(declaration ?? "", @"@\w+").Select(m => m.Value).ToList();

    private void Execute(SqliteConnection db, string sql, List<(string Name, object? Value)> parameters, Reply reply, bool inProc)
    {
        // The batch's own variables (DECLARE @x; SELECT @x = ...) join its parameters.
        parameters = new(parameters);
        foreach (var split in Split(sql))
        {
            string statement = Regex.Replace(split, @"^\s*DECLARE\s+@\w+\s+\w+(\s*\([^)]*\))?\s*", "", RegexOptions.IgnoreCase);
            // SET statements are skipped without running, so options such as SET NOCOUNT ON or SET
            // XACT_ABORT ON change nothing here, unlike on SQL Server.
            if (statement.Length == 0 || Regex.IsMatch(statement, @"^\s*SET\s", RegexOptions.IgnoreCase)) continue;
            try
            {
                var assignment = Regex.Match(statement, @"^\s*SELECT\s+(@\w+)\s*=\s*", RegexOptions.IgnoreCase);
                if (assignment.Success)
                {
                    using var select = Command(db, "SELECT " + statement[assignment.Length..], parameters);
                    var value = select.ExecuteScalar();
                    parameters.RemoveAll(p => p.Name.Equals(assignment.Groups[1].Value, StringComparison.OrdinalIgnoreCase));
                    parameters.Add((assignment.Groups[1].Value, value is DBNull ? null : value));
                    reply.Token(inProc ? (byte)0xFF : (byte)0xFD, 0x11, 0xC1, 1);
                    continue;
                }
                using var command = Command(db, statement, parameters);
                using var rows = command.ExecuteReader();
                if (rows.FieldCount > 0)
                {
                    long count = reply.Rows(rows);
                    reply.Token(inProc ? (byte)0xFF : (byte)0xFD, 0x11, 0xC1, count);
                }
                else
                {
                    reply.Token(inProc ? (byte)0xFF : (byte)0xFD, 0x11, 0xC3, rows.RecordsAffected);
                }
            }
            catch (SqliteException e)
            {
                Console.Error.WriteLine($"{e.Message}: {statement}");
                // Every SQLite error becomes error 208 or 102 at severity 16 and ends the rest of
                // the request; SQL Server reports each error's own number and, after many run-time
                // errors, goes on with the next statement.
                reply.Error(e.Message.Contains("no such table") ? 208 : 102, 16, e.Message);
                reply.Token(inProc ? (byte)0xFF : (byte)0xFD, 0x03, 0, 0);
                return;
            }
        }
    }

    private static SqliteCommand Command(SqliteConnection db, string sql, List<(string Name, object? Value)> parameters)
    {
        // The T-SQL that SQLite writes otherwise: identity keys, (MAX) lengths, TOP n.
        sql = Regex.Replace(sql, @"\bINT\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)\s+PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"\(\s*MAX\s*\)", "", RegexOptions.IgnoreCase);
        var top = Regex.Match(sql, @"^\s*SELECT\s+TOP\s*\(?\s*(\d+)\s*\)?", RegexOptions.IgnoreCase);
        if (top.Success) sql = "SELECT " + sql[top.Length..] + " LIMIT " + top.Groups[1].Value;
        // What EF Core and the POS's own statements send: N'' literals, ISNULL, GETDATE, DATEADD(day, n, date), the
        // OUTPUT 1 that confirms an update, @@ROWCOUNT and SCOPE_IDENTITY.
        sql = Regex.Replace(sql, @"(?<![\w'])N'", "'");
        sql = Regex.Replace(sql, @"\bISNULL\s*\(", "ifnull(", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"\bGETDATE\(\)", "datetime('now', 'localtime')", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"\bDATEADD\(day,\s*(CAST\([^()]*\)|[^,()]+),\s*(datetime\('now', 'localtime'\)|[^,()]+)\)", "datetime($2, ($1) || ' days')", RegexOptions.IgnoreCase);
        var output = Regex.Match(sql, @"\s+OUTPUT\s+1\s+", RegexOptions.IgnoreCase);
        if (output.Success) sql = sql.Remove(output.Index, output.Length).Insert(output.Index, " ") + " RETURNING 1";
        sql = Regex.Replace(sql, @"@@ROWCOUNT", "changes()", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"\bSCOPE_IDENTITY\(\)", "last_insert_rowid()", RegexOptions.IgnoreCase);
        var command = db.CreateCommand();
        command.CommandText = sql;
        foreach (var (name, value) in parameters)
            if (sql.Contains(name, StringComparison.OrdinalIgnoreCase))
                command.Parameters.AddWithValue(name, value ?? DBNull.Value);
        return command;
    }

    // Statements separated by ';' or GO lines; whole-line comments dropped.
    private static IEnumerable<string> Split(string sql) =>
        Regex.Split(Regex.Replace(sql, @"^\s*--.*$", "", RegexOptions.Multiline), @";|^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase)
            .Select(s => s.Trim()).Where(s => s.Length > 0);

    // ---------------------------------------------------------------- reading RPC parameters

    private class Reader(byte[] data, int position)
    {
        public bool End => position >= data.Length;
        public byte Byte() => data[position++];
        public ushort UShort() { var v = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(position)); position += 2; return v; }
        private uint UInt() { var v = BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(position)); position += 4; return v; }
        private byte[] Take(int n) { var v = data[position..(position + n)]; position += n; return v; }
        public string Chars(int n) => Encoding.Unicode.GetString(Take(n * 2));

        public object? TypedValue()
        {
            byte type = Byte();
            switch (type)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24: // INTN BITN FLTN MONEYN DATETIMN GUID
                {
                    Byte();
                    int length = Byte();
                    if (length == 0) return null;
                    var v = Take(length);
                    return type switch
                    {
                        0x26 => length switch { 1 => v[0], 2 => BitConverter.ToInt16(v), 4 => BitConverter.ToInt32(v), _ => BitConverter.ToInt64(v) },
                        0x68 => v[0] != 0,
                        0x6D => length == 4 ? BitConverter.ToSingle(v) : BitConverter.ToDouble(v),
                        0x6E => (length == 4 ? BitConverter.ToInt32(v) : ((long)BitConverter.ToInt32(v) << 32) + BitConverter.ToUInt32(v, 4)) / 10000m,
                        0x6F => new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(v)).AddMilliseconds(BitConverter.ToUInt32(v, 4) * 10 / 3.0),
                        _ => new Guid(v).ToString(),
                    };
                }
                case 0x38: return BitConverter.ToInt32(Take(4));
                case 0x7F: return BitConverter.ToInt64(Take(8));
                case 0x6A: case 0x6C: // DECIMALN NUMERICN
                {
                    Byte(); Byte(); int scale = Byte();
                    int length = Byte();
                    if (length == 0) return null;
                    var v = Take(length);
                    var magnitude = new System.Numerics.BigInteger(v[1..], isUnsigned: true);
                    var value = (decimal)magnitude / (decimal)Math.Pow(10, scale);
                    return v[0] == 1 ? value : -value;
                }
                case 0x28: // DATEN
                {
                    int length = Byte();
                    return length == 0 ? null : new DateTime(1, 1, 1).AddDays(Take(3).Select((b, i) => b << (8 * i)).Sum()).ToString("yyyy-MM-dd");
                }
                case 0x2A: // DATETIME2N
                {
                    int scale = Byte(), length = Byte();
                    if (length == 0) return null;
                    var v = Take(length);
                    long ticks = 0;
                    for (int i = length - 4; i >= 0; i--) ticks = (ticks << 8) | v[i];
                    int days = v[^3] | v[^2] << 8 | v[^1] << 16;
                    return new DateTime(1, 1, 1).AddDays(days).AddTicks(ticks * (long)Math.Pow(10, 7 - scale)).ToString("yyyy-MM-dd HH:mm:ss.fffffff");
                }
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD: // N/VARCHAR, N/CHAR, VAR/BINARY
                {
                    ushort max = UShort();
                    bool binary = type is 0xA5 or 0xAD;
                    if (!binary) Take(5);
                    byte[]? bytes;
                    if (max == 0xFFFF)
                    {
                        ulong total = BitConverter.ToUInt64(Take(8));
                        if (total == ulong.MaxValue) return null;
                        var all = new MemoryStream();
                        for (uint chunk; (chunk = UInt()) != 0;) all.Write(Take((int)chunk));
                        bytes = all.ToArray();
                    }
                    else
                    {
                        ushort length = UShort();
                        if (length == 0xFFFF) return null;
                        bytes = Take(length);
                    }
                    if (binary) return bytes;
                    return type is 0xE7 or 0xEF ? Encoding.Unicode.GetString(bytes) : Encoding.Latin1.GetString(bytes);
                }
                case 0x63: case 0x23: case 0x22: // NTEXT TEXT IMAGE
                {
                    UInt();
                    if (type != 0x22) Take(5);
                    int length = (int)UInt();
                    if (length == -1) return null;
                    var bytes = Take(length);
                    return type == 0x63 ? Encoding.Unicode.GetString(bytes) : type == 0x23 ? Encoding.Latin1.GetString(bytes) : bytes;
                }
                default:
                    throw new NotSupportedException($"parameter type 0x{type:X2}");
            }
        }
    }

    // ---------------------------------------------------------------- writing replies

    public class Reply
    {
        private static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];
        private readonly MemoryStream _data = new();

        public byte[] ToArray() => _data.ToArray();
        public void Byte(byte b) => _data.WriteByte(b);
        public void Bytes(byte[] b) => _data.Write(b);
        public void UShort(int v) { Span<byte> s = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(s, (ushort)v); _data.Write(s); }
        public void UShortBE(ushort v) { Span<byte> s = stackalloc byte[2]; BinaryPrimitives.WriteUInt16BigEndian(s, v); _data.Write(s); }
        public void Int(int v) { Span<byte> s = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(s, v); _data.Write(s); }
        public void Long(long v) { Span<byte> s = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(s, v); _data.Write(s); }
        private void BVarChar(string s) { Byte((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        private void UsVarChar(string s) { UShort(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        public void Done(int status, int command, long rows) => Token(0xFD, status, command, rows);

        public void Token(byte token, int status, int command, long rows)
        {
            Byte(token);
            UShort(status);
            UShort(command);
            Long(rows);
        }

        public void EnvChange(byte type, string value, string old)
        {
            Byte(0xE3);
            UShort(3 + 2 * (value.Length + old.Length));
            Byte(type);
            BVarChar(value);
            BVarChar(old);
        }

        public void EnvChangeCollation()
        {
            Byte(0xE3);
            UShort(3 + Collation.Length);
            Byte(7);
            Byte((byte)Collation.Length);
            Bytes(Collation);
            Byte(0);
        }

        public void LoginAck()
        {
            const string name = "Microsoft SQL Server";
            Byte(0xAD);
            UShort(1 + 4 + 1 + name.Length * 2 + 4);
            Byte(1);
            Bytes([0x74, 0x00, 0x00, 0x04]);
            BVarChar(name);
            Bytes([16, 0, 0x03, 0xE8]);
        }

        public void Error(int number, byte severity, string message)
        {
            const string server = "standin";
            Byte(0xAA);
            UShort(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4);
            Int(number);
            Byte(1);
            Byte(severity);
            UsVarChar(message);
            BVarChar(server);
            BVarChar("");
            Int(1);
        }

        private enum Kind { Int, BigInt, SmallInt, Float, Decimal, DateTime, Bit, Text, Binary }

        // Column types come from the declared SQLite type, else from the first row's values.
        public long Rows(SqliteDataReader reader)
        {
            var table = new List<object?[]>();
            while (reader.Read())
            {
                var row = new object?[reader.FieldCount];
                for (int i = 0; i < row.Length; i++) row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                table.Add(row);
            }
            var kinds = new Kind[reader.FieldCount];
            // Text columns with a value over 4000 characters go as NTEXT.
            var ntext = Enumerable.Range(0, reader.FieldCount).Select(i => table.Any(r => r[i] is string s && s.Length > 4000)).ToArray();
            for (int i = 0; i < kinds.Length; i++)
            {
                string declared = reader.GetDataTypeName(i).ToUpperInvariant();
                object? sample = table.Select(r => r[i]).FirstOrDefault(v => v != null);
                kinds[i] = declared switch
                {
                    _ when declared.Contains("BIGINT") => Kind.BigInt,
                    _ when declared.Contains("SMALLINT") => Kind.SmallInt,
                    _ when declared.Contains("INT") => table.Any(r => r[i] is long l && (l > int.MaxValue || l < int.MinValue)) ? Kind.BigInt : Kind.Int,
                    _ when declared.Contains("BIT") || declared.Contains("BOOL") => Kind.Bit,
                    // EF Core's CASE ... THEN CAST(1 AS bit) ELSE CAST(0 AS bit) END.
                    _ when reader.GetName(i).ToUpperInvariant().Contains(" AS BIT)") => Kind.Bit,
                    _ when declared.Contains("DEC") || declared.Contains("NUM") || declared.Contains("MONEY") => Kind.Decimal,
                    _ when declared.Contains("REAL") || declared.Contains("FLOA") || declared.Contains("DOUB") => Kind.Float,
                    _ when declared.Contains("DATE") => Kind.DateTime,
                    _ when declared.Contains("CHAR") || declared.Contains("TEXT") || declared.Contains("TIME") => Kind.Text,
                    // An expression column reads as BLOB: its values tell its type.
                    _ when declared.Contains("BINARY") || (declared.Contains("BLOB") && sample is null or byte[]) => Kind.Binary,
                    _ => sample switch
                    {
                        long l when l is >= int.MinValue and <= int.MaxValue => Kind.Int,
                        long => Kind.BigInt,
                        double => Kind.Float,
                        byte[] => Kind.Binary,
                        _ => Kind.Text,
                    },
                };
            }
            Byte(0x81);
            UShort(kinds.Length);
            for (int i = 0; i < kinds.Length; i++)
            {
                Int(0);
                // Every column is flagged nullable, where SQL Server sets the flag from each
                // column's definition.
                UShort(0x09); // nullable, updatable unknown
                switch (kinds[i])
                {
                    case Kind.Int: Byte(0x26); Byte(4); break;
                    case Kind.BigInt: Byte(0x26); Byte(8); break;
                    case Kind.SmallInt: Byte(0x26); Byte(2); break;
                    // Every decimal, numeric or money column is described as decimal(38,4) and
                    // every date column as datetime2(7), whatever was declared; SQL Server
                    // describes each column with its own declared type and precision.
                    case Kind.Decimal: Byte(0x6A); Byte(17); Byte(38); Byte(4); break;
                    case Kind.DateTime: Byte(0x2A); Byte(7); break;
                    case Kind.Float: Byte(0x6D); Byte(8); break;
                    case Kind.Bit: Byte(0x68); Byte(1); break;
                    case Kind.Binary: Byte(0xA5); UShort(8000); break;
                    default:
                        // Text over 4000 characters goes out as NTEXT, whereas SQL Server sends an
                        // nvarchar(max) column as nvarchar in partially length-prefixed chunks.
                        if (ntext[i]) { Byte(0x63); Int(int.MaxValue); Bytes(Collation); Byte(0); }
                        else { Byte(0xE7); UShort(8000); Bytes(Collation); }
                        break;
                }
                // A name is at most 128 characters; a longer one is an unnamed expression's text.
                BVarChar(reader.GetName(i).Length > 128 ? "" : reader.GetName(i));
            }
            foreach (var row in table)
            {
                Byte(0xD1);
                for (int i = 0; i < row.Length; i++) Value(kinds[i], row[i], ntext[i]);
            }
            return table.Count;
        }

        private void Value(Kind kind, object? value, bool ntext)
        {
            switch (kind)
            {
                case Kind.SmallInt:
                    if (value == null) { Byte(0); return; }
                    Byte(2); Bytes(BitConverter.GetBytes((short)Convert.ToInt64(value)));
                    return;
                case Kind.Decimal:
                {
                    if (value == null) { Byte(0); return; }
                    decimal number = Math.Round(Convert.ToDecimal(value, System.Globalization.CultureInfo.InvariantCulture), 4);
                    var magnitude = new System.Numerics.BigInteger(Math.Abs(number) * 10000m).ToByteArray();
                    Byte(17); Byte((byte)(number < 0 ? 0 : 1)); Bytes(magnitude); Bytes(new byte[16 - magnitude.Length]);
                    return;
                }
                case Kind.DateTime:
                {
                    if (value == null || !DateTime.TryParse(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var date))
                    { Byte(0); return; }
                    // Time as 100 ns units since midnight (5 bytes), then days since 0001-01-01 (3 bytes).
                    Byte(8); Bytes(BitConverter.GetBytes(date.TimeOfDay.Ticks)[..5]); Bytes(BitConverter.GetBytes(date.Date.Ticks / TimeSpan.TicksPerDay)[..3]);
                    return;
                }
                case Kind.Int:
                case Kind.BigInt:
                case Kind.Float:
                case Kind.Bit:
                    if (value == null) { Byte(0); return; }
                    if (kind == Kind.Int) { Byte(4); Int((int)Convert.ToInt64(value)); }
                    else if (kind == Kind.BigInt) { Byte(8); Long(Convert.ToInt64(value)); }
                    else if (kind == Kind.Float) { Byte(8); Bytes(BitConverter.GetBytes(Convert.ToDouble(value))); }
                    else { Byte(1); Byte((byte)(Convert.ToInt64(value) != 0 ? 1 : 0)); }
                    return;
                case Kind.Binary:
                    if (value == null) { UShort(0xFFFF); return; }
                    var blob = (byte[])value;
                    UShort(blob.Length); Bytes(blob);
                    return;
                default:
                    if (ntext)
                    {
                        if (value == null) { Byte(0); return; }
                        Byte(16); Bytes(new byte[16]); Bytes(new byte[8]);
                        var big = Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)!);
                        Int(big.Length); Bytes(big);
                        return;
                    }
                    if (value == null) { UShort(0xFFFF); return; }
                    var text = Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)!);
                    UShort(text.Length); Bytes(text);
                    return;
            }
        }
    }
}

using System.Collections.Concurrent;
using System.Text;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace Tests.Net10.ScaleSync;

// The processors read their INI file from the working directory, which is process-wide.
[CollectionDefinition("working directory", DisableParallelization = true)]
public class WorkingDirectoryCollection { }

[Collection("working directory")]
public sealed class ScaleSyncTests : IDisposable
{
    private readonly SqlServerStandIn.TdsServer _sql;
    private readonly string _previousDirectory = Directory.GetCurrentDirectory();
    private readonly string _work = Directory.CreateTempSubdirectory("scalesync").FullName;
    private readonly string _files;
    private readonly string _connectionString;
    private readonly BlockingCollection<string> _log = new();

    public ScaleSyncTests()
    {
        string root = AppContext.BaseDirectory;
        _sql = new SqlServerStandIn.TdsServer(0, Path.Combine(_work, "pos.db"), "pw",
            [Path.Combine(root, "database/averyberkelregisters.sql"), Path.Combine(root, "database/zenithregisters.sql")]);
        _connectionString = $"Server=127.0.0.1,{_sql.Port};Database=pos;User Id=sa;Password=pw;Encrypt=False";
        _files = Directory.CreateDirectory(Path.Combine(_work, "files")).FullName;
        Directory.SetCurrentDirectory(_work);
    }

    public void Dispose()
    {
        Directory.SetCurrentDirectory(_previousDirectory);
        _sql.Dispose();
    }

    /// <summary>
    /// A link file as the scale tools read it: an OLE DB connection in UTF-16, encrypted with the inverse of ZSDecrypt.
    /// </summary>
    private string LinkFile(int key)
    {
        string udl = "[oledb]\r\n; Everything after this line is an OLE DB initstring\r\n" +
                     $"Provider=SQLOLEDB.1;Password=pw;User ID=sa;Initial Catalog=pos;Data Source=127.0.0.1,{_sql.Port}\r\n";
        byte[] plain = Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes(udl)).ToArray();
        var encrypted = new byte[plain.Length];
        for (int i = 0; i < plain.Length; i++)
        {
            encrypted[i] = (byte)(plain[i] ^ (key >> 8));
            key = (encrypted[i] + key) * 180234790 + 97432081;
        }
        string path = Path.Combine(_work, "pos.xdl");
        File.WriteAllBytes(path, encrypted);
        return path;
    }

    private List<string> Rows(string table)
    {
        using var connection = new SqlConnection(_connectionString);
        connection.Open();
        using var reader = new SqlCommand($"SELECT nticket, operation, vendor, plu, quantity, price, isweight FROM {table} ORDER BY nticket, operation", connection).ExecuteReader();
        var rows = new List<string>();
        while (reader.Read())
            rows.Add(string.Join(" ", Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue)));
        return rows;
    }

    private void Execute(string sql)
    {
        using var connection = new SqlConnection(_connectionString);
        connection.Open();
        new SqlCommand(sql, connection).ExecuteNonQuery();
    }

    private static async Task WaitUntil(Func<bool> done)
    {
        for (int i = 0; i < 100 && !done(); i++) await Task.Delay(100);
        Assert.True(done());
    }

    /// <summary>
    /// Drops a finished file into the watched folder at once (written beside it, then moved in).
    /// </summary>
    private void Drop(string name, string text)
    {
        string written = Path.Combine(_work, name);
        File.WriteAllText(written, text);
        File.Move(written, Path.Combine(_files, name));
    }

    /// <summary>
    /// A file that appears in the watched folder while it is still being written, as in a long copy: half of it,
    /// then the rest a second later.
    /// </summary>
    private async Task WriteSlowly(string name, string text)
    {
        string written = Path.Combine(_work, name);
        using var writer = new StreamWriter(new FileStream(written, FileMode.CreateNew, FileAccess.Write, FileShare.Read));
        await writer.WriteAsync(text[..(text.Length / 2)]);
        await writer.FlushAsync();
        File.Move(written, Path.Combine(_files, name));
        await Task.Delay(1000);
        await writer.WriteAsync(text[(text.Length / 2)..]);
    }

    private async Task Run(IHost? host, Func<Task> job)
    {
        Assert.NotNull(host);
        await host.StartAsync();
        try { await job(); }
        finally { await host.StopAsync(); }
    }

    [Fact]
    public async Task AveryBerkelFilesBecomeRowsAndMoveToTheProcessedFolder()
    {
        ZSAveryBerkelSync.Processor.Helpers.ConfigHelper.SaveConfig(new() { PathFiles = _files, PathXDL = LinkFile(170) });
        string F(string plu, string type, string price, string qty) =>
            $"61 0 0 0 0 {plu} {type} 0 0 {price} 0 {qty} 0 0 0 0 0 0 0 0 0 3";
        // With a blank line, and a trailing one.
        string ticket = string.Join("\n", "59 0 123 \"2026-12-13 10:15:00\"", F("41", "0", "349", "1250"), "", "99 unknown record", F("7", "1", "120", "2")) + "\n\n";

        await Run(ZSAveryBerkelSync.Worker.Program.CreateHost([], _log.Add), async () =>
        {
            Drop("ticket1.txt", ticket);
            await WaitUntil(() => File.Exists(Path.Combine(_files, "FicheirosProcessados", "ticket1.txt")));
            Assert.Equal(["123 0 3 41 1.25 3.49 1", "123 1 3 7 2 1.2 0"], Rows("averyberkelregisters"));

            // The same ticket imported again replaces its rows.
            Drop("ticket1.txt", ticket);
            await WaitUntil(() => !File.Exists(Path.Combine(_files, "ticket1.txt")));
            Assert.Equal(2, Rows("averyberkelregisters").Count);

            // A file still being written when it appears is imported once it is whole.
            await WriteSlowly("ticket3.txt", ticket.Replace("59 0 123", "59 0 124"));
            await WaitUntil(() => File.Exists(Path.Combine(_files, "FicheirosProcessados", "ticket3.txt")));
            Assert.Equal(2, Rows("averyberkelregisters").Count(row => row.StartsWith("124 ")));

            // A ticket whose rows the database refuses stays in the folder, to be imported again.
            Execute("DROP TABLE averyberkelregisters");
            Drop("ticket2.txt", ticket);
            await WaitUntil(() => _log.Any(line => line.StartsWith("Erro ao importar ficheiros")));
            Assert.True(File.Exists(Path.Combine(_files, "ticket2.txt")));
        });
    }

    [Fact]
    public async Task ZenithFilesBecomeRowsAndMoveToTheProcessedFolder()
    {
        ZSZenithSync.Processor.Helpers.ConfigHelper.SaveConfig(new() { PathFiles = _files, PathXDL = LinkFile(0xAA) });
        static string Line(params (int At, string Text)[] fields)
        {
            var line = new string(' ', 140).ToCharArray();
            foreach (var (at, text) in fields) text.CopyTo(0, line, at, text.Length);
            return new string(line);
        }
        string ticket = string.Join("\n",
            Line((0, "T13-12-202610:15:00"), (20, "0456"), (34, "05")),
            Line((0, "t13-12-202610:15:00"), (21, "0041"), (95, "0"), (101, "001250"), (107, "000349")),
            "x malformed line",
            Line((0, "t13-12-202610:16:00"), (21, "0007"), (95, "1"), (107, "000120"), (137, "002")));

        await Run(ZSZenithSync.Worker.Program.CreateHost([], _log.Add), async () =>
        {
            Drop("ticket.dat", ticket);
            await WaitUntil(() => File.Exists(Path.Combine(_files, "FicheirosProcessados", "ticket.dat")));
            Assert.Equal(["456 0 5 41 1.25 3.49 1", "456 1 5 7 2 1.2 0"], Rows("zenithregisters"));

            // The same ticket imported again replaces its rows.
            Drop("ticket.dat", ticket);
            await WaitUntil(() => !File.Exists(Path.Combine(_files, "ticket.dat")));
            Assert.Equal(2, Rows("zenithregisters").Count);

            // A file still being written when it appears is imported once it is whole.
            await WriteSlowly("ticket3.dat", ticket.Replace("0456", "0457"));
            await WaitUntil(() => File.Exists(Path.Combine(_files, "FicheirosProcessados", "ticket3.dat")));
            Assert.Equal(2, Rows("zenithregisters").Count(row => row.StartsWith("457 ")));

            // A ticket whose rows the database refuses stays in the folder, to be imported again.
            Execute("DROP TABLE zenithregisters");
            Drop("ticket2.dat", ticket);
            await WaitUntil(() => _log.Any(line => line.StartsWith("Erro ao importar ficheiros")));
            Assert.True(File.Exists(Path.Combine(_files, "ticket2.dat")));
        });
    }

    [Fact]
    public void AMissingIniOrLinkFileStopsTheStart()
    {
        Assert.Null(ZSAveryBerkelSync.Worker.Program.CreateHost([], _log.Add));
        Assert.StartsWith("Erro ao iniciar: ", _log.Take());

        ZSZenithSync.Processor.Helpers.ConfigHelper.SaveConfig(new() { PathFiles = _files, PathXDL = Path.Combine(_work, "missing.xdl") });
        Assert.Null(ZSZenithSync.Worker.Program.CreateHost([], _log.Add));
        Assert.Contains("missing.xdl", _log.Take());
    }
}

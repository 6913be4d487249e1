/*
 * Exercises five library pieces through their public entry points: a background queue drained by a
 * hosted worker, markup tags mapped to printer byte streams, a print service that routes jobs to
 * configured printers, a printer list reconciled with the printers the OS reports, and a Dapper
 * context that decodes the stored database password. The print service tests use a configuration
 * that returns fixed printers and a spooler that records each job instead of printing, so their
 * assertions read the recorded bytes and copy counts.
 */
using System.Drawing.Printing;
using System.Text;
using Bravanor.Commons;
using Bravanor.Infra.Context;
using Bravanor.Infra.Model;
using Bravanor.Ports.Configuration;
using Bravanor.Ports.Hardware;
using Bravanor.Ports.Service;
using Bravanor.Print.Tags;
using Bravanor.Printers;
using Bravanor.Printers.Print;
using Bravanor.WorkerService;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Xunit;

namespace Tests.Net10.Bravanor;

public class WorkerTests
{
    [Fact]
    public async Task QueuedItemsRunInOrderAndAFailureDoesNotStopTheNext()
    {
        // All three items are queued before the worker starts, so the test expects them taken in
        // queue order; the first item's 50 ms delay means a worker that ran them side by side
        // would let item 3 finish first and the list would not read [1, 3].
        var queue = new BackgroundWorkerQueue();
        var worker = new Worker(queue, NullLogger<Worker>.Instance);
        var ran = new List<int>();
        var done = new TaskCompletionSource();
        queue.QueueBackgroundWorkItem(async _ => { await Task.Delay(50); ran.Add(1); });
        // This item throws before returning any task; the expected [1, 3] requires the failure not
        // to stop the third item.
        queue.QueueBackgroundWorkItem(_ => throw new InvalidOperationException("terminal offline"));
        queue.QueueBackgroundWorkItem(_ => { ran.Add(3); done.SetResult(); return Task.CompletedTask; });

        await worker.StartAsync(CancellationToken.None);
        // The 10 s bound turns a worker that never reaches item 3 into a TimeoutException instead
        // of a hung run.
        await done.Task.WaitAsync(TimeSpan.FromSeconds(10));
        await worker.StopAsync(CancellationToken.None);

        Assert.Equal([1, 3], ran);
    }
}

public class PrintMapTests
{
    /// <summary>
    /// Byte sequence the expected outputs below show after each text tag's content, compared as
    /// given.
    /// </summary>
    private static readonly byte[] ResetStyle = [0x1B, 0x45, 0, 0x1B, 0x2D, 0, 0x1D, 0x21, 0, 0x1B, 0x61, 0];

    [Fact]
    public void TextTagsBecomeStyledText()
    {
        // The expected bytes show println adding a newline after its text while print adds none,
        // and the accented letter of the second text taking one byte rather than its two UTF-8
        // bytes.
        byte[] bytes = new ZSPrintMap("<println bold=true align=center size=2>Total</println><print>Olá</print>").Map();

        byte[] expected = [0x1B, 0x61, 1, 0x1B, 0x45, 1, 0x1B, 0x2D, 0, 0x1D, 0x21, 0x11, .. "Total\n"u8, .. ResetStyle,
            0x1B, 0x61, 0, 0x1B, 0x45, 0, 0x1B, 0x2D, 0, 0x1D, 0x21, 0, (byte)'O', (byte)'l', 0xA0, .. ResetStyle];
        Assert.Equal(expected, bytes);
    }

    [Fact]
    public void TableRowsArePaddedToTheirColumns()
    {
        // Worked widths: the first cell's 4 characters are padded to 10, then the right-aligned
        // 1,50 fills 8 columns after 4 spaces, giving 10 spaces in between; the second cell's 19
        // characters are cut to their first 10, then 3 spaces and 12,00 fill the 8 columns.
        string body = "<table><line><column width=10>Café</column><column width=8 align=right>1,50</column></line>" +
                      "<line><column width=10>Pão de forma grande</column><column width=8 align=right>12,00</column></line></table>";
        // Latin1 maps each byte to the char of the same value, so the mapped bytes can be compared
        // as a string.
        string text = Encoding.Latin1.GetString(new ZSPrintMap(body).Map());
        Assert.Equal("Caf\u0082          1,50\nP\u00c6o de for   12,00\n", text);
        // A separator before the table is a tag of its own: the table still prints.
        string separated = Encoding.Latin1.GetString(new ZSPrintMap("<line>" + body).Map());
        // The separator is a row of LineWidth dashes and a newline, followed by exactly the
        // table's text from above.
        Assert.Equal(new string('-', ZSEscPosCommands.LineWidth) + "\n" + text, separated);
    }

    [Fact]
    public void CodesDrawerAndCutBecomeTheirCommands()
    {
        byte[] bytes = new ZSPrintMap("<barcode type=code128 height=60>ABC1</barcode><qrcode size=4>https://x</qrcode><drawer><cut type=partial>").Map();

        byte[] barcode = [0x1B, 0x61, 1, 0x1D, 0x68, 60, 0x1D, 0x77, 2, 0x1D, 0x48, 2, 0x1D, 0x6B, 73, 6, .. "{BABC1"u8, 0x0A, 0x1B, 0x61, 0];
        byte[] qrStore = [0x1D, 0x28, 0x6B, 12, 0, 49, 80, 48, .. "https://x"u8];
        byte[] tail = [0x1B, 0x70, 0, 25, 250, 0x1D, 0x56, 66, 3];
        Assert.Equal(barcode, bytes[..barcode.Length]);
        // Convert.ToHexString turns each byte search into a substring search, since only the
        // presence of the sequence matters, not its position.
        Assert.Contains(Convert.ToHexString(qrStore), Convert.ToHexString(bytes));
        Assert.Contains(Convert.ToHexString([0x1D, 0x28, 0x6B, 3, 0, 49, 67, 4]), Convert.ToHexString(bytes));
        Assert.Equal(tail, bytes[^tail.Length..]);
    }
}

public class PrintServiceTests
{
    private class Configuration(params Printer[] printers) : IZSConfigurationService
    {
        /// <summary>
        /// Builds a new Data on each call from the printers given to the constructor; the other
        /// members do nothing.
        /// </summary>
        public IZSConfigurationData GetAll() => new Data { Printers = printers.ToList() };
        public void ChangeItem(ConfigurationItem item) { }
        public void Lock() { }
        public void Unlock() { }
    }

    private class Data : IZSConfigurationData
    {
        public List<Printer> Printers { get; set; } = [];
        public List<TPA> Tpas { get; set; } = [];
        public List<Scale> Scales { get; set; } = [];
        public List<Cashier> Cashiers { get; set; } = [];
        public bool IsActive { get; set; } = true;
        public string Key { get; set; } = "";
    }

    private class Spooler : IZSPlataformPrint
    {
        public List<(string Printer, byte[] Bytes, int Copies)> Jobs { get; } = [];
        public void SendToOSPrinter(string printerName, byte[] bytes, int copies, string reportName) => Jobs.Add((printerName, bytes, copies));
    }

    [Fact]
    public void PrintsToAnActivePrinterAndRefusesTheRest()
    {
        var spooler = new Spooler();
        var service = new ZSPrintService(new Configuration(new Printer { Name = "Caixa", Active = true }, new Printer { Name = "Cozinha" }), spooler);

        // The base64 body must reach the spooler decoded with its 2 copies; the next call shows
        // the media type matched regardless of case and markup mapped to printer bytes before
        // spooling.
        service.Print("Caixa", "ticket", "text/plain+base64", 2, Convert.ToBase64String("abc"u8.ToArray()));
        service.Print("Caixa", "ticket", "TEXT/PLAIN+ZSXML", 1, "<drawer></drawer>");
        Assert.Equal("abc"u8.ToArray(), spooler.Jobs[0].Bytes);
        Assert.Equal(2, spooler.Jobs[0].Copies);
        Assert.Equal(new byte[] { 0x1B, 0x70, 0, 25, 250 }, spooler.Jobs[1].Bytes);

        // Each refused call must throw before spooling: an inactive printer, a name differing only
        // in case, an empty name, then an unknown or empty media type; the final count of 2 shows
        // none of them added a job.
        Assert.Throws<EZSPrinterException>(() => service.Print("Cozinha", "t", "text/plain+base64", 1, ""));
        Assert.Throws<EZSPrinterException>(() => service.Print("caixa", "t", "text/plain+base64", 1, ""));
        Assert.Throws<EZSPrinterException>(() => service.Print("", "t", "text/plain+base64", 1, ""));
        Assert.Throws<EZSInvalidMediaTypeException>(() => service.Print("Caixa", "t", "application/json", 1, "{}"));
        Assert.Throws<EZSInvalidMediaTypeException>(() => service.Print("Caixa", "t", "", 1, ""));
        Assert.Equal(2, spooler.Jobs.Count);
    }

    [Fact]
    public void PrinterListAddsNewPrintersInactiveAndDropsRemovedOnes()
    {
        // Needs at least one printer installed (.ci/run adds one to CUPS).
        var installed = PrinterSettings.InstalledPrinters.Cast<string>().ToList();
        Assert.NotEmpty(installed);
        var list = new List<Printer> { new() { Name = "Removed", Active = true }, new() { Name = installed[0], Active = true } };

        new ZSPrinterList().Update(list);

        Assert.Equal(installed.Order(), list.Select(p => p.Name).Order());
        Assert.True(list.Single(p => p.Name == installed[0]).Active);
        // Skip(1) assumes the kept printer is first once Removed is dropped, so every later entry
        // is one Update added, expected inactive.
        Assert.All(list.Skip(1), p => Assert.False(p.Active));
    }
}

public class InfraTests
{
    [Fact]
    public void TheConnectionStringPasswordIsDecrypted()
    {
        // The stored password is the hex text of the characters XOR-ed with 170.
        string stored = Convert.ToHexString("s3cret"u8.ToArray().Select(b => (byte)(b ^ 170)).ToArray());
        var settings = Options.Create(new AppSettings
        {
            ConnectionStrings = new ConnectionStrings { SqlConnection = $"Server=127.0.0.1,1433;Database=pos;User Id=sa;Password={stored};Encrypt=False" },
            MemoryCache = new MemoryCache(),
            RetryPolicy = new RetryPolicy(),
        });

        var connection = new DapperContext(settings).CreateConnection();

        Assert.Contains("Password=s3cret", connection.ConnectionString);
    }
}

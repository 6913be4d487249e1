using System.Collections.Concurrent;
using System.Globalization;
using SolteNor;
using Xunit;

namespace Tests.Net10.SolteNor;

/// <summary>
/// The drawer library over the drawer stand-in: serially through a pty (socat), or over TCP. The library keeps its
/// state in statics and reads its config file from beside the running program, so these tests run alone.
/// </summary>
[Collection("working directory")]
public sealed class DrawerTests : IDisposable
{
    private readonly string _work = Directory.CreateTempSubdirectory("drawer").FullName;
    private readonly AlraTorDrawer.Drawer _drawer = new(0);
    private readonly AlraTorDrawer.BackEnds _backEnds = new(0, ["--urls", "http://127.0.0.1:0"]);
    private readonly string _configFile = Path.GetDirectoryName(Environment.ProcessPath) + "\\modules\\AlraTor\\app.config";
    private readonly string _pty;

    public DrawerTests()
    {
        _backEnds.QuadaNor.StartAsync().GetAwaiter().GetResult();
        _pty = Path.Combine(_work, "COM5");
        _drawer.AddSerialLine(_pty);
        // A first exchange, so that the drawer answers the library's connection probe within its 500 ms.
        using (var probe = new System.Net.Sockets.TcpClient("127.0.0.1", _drawer.Port))
        {
            var stream = probe.GetStream();
            // The drawer's clock, which it reports day first: a day that no month-first reading takes.
            stream.Write("AFMSMTILL:T:M:1:225122026103000:AFMEND\nAFMSMTILL:T:M:P:GST:AFMEND\n"u8);
            new StreamReader(stream).ReadLine();
        }
        Configure(quadanor: false);
    }

    public void Dispose()
    {
        File.Delete(_configFile);
        _drawer.Dispose();
        _backEnds.Dispose();
    }

    /// <summary>
    /// The library's config file: the pty, logs kept in this test's folder, and one back end.
    /// </summary>
    private void Configure(bool quadanor, string comport = "")
    {
        var port = new Uri(_backEnds.QuadaNor.Urls.First()).Port;
        File.WriteAllLines(_configFile, [
            $"st_comport={(comport == "" ? _pty : comport)}", "st_baudrate=",
            $"quadanor_enabled={quadanor}", "quadanor_url=127.0.0.1", "quadanor_scheme=http", $"quadanor_port={port}", "quadanor_apikey=test-key",
            $"dataminer_enabled={!quadanor}", "dataminer_ip=127.0.0.1", $"dataminer_port={_backEnds.DataminerPort}",
            $"logging_location={_work}/", "logging_retention_days=3", "reconnect_delay_ms=100", "reconnect_attempts=1",
        ]);
    }

    private static void WaitFor(Func<bool> done, int seconds = 10)
    {
        for (int i = 0; i < seconds * 20 && !done(); i++) Thread.Sleep(50);
        Assert.True(done());
    }

    private bool Received(string part) => _drawer.Received.Any(f => f.Contains(part));

    [Fact]
    public void TheComLibraryConnectsSellsAndCountsTheTill()
    {
        // The QuadaNor sender is a BackgroundWorker that runs as long as the process; under xunit's context the test
        // would wait for it to end.
        SynchronizationContext.SetSynchronizationContext(null);
        Configure(quadanor: true);
        var logs = new ConcurrentQueue<string>();
        var messages = new ConcurrentQueue<string>();
        var library = new global::Library.Library();
        Assert.Equal(0, library.Initialize(logs.Enqueue, messages.Enqueue));
        Assert.Equal(0, library.Connect());
        try
        {
            Assert.Equal(0, library.TopUp(1, 7));
            WaitFor(() => _drawer.TillValue == 10 * (1 + 2 + 5 + 10 + 20 + 50 + 100 + 200));
            Assert.Equal(0, library.Sale(2, 7, "2000", "350"));
            WaitFor(() => messages.Any(m => m.StartsWith("DIS:") && m.Split(':')[11] == (3880 + 1650).ToString()));
            Assert.Contains(string.Format("Till Total: {0:#.00}", 55.30m), logs);
            WaitFor(() => library.GetTillCount().Split(':').Select(int.Parse).Zip(new[] { 1, 2, 5, 10, 20, 50, 100, 200, 500, 1000, 2000, 5000, 10000, 20000, 50000 }).Sum(p => p.First * p.Second) == 5530);

            Assert.Equal(0, library.PickUp(3, 7));
            WaitFor(() => _drawer.TillValue == 3530);
            Assert.Equal(0, library.Reset(4, 7));
            Assert.Equal(0, library.Calibrate(5, 7));
            WaitFor(() => Received(":EPO:RZ:") && Received(":EPO:CA:"));
            Assert.Equal(0, library.HardReset(6, 7));
            WaitFor(() => _drawer.TillValue == 0);
            Assert.Equal(1, library.ConfirmKey(1));
            // The drawer's transaction records go on to QuadaNor, with the key from the config and the till's MAC.
            WaitFor(() => _backEnds.QuadaNorPosts.Any(post => post.Path == "/api/transaction" && post.ApiKey == "test-key"
                && post.Body.Contains(AlraTorDrawer.Drawer.Mac) && post.Body.Contains("T:M:@")));

            // Settings and queries go through the same connection.
            var drawer = new SmartCashDrawer(false);
            Assert.Equal(AlraTorDrawer.Drawer.Firmware, drawer.CurrentFirmwareVersion());
            Assert.Equal(AlraTorDrawer.Drawer.StcFile, drawer.CurrentSTCFile().Trim());
            Assert.Equal(400, drawer.CupWeights()[0]);
            Assert.Equal(100, drawer.CalibrationWeights()[0]);
            Assert.Equal(AlraTorDrawer.Drawer.Mac, drawer.MacAddress());
            drawer.Set_TillNumber(12, "CAIXA 12");
            WaitFor(() => drawer.TillNumber() == 12);
            drawer.Set_TillLanguage("2");
            drawer.Set_SerialMode();
            WaitFor(() => Received(":T:M:2:2:") && Received(":T:M:G:232:"));
            Assert.Equal("EUR", drawer.TillCurrency());

            // After a reconnect, each frame reaches the callback once. (The serial workers end within 3 s of a
            // disconnect; a connect before that finds them still busy and starts none.)
            Assert.Equal(0, library.Disconnect());
            Thread.Sleep(4000);
            Assert.Equal(0, library.Connect());
            messages.Clear();
            Assert.Equal(0, library.TopUp(7, 7));
            WaitFor(() => messages.Any(m => m.StartsWith("DIS:")));
            Thread.Sleep(500);
            Assert.Single(messages, m => m.StartsWith("DIS:"));

            // A record that QuadaNor refuses is posted again a minute later, not at once.
            _backEnds.RefusePosts = true;
            Assert.Equal(0, library.TopUp(8, 7));
            WaitFor(() => _backEnds.RefusedPosts > 0);
            Thread.Sleep(2000);
            Assert.Equal(1, _backEnds.RefusedPosts);
        }
        finally
        {
            Assert.Equal(0, library.Finalize());
        }
        Assert.Equal(-1, library.Sale(9, 7, "100", "0"));
    }

    [Fact]
    public void ConnectWithoutADrawerReturnsTheErrorCode()
    {
        Configure(quadanor: false, comport: Path.Combine(_work, "COM9"));
        var library = new global::Library.Library();
        library.Initialize(_ => { }, _ => { });
        Assert.Equal(-1, library.Connect());
    }

    [Fact]
    public void OverEthernetTheDrawerRefundsDepositsOpensAndRunsShifts()
    {
        var drawer = new SmartCashDrawer(false);
        Assert.Equal(1, drawer.Ethernet_Connect("127.0.0.1", _drawer.Port));
        try
        {
            WaitFor(() => drawer.IsCashDrawerConnected() == 1);
            Assert.Equal(1, drawer.DoTopup(1, 2));
            Assert.Equal(1, drawer.DoSale(2, 2, "5000", "0"));
            WaitFor(() => _drawer.TillValue == 3880 + 5000);
            Assert.Equal(1, drawer.DoRefund(3, 2, 1000));
            WaitFor(() => _drawer.TillValue == 7880);
            // The library opens the drawer only once it has seen it close, and sends a key only while it is open.
            WaitFor(() => drawer.IsCashDrawerOpen() == 0);
            Assert.Equal(1, drawer.OpenDrawer());
            Assert.Equal(1, drawer.DoBulkDeposit());
            WaitFor(() => _drawer.TillValue == 12880);
            WaitFor(() => drawer.IsCashDrawerOpen() == 0);
            Assert.Equal(1, drawer.TillCount());
            WaitFor(() => drawer.CurrentTillValueInPence() == 12880);
            Assert.Equal(1, drawer.StartShift(3));
            Assert.Equal(1, drawer.EndShift());
            WaitFor(() => Received(":00000003:AFMEND") && Received(":T:M:P:GOE:"));
            // A till count reaches the POS once.
            var frames = new ConcurrentQueue<string>();
            drawer.AlratorDataReady += (_, frame) => frames.Enqueue(frame);
            Assert.Equal(1, drawer.TillCount());
            WaitFor(() => frames.Any(f => f.Contains("TIL:")));
            Thread.Sleep(500);
            Assert.Single(frames, f => f.Contains("TIL:"));
            // A till configuration (the euro drawer shipped with the library, with a weight in grams that has a
            // fraction and an end of day at 23:05) goes to the drawer, on a till whose culture writes a decimal comma.
            string till = Path.Combine(_work, "EURO15.xml");
            File.WriteAllText(till, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "EURO15.xml"))
                .Replace("<GramWeight>2,3,", "<GramWeight>2.3,3,").Replace("<EndDayMinute>30<", "<EndDayMinute>5<"));
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("pt-PT");
            int completed = 0;
            EventHandler<int> done = (_, _) => completed++;
            global::SolteNor.Helpers.STCdownloader.STCDownload_Completed += done;
            try { Assert.Equal(0, drawer.UpdateTill("", till)); }
            finally { CultureInfo.CurrentCulture = culture; }
            // The drawer acknowledges each setting, and the download completes once.
            WaitFor(() => completed == 1);
            Thread.Sleep(500);
            global::SolteNor.Helpers.STCdownloader.STCDownload_Completed -= done;
            Assert.Equal(1, completed);
            WaitFor(() => drawer.TillNumber() == 3 && drawer.CupWeights()[0] == 402 && Received(":T:M:i:2:14:500 EURO:500E:50000:2:0000:"));
            Assert.True(Received(":T:M:U:29930000002.30000000003.0000"));
            Assert.Contains(_drawer.Received, f => f.Contains(":T:M:9:2") && f.Contains("2305:"));
            Assert.StartsWith("LOJA CENTRO    000042RUA AUGUSTA 100", _drawer.StoreDetails);
            // The drawer's transaction records go on to Dataminer.
            WaitFor(() => _backEnds.DataminerLines.Any(line => line.Contains("T:M:@")));
        }
        finally
        {
            drawer.Ethernet_Disconnect();
        }
        Assert.Equal(0, drawer.IsCashDrawerConnected());
    }
}

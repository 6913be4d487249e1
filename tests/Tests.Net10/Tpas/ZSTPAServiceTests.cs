/*
 * Runs ZSTPAService against a payment-terminals host that TerminalsFixture starts once for the
 * whole class, with station settings and version data served from memory instead of a database.
 * Each test builds services through Service, which shares one BackgroundWorkerQueue with a Worker.
 * The Worker is started before each test and stopped after it, so the jobs that
 * ExecutePurchaseAsync and ExecuteRefundAsync enqueue are run in the background. Finished then
 * polls the service's state until the job ends. Requests point at the host through P630's
 * "emulator-" address, or through the stored settings when the request names no terminal.
 */
using Bravanor.Adapters.Settings;
using Bravanor.Adapters.TPAs;
using Bravanor.Adapters.Versao;
using Bravanor.Infra.Interfaces;
using Bravanor.Infra.Model.Database;
using Bravanor.TPAs.Model;
using Bravanor.WorkerService;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Net10.Tpas;

public sealed class TerminalsFixture : IDisposable
{
    public WebApplication App { get; }
    public string Address { get; }

    public TerminalsFixture()
    {
        Environment.SetEnvironmentVariable("SENTRY_DSN", "");
        // Port 0 lets the OS choose a free port, and the host declines amounts above the
        // 10000-cent limit passed here.
        App = PaymentTerminals.PaymentTerminalsProgram.Build(["--urls", "http://127.0.0.1:0", "--AmountLimitCents", "10000"]);
        App.StartAsync().GetAwaiter().GetResult();
        Address = App.Urls.First().Replace("http://", "");
        // This only creates a list when none exists, so a list already in place is kept.
        TPAResponseTransaction.Responses ??= new List<TPAResponse>();
    }

    public void Dispose() => App.StopAsync().GetAwaiter().GetResult();
}

/// <summary>
/// The stored settings of one station, as ConfigPostos rows.
/// </summary>
internal class StoredSettings(Dictionary<string, string> rows) : IConfigPostosRepository
{
    /// <summary>
    /// The station number is ignored, so every station reads the same dictionary.
    /// </summary>
    public Task<Dictionary<string, string>> GetAllOpcoes(int posto) => Task.FromResult(rows);
    /// <summary>
    /// Keys that have no row are left out of the result rather than returned empty.
    /// </summary>
    public Task<Dictionary<string, string>> GetOpcoesByKeys(int posto, List<string> chaves) =>
        Task.FromResult(rows.Where(r => chaves.Contains(r.Key)).ToDictionary());
    /// <summary>
    /// Writes go into the shared dictionary, so later reads by the service see them.
    /// </summary>
    public Task Update(int posto, string chave, string valor) { rows[chave] = valor; return Task.CompletedTask; }
    public Task UpdateOrInsert(int posto, string chave, string valor) => Update(posto, chave, valor);
}

internal class NoVersao : IVersaoRepository
{
    public Task<Versao?> Get() => Task.FromResult<Versao?>(new Versao { Loja = 1, Serial = "" });
}

// TPAResponseTransaction.Responses is process-wide, and the host resets it when it starts.
[Collection("TPA responses")]
public class ZSTPAServiceTests : IClassFixture<TerminalsFixture>, IAsyncLifetime
{
    private readonly TerminalsFixture _terminals;
    /// <summary>
    /// The service and the worker both hold this queue, so jobs the service enqueues run on this
    /// test's worker.
    /// </summary>
    private readonly BackgroundWorkerQueue _queue = new();
    private readonly Worker _worker;

    public ZSTPAServiceTests(TerminalsFixture terminals)
    {
        _terminals = terminals;
        _worker = new Worker(_queue, NullLogger<Worker>.Instance);
    }

    public Task InitializeAsync() => _worker.StartAsync(CancellationToken.None);
    public Task DisposeAsync() => _worker.StopAsync(CancellationToken.None);

    private ZSTPAService Service(Dictionary<string, string>? rows = null, params string[] allowed)
    {
        var settings = new Dictionary<string, string?>();
        // Indexed keys are the form the configuration binder reads as an array. For example,
        // "paytef" becomes AppSettings:AllowedDevices:TPA:0. With no arguments no key is set.
        for (int i = 0; i < allowed.Length; i++) settings[$"AppSettings:AllowedDevices:TPA:{i}"] = allowed[i];
        return new ZSTPAService(new TPAState(), _queue, Serilog.Core.Logger.None, new ZSSettingsService(new StoredSettings(rows ?? new())),
            new ZSVersaoService(new NoVersao()), new ConfigurationBuilder().AddInMemoryCollection(settings).Build());
    }

    private static async Task<TPAResponse> Finished(ZSTPAService service)
    {
        // 100 polls at 100 ms give a job about 10 seconds. A null state, or any status other than
        // Success or Error, keeps it waiting.
        for (int i = 0; i < 100; i++)
        {
            var state = service.GetMyState();
            if (state?.Status is "Success" or "Error") return state;
            await Task.Delay(100);
        }
        throw new TimeoutException("the TPA job did not finish");
    }

    /// <summary>
    /// Purchase and Refund are both filled, so one request serves either call. The reference is
    /// null for a purchase.
    /// </summary>
    private TPARequest P630(int cents, string? reference = null) => new()
    {
        Model = "verifone_p630",
        TPAConfigs = new TPARequestVerifoneP630 { DeviceIP = "emulator-" + _terminals.Address, LanguageCode = "PT-pt" },
        Purchase = new TPARequestPurchase { Cents = cents },
        Refund = new TPARequestRefund { Reference = reference, ReturnAmountCents = cents },
    };

    [Fact]
    public async Task APurchaseIsApprovedAndItsReferenceRefundsIt()
    {
        var service = Service();
        await service.ExecutePurchaseAsync(P630(1250));
        var paid = await Finished(service);
        Assert.Equal("Success", paid.Status);
        // The reference is read from the JSON content of the approved purchase and reused by both
        // refunds.
        string reference = (string)JObject.Parse((string)paid.Content!)["reference"]!;

        await service.ExecuteRefundAsync(P630(1250, reference));
        Assert.Equal("Success", (await Finished(service)).Status);

        // The full 1250 cents is already refunded, so another 100 would exceed the payment.
        await service.ExecuteRefundAsync(P630(100, reference));
        var again = await Finished(service);
        Assert.Equal("Error", again.Status);
        Assert.Equal("MONTANTE SUPERIOR AO PAGAMENTO", again.LastTPAMessage);
    }

    [Fact]
    public async Task ADeclinedPaymentAndAnUnknownReferenceEndInError()
    {
        var service = Service();
        // 20000 cents is above the host's 10000-cent limit.
        await service.ExecutePurchaseAsync(P630(20000));
        Assert.Equal("RECUSADO", (await Finished(service)).LastTPAMessage);

        await service.ExecuteRefundAsync(P630(100, "unknown"));
        Assert.Equal("REFERÊNCIA DESCONHECIDA", (await Finished(service)).LastTPAMessage);
    }

    [Fact]
    public async Task TheTerminalIsReadFromTheStoredSettingsWhenTheRequestHasNone()
    {
        var service = Service(new()
        {
            ["MODELO DO TPA"] = "13",
            ["VERIFONE P630 IP"] = "emulator-" + _terminals.Address,
        });
        // The request names neither a model nor configs, so both come from the rows above.
        await service.ExecutePurchaseAsync(new TPARequest { Posto = 1, Purchase = new TPARequestPurchase { Cents = 500 } });
        Assert.Equal("Success", (await Finished(service)).Status);

        // An Ingenico stored as a serial port (model 2) is asked for its status on that port (a pty that socat links
        // at ./COM97, as .NET on Linux opens COM97).
        using var line = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        line.Start();
        using var socat = System.Diagnostics.Process.Start("socat", $"pty,raw,echo=0,link=COM97 tcp:127.0.0.1:{((System.Net.IPEndPoint)line.LocalEndpoint).Port}");
        // This waits up to 5 seconds for socat to create the COM97 link before the service opens
        // it.
        for (int i = 0; i < 50 && !File.Exists("COM97"); i++) await Task.Delay(100);
        using var terminal = await line.AcceptTcpClientAsync();
        var serial = Service(new() { ["MODELO DO TPA"] = "2", ["PORTA DO TPA"] = "97", ["VELOCIDADE DO TPA"] = "9600" });
        await serial.ExecutePurchaseAsync(new TPARequest { Posto = 1, Purchase = new TPARequestPurchase { Cents = 500 } });
        var frame = new byte[64];
        // The read stops after 5 seconds, so a terminal that never writes fails the test instead
        // of hanging it.
        try { Assert.Contains("M00005KK0200", System.Text.Encoding.ASCII.GetString(frame, 0, await terminal.GetStream().ReadAsync(frame).AsTask().WaitAsync(TimeSpan.FromSeconds(5)))); }
        finally { socat.Kill(); }
    }

    [Fact]
    public async Task ModelsOutsideTheAllowListAndSaltPayAreRefused()
    {
        // Only "paytef" is allowed, so the verifone_p630 request is refused.
        var service = Service(null, "paytef");
        await service.ExecutePurchaseAsync(P630(100));
        Assert.Equal("TPA model not allowed", (await Finished(service)).LastTPAMessage);

        // No allow list is configured here, yet saltpay is still refused.
        var open = Service();
        await open.ExecutePurchaseAsync(new TPARequest
        {
            Model = "saltpay",
            TPAConfigs = new TPARequestSaltPay { ApiKey = "k", TerminalSerialNumber = "t", Loja = "1", NumPosto = "1", SerNum = "s", StoreId = "1" },
            Purchase = new TPARequestPurchase { Cents = 100 },
        });
        Assert.Equal("TPA model not allowed", (await Finished(open)).LastTPAMessage);
    }
}

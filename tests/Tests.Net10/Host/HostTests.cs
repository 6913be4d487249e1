/*
 * Runs the web host from Program through WebApplicationFactory against a TDS database server and
 * the payment-terminal program, both started once by HostFixture and shared by every test class in
 * the "TPA responses" collection. Every client the fixture hands out goes through a startup filter
 * that sets the request's remote address from the static Remote field. A test can therefore make
 * its requests look non-local by changing that field, and it must restore it afterwards. The tests
 * here check the health route, the credential and local-address refusals, printer configuration
 * and printing, and a purchase that takes a station's stored terminal settings.
 */
using System.Drawing.Printing;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Tests.Net10.Host;

/// <summary>
/// The host as Program.cs joins it, over the SQL Server stand-in (with the schema the host ships) and the
/// payment-terminal stand-in. Requests come from a local address unless a test says otherwise.
/// </summary>
// One host (and its stand-ins, on the terminals' fixed ports) for the tests that share the TPA responses.
[CollectionDefinition("TPA responses")]
public class TpaResponsesCollection : ICollectionFixture<HostFixture> { }

public sealed class HostFixture : IDisposable
{
    /// <summary>
    /// Login password of the database server; the host receives it only in its stored form, built
    /// in Factory.
    /// </summary>
    public const string Password = "s3cret-pw";
    /// <summary>
    /// LocalConnection reads this on every request, so assigning it changes the remote address of
    /// all later requests from any client, and a test that changes it must put Loopback back.
    /// </summary>
    public static IPAddress Remote = IPAddress.Loopback;
    private readonly SqlServerStandIn.TdsServer _sql;
    private readonly WebApplication _terminals;
    private readonly Factory _factory;
    public string ConnectionString { get; }

    public HttpClient CreateClient() => _factory.CreateClient();

    public HostFixture()
    {
        Environment.SetEnvironmentVariable("SENTRY_DSN", "");
        // The gateways' addresses: the terminal stand-in serves every API on each of its ports.
        foreach (var name in new[] { "EVRARA_BASE_URL", "REVOLUT_BASE_URL", "VIVAWALLET_ACCOUNTS_URL", "VIVAWALLET_API_URL" })
            Environment.SetEnvironmentVariable(name, "http://127.0.0.1:8887/");
        // Each run starts from a first start's configuration.
        File.Delete(global::Bravanor.Adapters.Configuration.ZSConfigurationFile.FileName);
        // Walks up from the test output folder until it finds the solution file, which gives the
        // path of the schema the host ships.
        string root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "PosSuite.sln"))) root = Path.GetDirectoryName(root)!;
        // A new database file for each fixture, so every run starts with nothing but the schema.
        string db = Path.Combine(Path.GetTempPath(), $"host-{Guid.NewGuid():N}.db");
        _sql = new SqlServerStandIn.TdsServer(0, db, Password, [Path.Combine(root, "012_MivoVel/database/schema.sql")]);
        // Takes the port from the server's Port property rather than the 0 it was given.
        ConnectionString = $"Server=127.0.0.1,{_sql.Port};Database=pos;User Id=sa;Password={Password};Encrypt=False";
        // Comercia, MB Connect and Paytef devices are reached on their fixed ports.
        _terminals = PaymentTerminals.PaymentTerminalsProgram.Build(["--urls", "http://127.0.0.1:2000;http://127.0.0.1:8080;http://127.0.0.1:8887", "--AmountLimitCents", "100000", "--IngenicoPort", "0",
            "--VerifoneVX", Path.GetFullPath("COM7"), "--VerifoneP400", Path.GetFullPath("COM8")]);
        // Blocks until the terminal program is started, so the first job finds its ports open.
        _terminals.StartAsync().GetAwaiter().GetResult();
        // The two rows for station 7 are what the purchase test relies on when it sends only Posto
        // and an amount; they are written before the factory exists, and so before any host start.
        Execute("INSERT INTO ConfigPostos (Posto, Seccao, Chave, Valor) VALUES (7, 'OPCOES', 'MODELO DO TPA', '13')");
        Execute("INSERT INTO ConfigPostos (Posto, Seccao, Chave, Valor) VALUES (7, 'OPCOES', 'VERIFONE P630 IP', 'emulator-127.0.0.1:8887')");
        _factory = new Factory(ConnectionString);
    }

    /// <summary>
    /// Runs one statement on a fresh connection; the constructor uses it to seed rows.
    /// </summary>
    public void Execute(string sql)
    {
        using var connection = new SqlConnection(ConnectionString);
        connection.Open();
        new SqlCommand(sql, connection).ExecuteNonQuery();
    }

    /// <summary>
    /// Its middleware runs ahead of the host's own pipeline because it is added before next(app),
    /// so every request sees Remote as its client address and loopback as its local one.
    /// </summary>
    private class LocalConnection : IStartupFilter
    {
        public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next) => app =>
        {
            app.Use((context, nextMiddleware) =>
            {
                context.Connection.RemoteIpAddress = Remote;
                context.Connection.LocalIpAddress = IPAddress.Loopback;
                return nextMiddleware(context);
            });
            next(app);
        };
    }

    /// <summary>
    /// WebApplicationFactory builds and starts the host when the first client is created, not when
    /// this object is constructed.
    /// </summary>
    private class Factory(string connectionString) : WebApplicationFactory<Program>
    {
        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            // The stored password is the hex text of its characters XOR-ed with 170 (ZSCryptography).
            string stored = Convert.ToHexString(Encoding.ASCII.GetBytes(Password).Select(b => (byte)(b ^ 170)).ToArray());
            // The host gets the connection string with the plain password swapped for its stored
            // text, e.g. a character 'a' (0x61) becomes 0x61 ^ 0xAA = 0xCB, written "CB".
            builder.UseSetting("AppSettings:ConnectionStrings:SqlConnection", connectionString.Replace(Password, stored));
            // Registering the filter as a service is enough for the web host to apply it when it
            // builds its pipeline.
            builder.ConfigureServices(services => services.AddTransient<IStartupFilter, LocalConnection>());
        }
    }

    /// <summary>
    /// Releases the host first, then the database server and the terminal program it talked to.
    /// </summary>
    public void Dispose()
    {
        _factory.Dispose();
        _sql.Dispose();
        _terminals.StopAsync().GetAwaiter().GetResult();
    }
}

// TPAResponseTransaction.Responses is process-wide, and the host resets it when it starts.
[Collection("TPA responses")]
public class HostTests(HostFixture host)
{
    /// <summary>
    /// Every request from this client carries the user and password headers that the host's user
    /// filter checks; the defaults are the admin login.
    /// </summary>
    private HttpClient User(string user = "admin", string password = "admin")
    {
        var client = host.CreateClient();
        client.DefaultRequestHeaders.Add("user", user);
        client.DefaultRequestHeaders.Add("password", password);
        return client;
    }

    private async Task<JsonNode> Configurations() =>
        JsonNode.Parse(await User().GetStringAsync("/Configurations"))!;

    /// <summary>
    /// A null key leaves the key header off entirely, while the printer and report headers are
    /// always sent.
    /// </summary>
    private Task<HttpResponseMessage> Print(string? key, string printer, string mediaType, string body)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, "/Prints") { Content = new StringContent(body, Encoding.UTF8) };
        request.Content.Headers.ContentType = new(mediaType);
        if (key != null) request.Headers.Add("key", key);
        request.Headers.Add("printer", printer);
        request.Headers.Add("report", "ticket");
        return User().SendAsync(request);
    }

    [Fact]
    public async Task HealthAnswersHealthy()
    {
        // Uses a client with no credentials, so the health route answers without the user headers.
        var health = JsonNode.Parse(await host.CreateClient().GetStringAsync("/api/health"))!;
        Assert.Equal("Healthy", (string)health["status"]!);
    }

    [Fact]
    public async Task TheUserFilterAndTheLocalAddressCheckRefuse()
    {
        // A request with no user headers and one with a wrong password are both refused with 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await host.CreateClient().GetAsync("/Configurations")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await User("admin", "wrong").GetAsync("/Configurations")).StatusCode);
        // An address from a documentation-only range: with valid credentials the request is now
        // refused with 403, so the address check is separate from the credentials.
        HostFixture.Remote = IPAddress.Parse("192.0.2.10");
        try
        {
            Assert.Equal(HttpStatusCode.Forbidden, (await User().GetAsync("/Configurations")).StatusCode);
        }
        finally { HostFixture.Remote = IPAddress.Loopback; }
    }

    [Fact]
    public async Task ConfigurationsListPrintersInactiveAndPrintsFollowKeyLockPrinterAndMediaType()
    {
        // Needs at least one installed printer, since installed[0] is the printer under test.
        var installed = PrinterSettings.InstalledPrinters.Cast<string>().ToList();
        var configuration = await Configurations();
        string key = (string)configuration["key"]!;
        string printer = installed[0];
        // Configurations may list printers in another order, so both sides are sorted before they
        // are compared.
        Assert.Equal(installed.Order(), configuration["printers"]!.AsArray().Select(p => (string)p!["name"]!).Order());
        // Parses the /Printers JSON array by hand; for an empty list "[]" the split gives one
        // empty string, which the filter removes.
        Assert.Equal(installed, (await User().GetStringAsync("/Printers")).Trim('[', ']').Split(',').Select(p => p.Trim('"')).Where(p => p != ""));

        // The printer is not active yet, so this base64 body is refused with 400 before
        // activation.
        Assert.Equal(HttpStatusCode.BadRequest, (await Print(key, printer, "text/plain+base64", "QUJD")).StatusCode);
        // Activates the printer by name, and the next line reads the configuration back to check
        // that the flag was kept.
        var patch = await User().PatchAsync("/Configurations", new StringContent($"{{\"id\":\"Printer\",\"name\":\"{printer}\",\"active\":true}}", Encoding.UTF8, "application/json"));
        Assert.Equal(HttpStatusCode.OK, patch.StatusCode);
        Assert.True((bool)(await Configurations())["printers"]!.AsArray().Single(p => (string)p!["name"]! == printer)!["active"]!);

        // Once the printer is active, a wrong key gives 401 and a JSON body gives 415.
        Assert.Equal(HttpStatusCode.Unauthorized, (await Print("wrong", printer, "text/plain+base64", "QUJD")).StatusCode);
        Assert.Equal(HttpStatusCode.UnsupportedMediaType, (await Print(key, printer, "application/json", "{}")).StatusCode);
        // On Linux the platform printer (ZSPrintGeneric) refuses after the body was mapped.
        Assert.Equal(HttpStatusCode.NotImplemented, (await Print(key, printer, "text/plain+zsxml", "<println>Olá</println><cut>")).StatusCode);
        Assert.Equal(HttpStatusCode.NotImplemented, (await Print(key, printer, "text/plain+base64", "QUJD")).StatusCode);

        // While locked, prints answer 423; the unlock sits in finally so that a failed assert does
        // not leave later prints locked.
        Assert.Equal(HttpStatusCode.OK, (await User().PatchAsync("/Configurations/lock", null)).StatusCode);
        try
        {
            Assert.Equal((HttpStatusCode)423, (await Print(key, printer, "text/plain+base64", "QUJD")).StatusCode);
        }
        finally { await User().PatchAsync("/Configurations/unlock", null); }
        // After unlocking, the same print is back to 501, so the lock alone caused the 423.
        Assert.Equal(HttpStatusCode.NotImplemented, (await Print(key, printer, "text/plain+base64", "QUJD")).StatusCode);
    }

    [Fact]
    public async Task APurchaseWithoutTerminalSettingsUsesTheStationsStoredSettings()
    {
        // Sends only the station and 990 cents, with no model or terminal settings, so the host
        // must take them from the rows the fixture stored for station 7.
        var started = await User().PostAsync("/TPAs/Purchase", new StringContent("{\"Posto\":7,\"Purchase\":{\"Cents\":990}}", Encoding.UTF8, "application/json"));
        string id = (string)JsonNode.Parse(await started.Content.ReadAsStringAsync())!["id"]!;
        JsonNode status;
        // Polls with no limit and no pause until the job leaves Received and Processing.
        do status = JsonNode.Parse(await User().GetStringAsync($"/TPAs/GetStatus/{id}"))!;
        while ((string)status["status"]! is "Received" or "Processing");

        Assert.Equal("Success", (string)status["status"]!);
        // The 990 cents appear on the customer receipt as 9.90 EUR.
        Assert.Contains("9.90 EUR", (string)status["customerReceipt"]!);
    }
}

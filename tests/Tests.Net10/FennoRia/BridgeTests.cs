/*
 * Starts an MQTT broker process on a free port, a TdsServer over a temporary database built from
 * the bridge's schema, and the marketplace API with one merchant; the fixture then places three
 * orders, seeds the store rows, subscribes a listener to every topic and finally starts the bridge
 * host pointed at that database and broker. One fixture is shared by all tests in BridgeTests, so
 * they see the same running bridge and data. Each test polls the database, the in-memory
 * marketplace, the recorded topics or the day's log file until the bridge's passes bring about the
 * expected effect.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.SqlClient;
using MQTTnet;
using Xunit;

namespace Tests.Net10.FennoRia;

/// <summary>
/// The delivery bridge started as its program, against the marketplace stand-in, the SQL Server stand-in and a
/// mosquitto broker: its hosted services make their first pass 5 to 10 seconds after the start.
/// </summary>
public sealed class BridgeFixture : IDisposable
{
    public const string Merchant = "M1";
    private readonly Process _broker;
    private readonly SqlServerStandIn.TdsServer _sql;
    private readonly WebApplication _api;
    private readonly WebApplicationFactory<global::FennoRia.Infrastructure.ZSConfiguration> _bridge;
    private readonly IMqttClient _listener;
    /// <summary>
    /// The marketplace object is handed to the API when it is built, so tests read its Orders,
    /// Events and Status directly; tests lock it while reading because the API changes it on its
    /// request threads.
    /// </summary>
    public MarketplaceApi.Marketplace Market { get; } = new();
    public string ConnectionString { get; }
    /// <summary>
    /// Filled from the MQTT client's receive callback, so every access locks the list.
    /// </summary>
    public List<string> Topics { get; } = new();
    public string NewOrder { get; }
    public string SecondOrder { get; }
    public string ConfirmedOrder { get; }

    /// <summary>
    /// Binds port 0 so the OS assigns a free port, then releases it for the broker process to bind.
    /// </summary>
    private static int FreePort()
    {
        var socket = new TcpListener(IPAddress.Loopback, 0);
        socket.Start();
        int port = ((IPEndPoint)socket.LocalEndpoint).Port;
        socket.Stop();
        return port;
    }

    /// <summary>
    /// A $$ raw string keeps single braces as literal JSON and interpolates only doubled ones. The
    /// item costs 40 with a 5 option, 45 in all, with a merchant-sponsored cart benefit of 4.5;
    /// coordinates stay empty unless given.
    /// </summary>
    public static string OrderJson(string customerId, string street, string latitude = "", string longitude = "") => $$"""
        {"merchant": {"id": "{{Merchant}}"}, "orderType": "DELIVERY", "orderTiming": "IMMEDIATE", "preparationStartDateTime": "{{DateTime.Now:O}}",
         "customer": {"id": "{{customerId}}", "name": "Ana Souza", "documentNumber": "12345678909", "phone": {"number": "11999990000"}, "ordersCountOnMerchant": 2},
         "delivery": {"deliveryDateTime": "{{DateTime.Now.AddMinutes(40):O}}", "deliveryAddress": {"streetName": "{{street}}", "streetNumber": "100",
           "neighborhood": "Centro", "city": "São Paulo", "state": "SP", "country": "BR", "postalCode": "01310-100", "coordinates": {"latitude": "{{latitude}}", "longitude": "{{longitude}}"} } },
         "items": [{"index": 1, "name": "Pizza", "unitPrice": 40.0, "price": 40.0, "quantity": 1, "totalPrice": 45.0, "addition": 0, "discount": 0,
           "options": [{"name": "Borda", "price": 5.0, "quantity": 1, "totalPrice": 5.0, "addition": 0, "discount": 0}]}],
         "benefits": [{"target": "CART", "value": 4.5, "sponsorshipValues": [{"name": "MERCHANT", "value": 4.5}]}],
         "payments": {"methods": [{"type": "OFFLINE", "method": "CASH", "cash": {"changeFor": 50.0} }]},
         "total": {"orderAmount": 45.0, "subTotal": 45.0, "deliveryFee": 0} }
        """;


    public BridgeFixture()
    {
        int brokerPort = FreePort();
        _broker = Process.Start(new ProcessStartInfo("mosquitto", $"-p {brokerPort}") { UseShellExecute = false, RedirectStandardError = true })!;
        // Walks up from the test output folder until it finds the solution file, to locate the
        // schema script.
        string root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "PosSuite.sln"))) root = Path.GetDirectoryName(root)!;
        // Port 0 lets TdsServer choose its port, read back through Port; a new database file per
        // run keeps runs apart, and its password matches the connection string.
        _sql = new SqlServerStandIn.TdsServer(0, Path.Combine(Path.GetTempPath(), $"bridge-{Guid.NewGuid():N}.db"), "pw", [Path.Combine(root, "002_FennoRia/database/schema.sql")]);
        ConnectionString = $"Server=127.0.0.1,{_sql.Port};Database=pos;User Id=sa;Password=pw;Encrypt=False";
        _api = MarketplaceApi.MarketplaceApiProgram.Build(["--urls", "http://127.0.0.1:0", "--Merchants:" + Merchant, "Pizzaria Centro"], Market);
        // Blocking waits are used throughout because a constructor cannot await.
        _api.StartAsync().GetAwaiter().GetResult();
        // Set before the bridge host is built so the bridge reads the API's address, known only
        // now because the API started on port 0.
        Environment.SetEnvironmentVariable("IFOOD_BASE_URL", _api.Urls.First() + "/");

        var client = new HttpClient { BaseAddress = new Uri(_api.Urls.First()) };
        string Place(string json) => (string)JsonNode.Parse(client.PostAsync("/orders", new StringContent(json, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result)!["id"]!;
        NewOrder = Place(OrderJson("C-1", "Avenida Paulista", "-23.5505", "-46.633308"));
        // Same customer as the first order, with another street and no coordinates, so the bridge
        // must reuse the customer and add an address.
        SecondOrder = Place(OrderJson("C-1", "Rua do Ouro"));
        // An order the POS took earlier (its event was acknowledged then) and has since confirmed.
        ConfirmedOrder = Place(OrderJson("C-2", "Rua Augusta"));
        // With its events removed the bridge never imports this order itself; the status test
        // inserts its row directly.
        Market.Events.RemoveAll(e => e.orderId == ConfirmedOrder);
        // Store number 3 decides the code block asserted later, where the first customer and first
        // address get 300001.
        Execute("INSERT INTO VERSAO (LOJA) VALUES (3)");
        // The interruption runs from a minute ago to an hour ahead, so it is current when the
        // bridge sends it; the store test expects the column cleared and the store reported
        // closed.
        Execute($"INSERT INTO lojaifood (Codigo, ClientId, ClientSecret, Nome, MerchantId, NewInterruption) VALUES (1, '', '', 'Pizzaria Centro', '{Merchant}', " +
                $"'{{\"action\":\"INSERT\",\"id\":\"I-1\",\"description\":\"Pausa\",\"start\":\"{DateTime.UtcNow.AddMinutes(-1):O}\",\"end\":\"{DateTime.UtcNow.AddHours(1):O}\"}}')");

        _listener = new MqttClientFactory().CreateMqttClient();
        _listener.ApplicationMessageReceivedAsync += e => { lock (Topics) Topics.Add(e.ApplicationMessage.Topic); return Task.CompletedTask; };
        // Retries every 100 ms while the broker process starts; the filter lets the 51st failure
        // escape and fail the fixture.
        for (int i = 0; !_listener.IsConnected; i++)
        {
            try { _listener.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", brokerPort).Build()).Wait(); }
            catch (AggregateException) when (i < 50) { Thread.Sleep(100); }
        }
        _listener.SubscribeAsync(new MqttTopicFilterBuilder().WithTopic("#").Build()).Wait();

        _bridge = new WebApplicationFactory<global::FennoRia.Infrastructure.ZSConfiguration>().WithWebHostBuilder(b =>
        {
            b.UseSetting("ZSConfiguration:ConnectionString", ConnectionString);
            b.UseSetting("ZSConfiguration:ZSBroker:Port", brokerPort.ToString());
        });
        // Reading Services builds and starts the bridge host now, so its hosted services start at
        // fixture setup rather than inside the first test.
        _ = _bridge.Services;
    }

    public Task Publish(string topic) => _listener.PublishAsync(new MqttApplicationMessageBuilder().WithTopic(topic).WithPayload(topic).Build());

    public void Execute(string sql)
    {
        using var connection = new SqlConnection(ConnectionString);
        connection.Open();
        new SqlCommand(sql, connection).ExecuteNonQuery();
    }

    public object? Scalar(string sql)
    {
        using var connection = new SqlConnection(ConnectionString);
        connection.Open();
        return new SqlCommand(sql, connection).ExecuteScalar();
    }

    /// <summary>
    /// Waits up to 40 s for a condition the services' passes bring about.
    /// </summary>
    public static async Task Until(Func<bool> condition)
    {
        // At most 400 polls 100 ms apart; the final Assert re-evaluates the condition, so a
        // timeout fails as an assertion.
        for (int i = 0; i < 400 && !condition(); i++) await Task.Delay(100);
        Assert.True(condition());
    }

    public void Dispose()
    {
        // The bridge stops first so its services stop using the broker, database and API before
        // those go away.
        _bridge.Dispose();
        _listener.Dispose();
        _api.StopAsync().GetAwaiter().GetResult();
        _sql.Dispose();
        _broker.Kill();
    }
}

public class BridgeTests(BridgeFixture bridge) : IClassFixture<BridgeFixture>
{
    [Fact]
    public async Task ANewOrderAndItsCustomerComeIntoThePos()
    {
        await BridgeFixture.Until(() => bridge.Scalar($"SELECT COUNT(*) FROM ifood_items WHERE OrderId = '{bridge.NewOrder}'") is 2);
        Assert.Equal("PLACED", bridge.Scalar($"SELECT Status FROM ifood WHERE Reference = '{bridge.NewOrder}'"));
        // The customer gets the first code of store 3's block, and its link to the marketplace customer.
        Assert.Equal("Avenida Paulista, 100 - Centro|São Paulo - SP|01310|100", bridge.Scalar("SELECT Morada || '|' || Localidade || '|' || Codpostal || '|' || Codpostal1 FROM clientes WHERE Codigo = 300001"));
        Assert.Equal(300001, bridge.Scalar("SELECT Codigo FROM clientes_opcoes WHERE Opcao = 'IFOOD' AND Valor = 'C-1'"));
        // The merchant's benefit is split over the item's option (the item itself is priced).
        Assert.Equal(4.5, Convert.ToDouble(bridge.Scalar($"SELECT Voucher FROM ifood WHERE Reference = '{bridge.NewOrder}'")));
        // The coordinates keep the six decimals of their columns.
        Assert.Equal("-23.5505|-46.633308", bridge.Scalar($"SELECT DeliveryLatitude || '|' || DeliveryLongitude FROM ifood WHERE Reference = '{bridge.NewOrder}'"));
        // An emptied event list shows the bridge acknowledged every event it read.
        await BridgeFixture.Until(() => bridge.Market.Events.Count == 0);
        await BridgeFixture.Until(() => { lock (bridge.Topics) return bridge.Topics.Contains("ifood_velsato_notify"); });
    }

    [Fact]
    public async Task ASecondOrderOfTheCustomerKeepsTheCustomerAndAddsItsAddress()
    {
        await BridgeFixture.Until(() => bridge.Scalar($"SELECT COUNT(*) FROM ifood_items WHERE OrderId = '{bridge.SecondOrder}'") is 2);
        // One customer only: the second order reuses C-1, and C-2's order was never imported.
        Assert.Equal(1, bridge.Scalar("SELECT COUNT(*) FROM clientes"));
        // The new address gets the first code of the store's block for addresses, and the order points at it.
        Assert.Equal("Rua do Ouro, 100 - Centro", bridge.Scalar("SELECT Morada FROM clientes_moradas WHERE Codigo = 300001 AND Cliente = 300001"));
        Assert.Equal(300001, bridge.Scalar($"SELECT CodMorada FROM ifood WHERE Reference = '{bridge.SecondOrder}'"));
    }

    [Fact]
    public async Task AStatusTheUserChangedGoesBackToTheMarketplace()
    {
        // After the first pass found nothing to send, the POS confirms the order and says so on the broker: the status
        // goes out at once, not on the next 60 s pass.
        string log = Path.Combine(AppContext.BaseDirectory, "logs", $"FennoRia-{DateTime.Now:yyyyMMdd}.log");
        // Waiting for a pass that found nothing to send ensures the row inserted next goes out
        // through the broker message, not through that pass.
        await BridgeFixture.Until(() => File.Exists(log) && File.ReadAllText(log).Contains("notificar ao Ifood. Total: 0"));
        bridge.Execute($"INSERT INTO ifood (Reference, ShortReference, CreatedAt, OrderType, MerchantId, Status, StatusConcluded) VALUES ('{bridge.ConfirmedOrder}', '0002', '{DateTime.Now:yyyy-MM-dd HH:mm:ss}', 'DELIVERY', '{BridgeFixture.Merchant}', 'CONFIRMED', 'N')");
        await bridge.Publish("ifood_notify");
        await BridgeFixture.Until(() => { lock (bridge.Market) return (string?)bridge.Market.Orders[bridge.ConfirmedOrder]["status"] == "CONFIRMED"; });
        await BridgeFixture.Until(() => "S".Equals(bridge.Scalar($"SELECT StatusConcluded FROM ifood WHERE Reference = '{bridge.ConfirmedOrder}'")));
        // The bridge says so in turn.
        await BridgeFixture.Until(() => { lock (bridge.Topics) return bridge.Topics.Count(t => t == "ifood_notify") >= 2; });
        // A cancellation the POS refuses is denied on the marketplace, where the order stays confirmed.
        bridge.Execute($"UPDATE ifood SET Status = 'CANCELLATION_REQUEST_FAILED', StatusConcluded = 'N' WHERE Reference = '{bridge.ConfirmedOrder}'");
        await bridge.Publish("ifood_notify");
        await BridgeFixture.Until(() => "S".Equals(bridge.Scalar($"SELECT StatusConcluded FROM ifood WHERE Reference = '{bridge.ConfirmedOrder}'")));
        lock (bridge.Market) Assert.Equal("CONFIRMED", (string?)bridge.Market.Orders[bridge.ConfirmedOrder]["status"]);
    }

    [Fact]
    public async Task TheStoreTakesItsStatusAndSendsItsInterruption()
    {
        // A NULL NewInterruption shows the bridge sent and cleared the seeded interruption; the
        // asserts after it expect the store status, the closed state on both sides and the
        // interruption id kept in Interruptions.
        await BridgeFixture.Until(() => bridge.Scalar("SELECT NewInterruption FROM lojaifood WHERE Codigo = 1") is DBNull);
        Assert.Equal("SIM", bridge.Scalar("SELECT Status FROM lojaifood WHERE Codigo = 1"));
        Assert.Equal("CLOSED", bridge.Market.Status(BridgeFixture.Merchant));
        await BridgeFixture.Until(() => "CLOSED".Equals(bridge.Scalar("SELECT ValidateState FROM lojaifood WHERE Codigo = 1")));
        Assert.Contains("\"I-1\"", (string)bridge.Scalar("SELECT Interruptions FROM lojaifood WHERE Codigo = 1")!);
        await BridgeFixture.Until(() => { lock (bridge.Topics) return bridge.Topics.Contains("ifood_velsato_store_notify"); });
    }

    [Fact]
    public async Task AWaitingOrderRaisesTheAlertAndTheServiceGoesOn()
    {
        string log = Path.Combine(AppContext.BaseDirectory, "logs", $"FennoRia-{DateTime.Now:yyyyMMdd}.log");
        // Passes once the day's log records the line for waiting orders with its sound file.
        await BridgeFixture.Until(() => File.Exists(log) && File.ReadAllText(log).Contains("Pedidos a aguardar: ringtone.wav"));
    }
}

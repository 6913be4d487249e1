/*
 * Drives each terminal model through the host's /TPAs routes against the terminal program that the
 * shared HostFixture started, checking a successful job and the refusals that follow it. Job posts
 * a request built from a model name, its TPAConfigs JSON and extra fields. It then polls GetStatus
 * until the job reports Success or Error, and returns the status, the last terminal message, the
 * content and the customer receipt. Several tests feed one job's content or receipt into the next,
 * so a refund comes after its purchase. Sharing the collection with HostTests, these tests run one
 * at a time with them on the one host.
 */
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

namespace Tests.Net10.Host;

/// <summary>
/// Each driver's jobs through the started host, against the terminal stand-in: a caller posts the job, then polls
/// GetStatus until the job ends.
/// </summary>
[Collection("TPA responses")]
public class TpaDriverTests(HostFixture host)
{
    /// <summary>
    /// Same admin login headers as HostTests, on a new client for each request.
    /// </summary>
    private HttpClient User()
    {
        var client = host.CreateClient();
        client.DefaultRequestHeaders.Add("user", "admin");
        client.DefaultRequestHeaders.Add("password", "admin");
        return client;
    }

    /// <summary>
    /// Returns the raw response text, which for Connect and RemoveDevice is a bare true or false
    /// and for job routes a JSON object holding the id.
    /// </summary>
    private async Task<string> Post(string route, string json) =>
        await (await User().PostAsync("/TPAs/" + route, new StringContent(json, Encoding.UTF8, "application/json"))).Content.ReadAsStringAsync();

    /// <summary>
    /// Runs a job to its end: (status, message, content, customer receipt).
    /// </summary>
    private async Task<(string Status, string Message, string? Content, string? Receipt)> Job(string route, string model, string configs, string extra = "")
    {
        // extra begins with a comma, so its fields become siblings of Model and TPAConfigs; e.g.
        // Purchase(1250) gives {"Model":m,"TPAConfigs":c,"Purchase":{"Cents":1250}}.
        string id = (string)JsonNode.Parse(await Post(route, $"{{\"Model\":\"{model}\",\"TPAConfigs\":{configs}{extra}}}"))!["id"]!;
        // At most 300 polls, back to back with no pause; a job that has not ended by then fails
        // the test with a TimeoutException naming the route and the model.
        for (int i = 0; i < 300; i++)
        {
            var state = JsonNode.Parse(await User().GetStringAsync($"/TPAs/GetStatus/{id}"))!;
            if ((string)state["status"]! is "Success" or "Error")
                return ((string)state["status"]!, (string)state["lastTPAMessage"]!, (string?)state["content"], (string?)state["customerReceipt"]);
        }
        throw new TimeoutException(route + " " + model);
    }

    /// <summary>
    /// A fragment meant for Job's extra argument, so it begins with a comma.
    /// </summary>
    private static string Purchase(int cents) => $",\"Purchase\":{{\"Cents\":{cents}}}";

    /// <summary>
    /// Serialize quotes and escapes the reference, or writes null when it is null; Refund("1", 300)
    /// gives ,"Refund":{"Reference":"1","ReturnAmountCents":300}.
    /// </summary>
    private static string Refund(string? reference, int cents) =>
        $",\"Refund\":{{\"Reference\":{System.Text.Json.JsonSerializer.Serialize(reference)},\"ReturnAmountCents\":{cents}}}";

    [Fact]
    public async Task Comercia()
    {
        const string device = "{\"ApiUrl\":\"127.0.0.1\",\"LanguageCode\":\"PT-pt\"}";
        // The purchase's content serves as the reference for the refunds and the last-transaction
        // check below.
        var paid = await Job("Purchase", "comercia", device, Purchase(1250));
        Assert.Equal("Success", paid.Status);
        // With an empty OriginalId, the job returns the purchase just made, so its content equals
        // paid.Content.
        var last = await Job("LastTransaction", "comercia", device, ",\"LastTransaction\":{\"OriginalId\":\"\"}");
        Assert.Equal(("Success", paid.Content), (last.Status, last.Content));
        Assert.Equal("Success", (await Job("Refund", "comercia", device, Refund(paid.Content, 1250))).Status);
        // After the full 1250 cents were returned, a further 1 cent on the same reference ends in
        // Error.
        Assert.Equal("Error", (await Job("Refund", "comercia", device, Refund(paid.Content, 1))).Status);
        // 200000 cents is above the AmountLimitCents of 100000 that the fixture gave the terminal
        // program; the other tests use this amount for their refused purchases too.
        Assert.Equal("Error", (await Job("Purchase", "comercia", device, Purchase(200000))).Status);
        Assert.Equal("true", await Post("Connect", $"{{\"Model\":\"comercia\",\"TPAConfigs\":{device}}}"));
        // This close comes after the purchase and refund above, and the next close depends on it
        // having run.
        Assert.Equal("Success", (await Job("ClosePeriod", "comercia", device)).Status);
        // nothing left to close: the terminal refuses
        Assert.Equal("Error", (await Job("ClosePeriod", "comercia", device)).Status);
    }

    [Fact]
    public async Task MBConnect()
    {
        const string device = "{\"DeviceIP\":\"127.0.0.1\"}";
        var paid = await Job("Purchase", "mb_connect", device, Purchase(700));
        Assert.Equal("PAGAMENTO EFETUADO", paid.Message);
        Assert.Equal("Success", (await Job("Refund", "mb_connect", device, Refund(paid.Content, 700))).Status);
        // Refunding the same reference a second time ends in Error.
        Assert.Equal("Error", (await Job("Refund", "mb_connect", device, Refund(paid.Content, 700))).Status);
    }

    [Fact]
    public async Task Paytef()
    {
        const string device = "{\"DeviceIP\":\"127.0.0.1\",\"LanguageCode\":\"PT-pt\"}";
        var paid = await Job("Purchase", "paytef", device, Purchase(300));
        Assert.Equal("Success", paid.Status);
        Assert.Equal("Success", (await Job("Refund", "paytef", device, Refund(paid.Content, 300))).Status);
        // The reference "1" was produced by no purchase, so the refund is refused with this
        // message.
        Assert.Equal("REFERÊNCIA DESCONHECIDA", (await Job("Refund", "paytef", device, Refund("1", 300))).Message);
        // No terminal answers at this address.
        Assert.Equal("Error", (await Job("Purchase", "paytef", "{\"DeviceIP\":\"127.0.0.9\",\"LanguageCode\":\"PT-pt\"}", Purchase(300))).Status);
    }

    [Fact]
    public async Task Paybyrd()
    {
        const string gateway = "{\"ApiKey\":\"k\",\"TerminalSerialNumber\":\"T1\",\"Loja\":\"1\",\"NumPosto\":\"1\",\"SerNum\":\"S\"}";
        // The gateway addresses the fixture put in the environment all point at port 8887, where
        // the terminal program answers.
        Assert.Equal("Success", (await Job("Purchase", "paybyrd", gateway, Purchase(800))).Status);
        Assert.StartsWith("PAGAMENTO NÃO EFETUADO", (await Job("Purchase", "paybyrd", gateway, Purchase(200000))).Message);
    }

    [Fact]
    public async Task VivaWalletThroughTheGateway()
    {
        const string isv = "{\"ApiEnvironment\":1,\"ApiKey\":\"k\",\"ApiSecret\":\"s\",\"CashRegisterId\":\"c\",\"LanguageCode\":\"PT-pt\",\"MerchantId\":\"m\",\"SourceCode\":\"1\",\"TerminalSerialNumber\":\"T1\",\"Loja\":\"1\",\"SerNum\":\"S\",\"Posto\":1,\"ISVMode\":0}";
        var paid = await Job("Purchase", "vivawallet_evrara", isv, Purchase(650));
        Assert.Equal("Success", paid.Status);
        Assert.Equal("Success", (await Job("Refund", "vivawallet_evrara", isv, Refund(paid.Content, 650))).Status);
        Assert.Equal("FALHA NO PAGAMENTO", (await Job("Purchase", "vivawallet_evrara", isv, Purchase(200000))).Message);
        // The same settings with ISVMode switched from 0 to 1, by text replacement on the JSON,
        // must also pay.
        Assert.Equal("Success", (await Job("Purchase", "vivawallet_evrara", isv.Replace("\"ISVMode\":0", "\"ISVMode\":1"), Purchase(650))).Status);
    }

    [Fact]
    public async Task SumUp()
    {
        const string gateway = "{\"ApiEnvironment\":1,\"LanguageCode\":\"PT-pt\",\"MerchantId\":\"m\",\"TerminalSerialNumber\":\"D4321\",\"Loja\":\"1\",\"SerNum\":\"S\",\"Posto\":1}";
        string Model(string extra = "") => $"{{\"Model\":\"sumup\",\"TPAConfigs\":{gateway}{extra}}}";
        // Before pairing, Connect reports false.
        Assert.Equal("false", await Post("Connect", Model()));
        // Pairing device 4321 makes GetDevices list it as D4321, the TerminalSerialNumber in the
        // settings, and the purchase below depends on this pairing.
        Assert.Contains("\"isPaired\":true", await Post("PairDevice", Model(",\"Connect\":{\"DeviceId\":\"4321\",\"DeviceName\":\"Caixa\"}")));
        Assert.Contains("\"deviceId\":\"D4321\"", await Post("GetDevices", Model()));
        var paid = await Job("Purchase", "sumup", gateway, Purchase(555));
        Assert.Equal("Success", paid.Status);
        Assert.Equal("Success", (await Job("Refund", "sumup", gateway, Refund(paid.Content, 555))).Status);
        // Removing the device returns the model to the unpaired state, so Connect is false again
        // and the next purchase ends in Error with the no-connection message.
        Assert.Equal("true", await Post("RemoveDevice", Model(",\"Connect\":{\"DeviceId\":\"D4321\"}")));
        Assert.Equal("false", await Post("Connect", Model()));
        var unpaired = await Job("Purchase", "sumup", gateway, Purchase(555));
        Assert.Equal(("Error", "SEM LIGAÇÃO AO DISPOSITIVO"), (unpaired.Status, unpaired.Message));
    }

    [Fact]
    public async Task Revolut()
    {
        const string api = "{\"ApiKey\":\"k\",\"LocationId\":\"LOC1\",\"Sandbox\":true,\"Loja\":\"1\",\"SerNum\":\"S\",\"Posto\":1}";
        var paid = await Job("Purchase", "revolut", api, Purchase(1500));
        Assert.Equal("PAGAMENTO EFECTUADO - VISA 4242", paid.Message);
        Assert.Equal("Success", (await Job("Refund", "revolut", api, Refund(paid.Content, 1500))).Status);
        // A second refund of the same reference fails with this message.
        Assert.Equal("FALHA NA DEVOLUCAO", (await Job("Refund", "revolut", api, Refund(paid.Content, 1500))).Message);
        Assert.Equal("PAGAMENTO RECUSADO", (await Job("Purchase", "revolut", api, Purchase(200000))).Message);
        // These two routes return the gateway's lists directly in the response, with no job to
        // poll.
        Assert.Contains("\"deviceId\":\"TERM1\"", await Post("GetDevices", $"{{\"Model\":\"revolut\",\"TPAConfigs\":{api}}}"));
        Assert.Contains("\"id\":\"LOC1\"", await Post("GetLocations", $"{{\"Model\":\"revolut\",\"TPAConfigs\":{api}}}"));
    }

    [Fact]
    public async Task VivaWallet()
    {
        const string api = "{\"ClientId\":\"c\",\"ClientSecret\":\"s\",\"DeviceIP\":\"127.0.0.1\",\"LanguageCode\":\"PT-pt\",\"SourceCode\":\"1\"}";
        var paid = await Job("Purchase", "vivawallet", api, Purchase(1250));
        Assert.Equal("Success", paid.Status);
        Assert.Equal("Success", (await Job("Refund", "vivawallet", api, Refund(paid.Content, 1250))).Status);
        // An amount over the terminal program's limit ends with the message Canceled here, and an
        // order of 0 cents gets a different message.
        Assert.Equal("Canceled", (await Job("Purchase", "vivawallet", api, Purchase(200000))).Message);
        // the service refuses an order of no amount and the cancel of an unknown order
        Assert.Equal("FALHA NO PAGAMENTO", (await Job("Purchase", "vivawallet", api, Purchase(0))).Message);
        Assert.Equal("FALHA NA DEVOLUÇÃO", (await Job("Refund", "vivawallet", api, Refund("1", 100))).Message);
    }

    [Fact]
    public async Task IngenicoOverTcp()
    {
        // The fixture passed 0 for this port, so the test reads the port in use back from the
        // terminal program.
        string device = $"{{\"DeviceIP\":\"127.0.0.1\",\"Port\":{PaymentTerminals.PaymentTerminalsProgram.IngenicoPort}}}";
        Assert.Equal("Success", (await Job("SupervisorMode", "ingenico_zone", device)).Status);
        // Port 1 is not where the terminal program serves, so the job ends in Error.
        Assert.Equal("Error", (await Job("SupervisorMode", "ingenico_zone", "{\"DeviceIP\":\"127.0.0.1\",\"Port\":1}")).Status);
    }

    [Fact]
    public async Task VerifoneP630ThroughItsSdk()
    {
        const string device = "{\"DeviceIP\":\"127.0.0.1\",\"LanguageCode\":\"PT-pt\"}";
        var paid = await Job("Purchase", "verifone_p630", device, Purchase(100));
        Assert.Equal("APPROVED", paid.Message);
        // This model's content is JSON, and the refund needs only its reference field.
        string reference = (string)JsonNode.Parse(paid.Content!)!["reference"]!;
        Assert.Equal("Success", (await Job("Refund", "verifone_p630", device, Refund(reference, 100))).Status);
        // Refunding the same reference again is answered with DECLINED.
        Assert.Equal("DECLINED", (await Job("Refund", "verifone_p630", device, Refund(reference, 100))).Message);
        Assert.Equal("SUPERVISOR", (await Job("SupervisorMode", "verifone_p630", device)).Message);
        // Details is a GET that takes the model in the path and the device address as a query
        // value.
        Assert.Equal("tcpip", (string)JsonNode.Parse(await User().GetStringAsync("/TPAs/Details/verifone_p630?deviceIp=127.0.0.1"))!["connectionType"]!);
    }

    [Fact]
    public async Task VerifoneVXOverItsSerialLine()
    {
        // PortNumber 7 pairs with the COM7 path the fixture gave the terminal program through
        // --VerifoneVX.
        const string device = "{\"PortNumber\":7,\"BaudRate\":9600}";
        var paid = await Job("Purchase", "verifone_vx", device, Purchase(1250));
        Assert.Equal("SUCESSO", paid.Message);
        // The 1250 cents show on the receipt as 12.50 EUR.
        Assert.Contains("12.50 EUR", paid.Receipt);
        Assert.Equal("RECUSADO PELA LORDERIO (78)", (await Job("Purchase", "verifone_vx", device, Purchase(200000))).Message);
        // This model refuses refunds, whatever the reference, with this message.
        Assert.Equal("FUNÇÃO NÃO SUPORTADA", (await Job("Refund", "verifone_vx", device, Refund("1", 100))).Message);
        Assert.Equal("Success", (await Job("OpenPeriod", "verifone_vx", device)).Status);
        Assert.Equal("Success", (await Job("ClosePeriod", "verifone_vx", device)).Status);
        Assert.Equal("Ok", (await Job("SupervisorMode", "verifone_vx", device)).Message);
    }

    [Fact]
    public async Task VerifoneP400OverItsSerialLine()
    {
        // PortNumber 8 pairs with the COM8 path the fixture gave the terminal program through
        // --VerifoneP400.
        const string device = "{\"PortNumber\":8,\"BaudRate\":9600}";
        var paid = await Job("Purchase", "verifone_p400", device, Purchase(900));
        Assert.Equal("SUCESSO", paid.Message);
        // The reference comes from the receipt line that starts with "REF ", with those four
        // characters dropped, so "REF 123" gives "123"; Single throws if the receipt has no such
        // line or more than one.
        string reference = paid.Receipt!.Split('\n').Single(line => line.StartsWith("REF "))[4..];
        Assert.Equal("Success", (await Job("Refund", "verifone_p400", device, Refund(reference, 900))).Status);
        Assert.Equal("RECUSADO PELA LORDERIO (78)", (await Job("Refund", "verifone_p400", device, Refund(reference, 900))).Message);
        Assert.Equal("Success", (await Job("ClosePeriod", "verifone_p400", device)).Status);
        Assert.Equal("SUPERVISOR", (await Job("SupervisorMode", "verifone_p400", device)).Message);
        // The driver reports success first, then reads the terminal's reply; let it end before the next job.
        await Task.Delay(2500);
    }
}

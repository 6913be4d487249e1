/*
 * Runs the connector against a local realtime-database server started once per test class on a
 * free port. The server's address goes into the two environment variables before any test
 * constructs a connector. Each test gets a new connector whose log lines are queued and read in
 * order. The restaurant side writes through WriteAsync, which gets a token for the instance and
 * then sends the request under Instances/{instance}. Tests use it both to feed the connector and
 * to read back what it left in the database.
 */
using System.Collections.Concurrent;
using System.Net.Http.Json;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace Tests.Net10.ZalvoTo;

public sealed class RealtimeDatabaseFixture : IDisposable
{
    public WebApplication App { get; }
    public string Url { get; }
    public HttpClient Http { get; } = new();

    public RealtimeDatabaseFixture()
    {
        // Port 0 lets the server pick a free port; Url holds the address it bound.
        App = FirebaseServer.RealtimeDatabase.Build(["--urls", "http://127.0.0.1:0"]);
        App.StartAsync().GetAwaiter().GetResult();
        Url = App.Urls.First();
        Environment.SetEnvironmentVariable("ZALVOTO_FIREBASE_URL", Url + "/");
        Environment.SetEnvironmentVariable("ZALVOTO_TOKEN_URL", Url + "/token");
    }

    // The restaurant side: a token for the instance, then a write under it.
    public async Task<string> WriteAsync(string instance, string path, HttpMethod method, string json)
    {
        var tokenRequest = new HttpRequestMessage(HttpMethod.Post, Url + "/token") { Content = JsonContent.Create(new { uid = instance }) };
        tokenRequest.Headers.Add("X-POS-KEY", "YOUR_POS_KEY");
        var token = await (await Http.SendAsync(tokenRequest)).Content.ReadFromJsonAsync<Dictionary<string, string>>();
        // A GET carries no body; the response text is returned, and a deleted node reads back as
        // null.
        var response = await Http.SendAsync(new HttpRequestMessage(method, $"{Url}/Instances/{instance}/{path}.json?auth={token!["token"]}")
        {
            Content = method == HttpMethod.Get ? null : new StringContent(json, Encoding.UTF8, "application/json"),
        });
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadAsStringAsync();
    }

    public void Dispose() => App.StopAsync().GetAwaiter().GetResult();
}

public class ZalvoToTests : IClassFixture<RealtimeDatabaseFixture>
{
    private readonly RealtimeDatabaseFixture db;
    private readonly BlockingCollection<string> logs = new();
    private readonly BlockingCollection<string> received = new();
    private readonly global::ZalvoTo.ZalvoTo connector = new();

    public ZalvoToTests(RealtimeDatabaseFixture db)
    {
        this.db = db;
        connector.Initialize(logs.Add);
    }

    private void WaitForLog(string start)
    {
        // Each line taken is consumed, so a later wait only sees lines logged after the match; it
        // fails once ten seconds pass with no new line.
        while (logs.TryTake(out var line, TimeSpan.FromSeconds(10)))
            if (line.StartsWith(start)) return;
        Assert.Fail($"no log line starting with '{start}'");
    }

    [Fact]
    public async Task RestaurantLinkReportsTheCustomerWrittenUnderTheLink()
    {
        connector.RestaurantLink("inst-link", received.Add);
        // Waiting for this line makes the write below happen only after the connector is
        // listening.
        WaitForLog("Listening for poslink requests");

        await db.WriteAsync("inst-link", "Link", HttpMethod.Put, "\"CUST42\"");

        Assert.True(received.TryTake(out var customer, TimeSpan.FromSeconds(10)));
        Assert.Equal("CUST42", customer);
        connector.CancelRestaurantLink();
    }

    [Fact]
    public async Task ReservationsReachTheCallbackAndAreRemovedUntilUnsubscribed()
    {
        connector.ListenForReservations("inst-res", received.Add);
        WaitForLog("Listening for reservations");

        await db.WriteAsync("inst-res", "Arrivals", HttpMethod.Post, "{\"payload\":\"table for 2\"}");
        Assert.True(received.TryTake(out var payload, TimeSpan.FromSeconds(10)));
        Assert.Equal("table for 2", payload);
        WaitForLog("Reservation received");
        // Polls up to 50 times at 100 ms, about five seconds, until the connector has deleted the
        // arrival and the node reads null.
        for (int i = 0; i < 50 && await db.WriteAsync("inst-res", "Arrivals", HttpMethod.Get, "") != "null"; i++) await Task.Delay(100);
        Assert.Equal("null", await db.WriteAsync("inst-res", "Arrivals", HttpMethod.Get, ""));

        connector.Unsubsribe();
        await db.WriteAsync("inst-res", "Arrivals", HttpMethod.Post, "{\"payload\":\"late\"}");
        // After Unsubsribe the post reaches no callback within a second and stays in the database.
        Assert.False(received.TryTake(out _, TimeSpan.FromSeconds(1)));
        Assert.Contains("late", await db.WriteAsync("inst-res", "Arrivals", HttpMethod.Get, ""));
    }

    [Fact]
    public async Task ARefusedTokenIsLoggedAndNoStreamStarts()
    {
        // With the server's PosKey changed, the connector's token requests are refused; the
        // finally clears it before the test's own write, which needs a token.
        db.App.Configuration["PosKey"] = "another key";
        try
        {
            connector.ListenForReservations("inst-refused", received.Add);
            WaitForLog("Error: ");
            // A link whose first delete is refused logs the error; the host process goes on.
            connector.RestaurantLink("inst-refused", received.Add);
            // The first Error line was consumed above, so this waits for a second one, from the
            // link.
            WaitForLog("Error: ");
        }
        finally { db.App.Configuration["PosKey"] = null; }

        await db.WriteAsync("inst-refused", "Arrivals", HttpMethod.Post, "{\"payload\":\"x\"}");
        Assert.False(received.TryTake(out _, TimeSpan.FromSeconds(1)));
    }
}

// Stand-in for the delivery marketplace's merchant API (which can't be reached here): one loopback web program that
// keeps the merchants, their interruptions, the orders and the events the bridge polls. A token comes from the
// client credentials it is started with; every other call wants it. POST /orders places an order (the customer's
// side, for the README and tests): it gets an id and a PLACED event. The status actions move the order on
// (confirm, startPreparation, readyToPickup, dispatch, requestCancellation, acceptedCancelation; denyCancellation
// leaves it as it is) and are refused from a status that does not allow them. A merchant is CLOSED while one of its
// interruptions is running.
// Start: dotnet MarketplaceApi.dll --urls http://127.0.0.1:5600 --ClientId fennoria --ClientSecret s3cret
//        --Merchants:<merchant id> "<name>" [--Merchants:<id> "<name>" ...]
using System.Text.Json.Nodes;

namespace MarketplaceApi;

public class Marketplace
{
    public record Event(string id, string code, string fullCode, string orderId, string merchantId, string createdAt);

    public Dictionary<string, string> Merchants { get; } = new();
    public Dictionary<string, List<JsonObject>> Interruptions { get; } = new();
    public Dictionary<string, JsonObject> Orders { get; } = new();
    public List<Event> Events { get; } = new();
    public HashSet<string> Tokens { get; } = new();

    // The status each action moves an order to, and the statuses it may come from.
    public static readonly Dictionary<string, (string? To, string[] From)> Actions = new()
    {
        ["confirm"] = ("CONFIRMED", ["PLACED"]),
        ["startPreparation"] = ("PREPARATION_STARTED", ["CONFIRMED"]),
        ["readyToPickup"] = ("READY_TO_PICKUP", ["CONFIRMED", "PREPARATION_STARTED"]),
        ["dispatch"] = ("DISPATCHED", ["CONFIRMED", "PREPARATION_STARTED", "READY_TO_PICKUP"]),
        ["requestCancellation"] = ("CANCELLED", ["PLACED", "CONFIRMED", "PREPARATION_STARTED", "READY_TO_PICKUP"]),
        ["acceptedCancelation"] = ("CANCELLED", ["PLACED", "CONFIRMED", "PREPARATION_STARTED", "READY_TO_PICKUP", "DISPATCHED"]),
        ["denyCancellation"] = (null, ["PLACED", "CONFIRMED", "PREPARATION_STARTED", "READY_TO_PICKUP", "DISPATCHED"]),
    };

    public string Status(string merchantId)
    {
        var now = DateTime.UtcNow;
        lock (this)
            return Interruptions.GetValueOrDefault(merchantId, []).Any(i =>
                DateTime.Parse((string)i["start"]!).ToUniversalTime() <= now && now <= DateTime.Parse((string)i["end"]!).ToUniversalTime()) ? "CLOSED" : "OK";
    }
}

public static class MarketplaceApiProgram
{
    private static IResult Error(int status, string message) => Results.Json(new { error = new { code = status.ToString(), message } }, statusCode: status);

    public static WebApplication Build(string[] args, Marketplace market)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        foreach (var merchant in app.Configuration.GetSection("Merchants").GetChildren())
            market.Merchants[merchant.Key] = merchant.Value ?? merchant.Key;
        string clientId = app.Configuration["ClientId"] ?? "fennoria", clientSecret = app.Configuration["ClientSecret"] ?? "s3cret";

        app.MapPost("/authentication/v1.0/oauth/token", (HttpRequest r) =>
        {
            var form = r.Form;
            if (form["grantType"] != "client_credentials" || form["clientId"] != clientId || form["clientSecret"] != clientSecret)
                return Error(401, "Invalid client credentials");
            // Each token stays valid for the whole run and is never checked against the
            // 21600-second expiry the answer reports, unlike a real OAuth token endpoint, whose
            // tokens stop working once expiresIn has passed.
            string token = Guid.NewGuid().ToString("N");
            lock (market) market.Tokens.Add(token);
            return Results.Json(new { accessToken = token, type = "bearer", expiresIn = 21600 });
        });
        // Every other marketplace call wants a token it issued.
        app.Use(async (context, next) =>
        {
            string path = context.Request.Path.Value ?? "";
            string auth = context.Request.Headers.Authorization.ToString();
            bool known;
            lock (market) known = auth.Length > 7 && market.Tokens.Contains(auth[7..]) && auth[..7].Equals("bearer ", StringComparison.OrdinalIgnoreCase);
            if ((path.StartsWith("/merchant/") || path.StartsWith("/order/")) && !known)
                await Error(401, "Invalid token").ExecuteAsync(context);
            else
                await next();
        });
        MapMerchants(app, market);
        MapOrders(app, market);
        return app;
    }

    public static void Main(string[] args) => Build(args, new Marketplace()).Run();

    private static void MapMerchants(WebApplication app, Marketplace market)
    {
        const string merchants = "/merchant/v1.0/merchants";
        app.MapGet(merchants, () => { lock (market) return Results.Json(market.Merchants.Select(m => new { id = m.Key, name = m.Value }).ToList()); });
        app.MapGet(merchants + "/{id}", (string id) =>
        {
            lock (market) return market.Merchants.TryGetValue(id, out var name) ? Results.Json(new { id, name }) : Error(404, "Merchant not found");
        });
        app.MapGet(merchants + "/{id}/status", (string id) =>
        {
            if (!market.Merchants.ContainsKey(id)) return Error(404, "Merchant not found");
            string state = market.Status(id);
            var message = state == "OK" ? null : new { title = "Loja fechada", subtitle = "Interrupção em curso", description = "A loja está em pausa." };
            return Results.Json(new[]
            {
                new
                {
                    operation = "DELIVERY", state, reopenable = new { reopenable = state == "CLOSED" }, message,
                    validations = new[] { new { id = "is-connected", state = "OK", message = (object?)null }, new { id = "unavailabilities", state, message = (object?)message } },
                },
            });
        });
        app.MapGet(merchants + "/{id}/interruptions", (string id) =>
        {
            lock (market) return Results.Json(market.Interruptions.GetValueOrDefault(id, []));
        });
        app.MapPost(merchants + "/{id}/interruptions", async (string id, HttpRequest r) =>
        {
            var body = (await JsonNode.ParseAsync(r.Body))?.AsObject();
            if (body == null || !DateTime.TryParse((string?)body["start"], out var start) || !DateTime.TryParse((string?)body["end"], out var end) || end <= start)
                return Error(400, "An interruption needs a start before its end");
            var interruption = new JsonObject
            {
                ["id"] = (string?)body["id"] ?? Guid.NewGuid().ToString(),
                ["description"] = (string?)body["description"],
                ["start"] = (string?)body["start"],
                ["end"] = (string?)body["end"],
            };
            lock (market)
            {
                if (!market.Interruptions.TryGetValue(id, out var list)) market.Interruptions[id] = list = [];
                list.Add(interruption);
            }
            return Results.Json(interruption, statusCode: 201);
        });
        app.MapDelete(merchants + "/{id}/interruptions/{interruptionId}", (string id, string interruptionId) =>
        {
            lock (market)
                return market.Interruptions.GetValueOrDefault(id, []).RemoveAll(i => (string?)i["id"] == interruptionId) > 0 ? Results.NoContent() : Error(404, "Interruption not found");
        });
    }

    private static void MapOrders(WebApplication app, Marketplace market)
    {
        // The customer's side: places an order for a merchant and raises its PLACED event.
        app.MapPost("/orders", async (HttpRequest r) =>
        {
            var order = (await JsonNode.ParseAsync(r.Body))!.AsObject();
            string merchantId = (string)order["merchant"]!["id"]!;
            if (!market.Merchants.ContainsKey(merchantId)) return Error(404, "Merchant not found");
            lock (market)
            {
                string id = Guid.NewGuid().ToString();
                order["id"] = id;
                order["displayId"] = (market.Orders.Count + 1).ToString("D4");
                order["createdAt"] = DateTime.UtcNow.ToString("O");
                order["status"] = "PLACED";
                order["merchant"]!["name"] = market.Merchants[merchantId];
                market.Orders[id] = order;
                market.Events.Add(new(Guid.NewGuid().ToString(), "PLC", "PLACED", id, merchantId, DateTime.UtcNow.ToString("O")));
                return Results.Json(order, statusCode: 201);
            }
        });
        app.MapGet("/order/v1.0/events:polling", (HttpRequest r) =>
        {
            var merchants = r.Headers["x-polling-merchants"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries);
            var types = r.Query["types"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries);
            lock (market)
            {
                var events = market.Events.Where(e => merchants.Contains(e.merchantId) && (types.Length == 0 || types.Contains(e.code))).ToList();
                return events.Count == 0 ? Results.NoContent() : Results.Json(events);
            }
        });
        app.MapPost("/order/v1.0/events/acknowledgment", async (HttpRequest r) =>
        {
            var ids = (await JsonNode.ParseAsync(r.Body))!.AsArray().Select(e => (string?)e!["id"]).ToHashSet();
            lock (market) market.Events.RemoveAll(e => ids.Contains(e.id));
            return Results.Accepted();
        });
        app.MapGet("/order/v1.0/orders/{id}", (string id) =>
        {
            lock (market) return market.Orders.TryGetValue(id, out var order) ? Results.Json(order) : Error(404, "Order not found");
        });
        app.MapPost("/order/v1.0/orders/{id}/{action}", async (string id, string action, HttpRequest r) =>
        {
            if (!Marketplace.Actions.TryGetValue(action, out var move)) return Error(404, "Unknown action");
            var body = (await JsonNode.ParseAsync(r.Body))?.AsObject();
            lock (market)
            {
                if (!market.Orders.TryGetValue(id, out var order)) return Error(404, "Order not found");
                if (!move.From.Contains((string)order["status"]!)) return Error(400, $"Order is {order["status"]}");
                if (action == "requestCancellation")
                {
                    if (string.IsNullOrEmpty((string?)body?["cancellationCode"])) return Error(400, "A cancellation needs its code");
                    order["cancellation"] = new JsonObject { ["code"] = (string?)body!["cancellationCode"], ["details"] = (string?)body["details"] };
                }
                if (move.To != null) order["status"] = move.To;
                return Results.Accepted();
            }
        });
    }
}

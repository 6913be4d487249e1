// Stand-in for the realtime database and the token service ZalvoTo uses (neither can be reached here):
// POST /token issues a token for an instance when the X-POS-KEY header matches; "/<path>.json" keeps a JSON tree
// (GET, PUT, POST, PATCH, DELETE) readable and writable only under Instances/<instance> with that instance's
// token, and GET with "Accept: text/event-stream" streams the node's value and then each change to it.
// Start: dotnet FirebaseServer.dll --urls http://127.0.0.1:5300 [--PosKey KEY]
using System.Text.Json.Nodes;
using System.Threading.Channels;

namespace FirebaseServer;

public class RealtimeDatabase
{
    private readonly JsonObject root = new();
    private readonly Dictionary<string, string> tokens = new();
    private readonly List<(string Path, Channel<string> Events)> streams = new();

    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var database = new RealtimeDatabase();
        app.MapPost("/token", async (HttpRequest request) =>
        {
            if (request.Headers["X-POS-KEY"] != (app.Configuration["PosKey"] ?? "YOUR_POS_KEY")) return Results.Unauthorized();
            var body = await JsonNode.ParseAsync(request.Body);
            string uid = (string?)body?["uid"] ?? "";
            if (uid == "") return Results.BadRequest();
            string token = Guid.NewGuid().ToString("N");
            lock (database.tokens) database.tokens[token] = uid;
            return Results.Json(new { token, refreshToken = Guid.NewGuid().ToString("N") });
        });
        app.Map("/{**path}", (HttpContext context, string path) => database.Handle(context, path));
        return app;
    }

    public static void Main(string[] args) => Build(args).Run();

    private async Task<IResult> Handle(HttpContext context, string path)
    {
        if (!path.EndsWith(".json")) return Results.NotFound();
        string[] segments = path[..^5].Split('/', StringSplitOptions.RemoveEmptyEntries);
        string auth = context.Request.Query["auth"].ToString();
        string? uid;
        lock (tokens) tokens.TryGetValue(auth, out uid);
        if (uid == null || segments.Length < 2 || segments[0] != "Instances" || segments[1] != uid)
            return Results.Json(new { error = "Permission denied" }, statusCode: 401);

        string method = context.Request.Method;
        if (method == "GET" && context.Request.Headers.Accept.ToString().Contains("text/event-stream"))
        {
            await Stream(context, segments);
            return Results.Empty;
        }
        JsonNode? body = method is "PUT" or "POST" or "PATCH" ? await JsonNode.ParseAsync(context.Request.Body) : null;
        lock (root)
        {
            switch (method)
            {
                case "GET":
                    return Results.Content(Get(segments)?.ToJsonString() ?? "null", "application/json");
                case "PUT":
                    Set(segments, body);
                    return Results.Content(body?.ToJsonString() ?? "null", "application/json");
                case "POST":
                    // Push names here are a dash, the hexadecimal tick count and four hexadecimal
                    // characters, whereas the real database issues 20-character push IDs.
                    string name = "-" + DateTime.UtcNow.Ticks.ToString("x") + Guid.NewGuid().ToString("N")[..4];
                    Set([.. segments, name], body);
                    return Results.Json(new { name });
                case "PATCH":
                    foreach (var child in body!.AsObject().ToList()) Set([.. segments, .. child.Key.Split('/')], child.Value?.DeepClone());
                    return Results.Content(body.ToJsonString(), "application/json");
                case "DELETE":
                    Set(segments, null);
                    return Results.Content("null", "application/json");
            }
        }
        return Results.StatusCode(405);
    }

    private JsonNode? Get(string[] segments)
    {
        JsonNode? node = root;
        foreach (var segment in segments) node = node is JsonObject o && o.TryGetPropertyValue(segment, out var child) ? child : null;
        return node;
    }

    private void Set(string[] segments, JsonNode? value)
    {
        JsonObject parent = root;
        foreach (var segment in segments[..^1])
        {
            if (parent[segment] is not JsonObject next) parent[segment] = next = new JsonObject();
            parent = next;
        }
        parent.Remove(segments[^1]);
        if (value != null) parent[segments[^1]] = value;
        // Like the real database, a node left with no children no longer exists.
        for (int i = segments.Length - 1; i > 0 && Get(segments[..i]) is JsonObject { Count: 0 }; i--)
            ((JsonObject)Get(segments[..(i - 1)])!).Remove(segments[i - 1]);
        Notify(string.Join('/', segments));
    }

    // Tells each stream whose node contains or lies inside the changed path; a stream gets the whole direct child
    // of its node that changed, or its whole node when the change is above it.
    private void Notify(string changed)
    {
        // Only put events are sent, each carrying a whole direct child or the whole node. The real
        // database sends patch events for updates, names the exact changed path, and sends
        // periodic keep-alive events, none of which this stub does.
        lock (streams)
            foreach (var (path, events) in streams)
            {
                if (changed == path || path.StartsWith(changed + "/"))
                    events.Writer.TryWrite(Event("/", Get(path.Split('/'))));
                else if (changed.StartsWith(path + "/"))
                {
                    string child = changed[(path.Length + 1)..].Split('/')[0];
                    events.Writer.TryWrite(Event("/" + child, Get([.. path.Split('/'), child])));
                }
            }
    }

    private static string Event(string path, JsonNode? data) =>
        $"event: put\ndata: {new JsonObject { ["path"] = path, ["data"] = data?.DeepClone() }.ToJsonString()}\n\n";

    private async Task Stream(HttpContext context, string[] segments)
    {
        var entry = (Path: string.Join('/', segments), Events: Channel.CreateUnbounded<string>());
        lock (root)
        {
            entry.Events.Writer.TryWrite(Event("/", Get(segments)));
            lock (streams) streams.Add(entry);
        }
        context.Response.ContentType = "text/event-stream";
        try
        {
            await foreach (var message in entry.Events.Reader.ReadAllAsync(context.RequestAborted))
            {
                await context.Response.WriteAsync(message, context.RequestAborted);
                await context.Response.Body.FlushAsync(context.RequestAborted);
            }
        }
        catch (OperationCanceledException) { }
        finally
        {
            lock (streams) streams.Remove(entry);
        }
    }
}

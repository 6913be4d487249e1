// Stand-in for the realtime-database client package (not served by any registry): the members ZalvoTo calls,
// doing the work over the database's REST interface (".json" paths, "auth" token, server-sent events).
using System.Net.Http.Headers;
using System.Reactive.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Firebase.Database.Query;
using Firebase.Database.Streaming;

namespace Firebase
{
    public interface IHttpClientProxy
    {
        HttpClient GetHttpClient();
    }

    public interface IHttpClientFactory
    {
        IHttpClientProxy GetHttpClient(TimeSpan? timeout);
    }
}

namespace Firebase.Database
{
    public class FirebaseOptions
    {
        public Func<Task<string>>? AuthTokenAsyncFactory { get; set; }
        public IHttpClientFactory? HttpClientFactory { get; set; }
    }

    public class FirebaseClient
    {
        internal string BaseUrl { get; }
        internal FirebaseOptions Options { get; }

        public FirebaseClient(string baseUrl, FirebaseOptions options)
        {
            BaseUrl = baseUrl.TrimEnd('/') + "/";
            Options = options;
        }

        public ChildQuery Child(string path) => new ChildQuery(this, path.Trim('/'));
    }
}

namespace Firebase.Database.Query
{
    public class ChildQuery
    {
        private readonly FirebaseClient client;

        public string Path { get; }

        internal ChildQuery(FirebaseClient client, string path)
        {
            this.client = client;
            Path = path;
        }

        public ChildQuery Child(string path) => new ChildQuery(client, Path + "/" + path.Trim('/'));

        private async Task<string> UrlAsync()
        {
            // With no token factory the URL still ends in an empty auth parameter, whereas the
            // public client adds auth to the URL only when a factory is set.
            string token = client.Options.AuthTokenAsyncFactory == null ? "" : await client.Options.AuthTokenAsyncFactory();
            return $"{client.BaseUrl}{Path}.json?auth={Uri.EscapeDataString(token)}";
        }

        private HttpClient Http(TimeSpan? timeout) => client.Options.HttpClientFactory?.GetHttpClient(timeout).GetHttpClient() ?? new HttpClient();

        public async Task DeleteAsync()
        {
            // A failed delete surfaces here as the HttpRequestException of
            // EnsureSuccessStatusCode, whereas the public client wraps request failures in a
            // FirebaseException.
            var response = await Http(null).DeleteAsync(await UrlAsync());
            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Streams the node: the first "put" lists what is there, later ones each change.
        /// </summary>
        public IObservable<FirebaseEvent<T>> AsObservable<T>()
        {
            string key = Path.Split('/').Last();
            // This sequence ends when the server closes the stream and fails on a cancel or
            // auth_revoked event, with no reconnect, whereas the public client's subscription
            // reconnects after a dropped stream.
            return Observable.Create<FirebaseEvent<T>>(async (observer, cancel) =>
            {
                var request = new HttpRequestMessage(HttpMethod.Get, await UrlAsync());
                request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("text/event-stream"));
                using var response = await Http(Timeout.InfiniteTimeSpan).SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancel);
                response.EnsureSuccessStatusCode();
                using var reader = new StreamReader(await response.Content.ReadAsStreamAsync(cancel));
                string eventName = "";
                while (!cancel.IsCancellationRequested && await reader.ReadLineAsync(cancel) is { } line)
                {
                    if (line.StartsWith("event:")) eventName = line[6..].Trim();
                    else if (line.StartsWith("data:") && eventName is "put" or "patch")
                    {
                        var data = JsonNode.Parse(line[5..])!;
                        string path = ((string)data["path"]!).Trim('/');
                        var value = data["data"];
                        if (eventName == "patch" && value is JsonObject patch)
                            foreach (var child in patch) Emit(observer, (path == "" ? "" : path + "/") + child.Key, child.Value, key);
                        else Emit(observer, path, value, key);
                    }
                    else if (line.StartsWith("data:") && eventName is "cancel" or "auth_revoked")
                        throw new InvalidOperationException($"Stream {eventName}: {line[5..].Trim()}");
                }
            });
        }

        private static void Emit<T>(IObserver<FirebaseEvent<T>> observer, string path, JsonNode? value, string nodeKey)
        {
            if (path == "" && value is JsonObject children && !IsObjectOf<T>(children))
            {
                foreach (var child in children) Emit(observer, child.Key, child.Value, nodeKey);
                return;
            }
            string key = path == "" ? nodeKey : path.Split('/')[0];
            if (value == null) observer.OnNext(new FirebaseEvent<T>(key, default, FirebaseEventType.Delete));
            else observer.OnNext(new FirebaseEvent<T>(key, value.Deserialize<T>(), FirebaseEventType.InsertOrUpdate));
        }

        // A node whose own value is a T (its members are T's properties) rather than a list of Ts.
        private static bool IsObjectOf<T>(JsonObject node) =>
            node.Count > 0 && node.All(p => typeof(T).GetProperty(p.Key) != null);
    }
}

namespace Firebase.Database.Streaming
{
    public enum FirebaseEventType
    {
        InsertOrUpdate,
        Delete,
    }

    public class FirebaseEvent<T>
    {
        public string Key { get; }
        public T? Object { get; }
        public FirebaseEventType EventType { get; }

        public FirebaseEvent(string key, T? obj, FirebaseEventType eventType)
        {
            Key = key;
            Object = obj;
            EventType = eventType;
        }
    }
}

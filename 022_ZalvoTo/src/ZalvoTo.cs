/*
 * Exposes the COM entry class that connects a POS host to a Firebase Realtime Database: the host
 * calls Initialize to register a log callback, then either RestaurantLink to wait for a customer
 * id at Instances/{id}/Link or ListenForReservations to stream entries from
 * Instances/{id}/Arrivals. Each of those builds its own FirebaseClient, whose auth token comes
 * from FetchFirebaseTokenAsync, and that method posts the instance id to the token service and
 * caches the reply for about fifty minutes per instance. One subscription is held at a time, and
 * starting a new listen, cancelling or unsubscribing disposes it. Logging goes through the
 * optional logger, so calls made before Initialize log nothing.
 */
using Firebase.Database;
using Firebase.Database.Query;
using Firebase.Database.Streaming;
using System.Net.Http.Headers;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;

namespace ZalvoTo
{
    /// <summary>
    /// DLL entry point
    /// </summary>
    public class ZalvoTo : IZalvoTo
    {
        /* ----------------------------------- Constants ---------------------------------- */

        // The environment variables ZALVOTO_FIREBASE_URL / ZALVOTO_TOKEN_URL point the services elsewhere.
        private static readonly string FirebaseUrl = Environment.GetEnvironmentVariable("ZALVOTO_FIREBASE_URL") ?? "https://connector-rtdb.example/";
        private static readonly string TokenApiUrl = Environment.GetEnvironmentVariable("ZALVOTO_TOKEN_URL") ?? "https://authenticate.example";
        private static readonly string HeaderKey = "X-POS-KEY";
        private static readonly string HeaderValue = "YOUR_POS_KEY";

        /* ---------------------------------- Properties ---------------------------------- */

        private TokenResponse? currentToken;
        private LogEvent? logger;
        /// <summary>
        /// Holds the active stream, or during RestaurantLink's awaited delete a BooleanDisposable
        /// placeholder; RemoveSubscriptions disposes whatever is stored here.
        /// </summary>
        private IDisposable? subscription;

        /* -------------------------------- Public methods -------------------------------- */

        public void Initialize([MarshalAs(UnmanagedType.FunctionPtr)] LogEvent logEvent)
        {
            logger = logEvent;
            logger?.Invoke("ZalvoTo DLL initialized");
        }

        /// <summary>
        /// This is async void, so the host call returns before the delete and subscribe finish. A
        /// failed delete is logged and ends the link.
        /// </summary>
        public async void RestaurantLink([MarshalAs(UnmanagedType.LPWStr)] string instanceId, [MarshalAs(UnmanagedType.FunctionPtr)] LinkedRestaurant linkedRestaurant)
        {
            // Drops any earlier stream, then parks a BooleanDisposable in subscription so that a
            // cancel arriving while the delete is awaited marks it disposed and the IsDisposed
            // check below stops before subscribing.
            RemoveSubscriptions();
            var pending = new BooleanDisposable();
            subscription = pending;

            // Each call builds a new client whose token factory closes over this instanceId, so
            // tokens are requested for this instance only.
            var firebaseClient = new FirebaseClient(FirebaseUrl, new FirebaseOptions
            {
                AuthTokenAsyncFactory = () => FetchFirebaseTokenAsync(instanceId),
                HttpClientFactory = new HttpClientFactory()
            });

            string poslinkChild = $"Instances/{instanceId}/Link";

            logger?.Invoke("Deleting previous link...");
            try
            {
                // Removes any old link value first, so an earlier customer id is not reported
                // again as a new link.
                await firebaseClient.Child(poslinkChild).DeleteAsync();
            }
            catch (Exception ex)
            {
                logger?.Invoke($"Error: {ex.Message}");
                return;
            }

            if (pending.IsDisposed)
                return;

            logger?.Invoke($"Listening for poslink requests for {instanceId}...");

            subscription = firebaseClient
                .Child(poslinkChild)
                .AsObservable<string>()
                .Subscribe(d =>
                {
                    // A throw from the host callback is caught and logged here instead of escaping
                    // the stream handler.
                    try
                    {
                        // Events without a value are skipped, and an empty string is ignored
                        // below, so only a non-empty customer id reaches linkedRestaurant.
                        if (d.Object == null)
                            return;

                        if (d.EventType == FirebaseEventType.InsertOrUpdate)
                        {
                            if (d.Object != "")
                            {
                                linkedRestaurant?.Invoke(d.Object);
                                logger?.Invoke($"POS linked to restaurant {d.Object}");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        logger?.Invoke($"Error: {ex.Message}");
                    }
                },
                ex =>
                {
                    logger?.Invoke($"Error: {ex.Message}");
                },
                () =>
                {
                    logger?.Invoke("Subscription completed");
                });
        }

        public void CancelRestaurantLink()
        {
            logger?.Invoke("Cancelling restaurant link...");
            RemoveSubscriptions();
        }

        public void ListenForReservations([MarshalAs(UnmanagedType.LPWStr)] string instanceId, [MarshalAs(UnmanagedType.FunctionPtr)] ReceivedReservation receivedReservation)
        {
            // Replaces any pending link wait or earlier reservation stream with this one.
            RemoveSubscriptions();

            var firebaseClient = new FirebaseClient(FirebaseUrl, new FirebaseOptions
            {
                AuthTokenAsyncFactory = () => FetchFirebaseTokenAsync(instanceId),
                HttpClientFactory = new HttpClientFactory()
            });

            string arrivalsChild = $"Instances/{instanceId}/Arrivals";
            logger?.Invoke($"Listening for reservations for {instanceId}...");

            subscription = firebaseClient
                .Child(arrivalsChild)
                .AsObservable<ArrivalMessage>()
                .Subscribe(d =>
                {
                    if (d.Object == null)
                        return;

                    if (d.EventType == FirebaseEventType.InsertOrUpdate)
                    {
                        // Each inserted or updated arrival hands its payload to the host, and then
                        // the entry is deleted by its key, for example Instances/abc/Arrivals/k1,
                        // so the node empties as reservations are consumed.
                        receivedReservation?.Invoke(d.Object.payload);

                        firebaseClient.Child($"{arrivalsChild}/{d.Key}").DeleteAsync();
                        logger?.Invoke($"Reservation received: {d.Object.payload}");
                    }
                },
                ex =>
                {
                    logger?.Invoke($"Error: {ex.Message}");
                },
                () =>
                {
                    logger?.Invoke("Subscription completed");
                });
        }

        /* -------------------------- Subscription management -------------------------- */

        public void RemoveSubscriptions()
        {
            try
            {
                // Dispose errors are logged rather than thrown back to CancelRestaurantLink,
                // Unsubsribe or the listen methods.
                subscription?.Dispose();
            }
            catch (Exception ex)
            {
                logger?.Invoke($"Error disposing subscription: {ex.Message}");
            }
        }

        /// <summary>
        /// Used as the Firebase token factory: it reuses the cached token only when its Uid matches
        /// instanceId and its expiry has not passed, and otherwise it posts the instance id as JSON
        /// with the X-POS-KEY header and caches the parsed reply.
        /// </summary>
        private async Task<string> FetchFirebaseTokenAsync(string instanceId)
        {
            // The token existed, and was still validfor the specified restaurant
            if (currentToken != null && currentToken.Uid == instanceId && DateTime.UtcNow < currentToken.ExpirationTime)
            {
                logger?.Invoke("Firebase credentials are still valid...");
                return currentToken.Token;
            }
            else
            {
                // New token required
                using var httpClient = new HttpClient();
                var requestContent = new StringContent(
                    JsonSerializer.Serialize(new Credentials<string>(instanceId)),
                    Encoding.UTF8,
                    "application/json"
                );
                var request = new HttpRequestMessage(HttpMethod.Post, TokenApiUrl)
                {
                    Content = requestContent
                };
                request.Headers.Add(HeaderKey, HeaderValue);

#pragma warning disable CA1416
                HttpResponseMessage response = await httpClient.SendAsync(request);
#pragma warning restore CA1416
                // A non-success status throws HttpRequestException, which faults the task handed
                // to the Firebase client.
                response.EnsureSuccessStatusCode();

                var jsonString = await response.Content.ReadAsStringAsync();
                var tokenResponse = JsonSerializer.Deserialize<TokenResponse>(jsonString);

                // Only a literal JSON null reply gives null here, while malformed JSON throws
                // instead; the empty token returned is not cached.
                if (tokenResponse == null)
                {
                    logger?.Invoke("Failed to deserialize token response");
                    return "";
                }

                logger?.Invoke("Firebase authenticated!");
                // Expiry is stamped locally, ignoring any lifetime in the reply: a token fetched
                // at 10:00 UTC is reused up to 10:50. Uid ties the cache to this instance, so a
                // different instance id forces a new request.
                tokenResponse.ExpirationTime = DateTime.UtcNow.AddMinutes(50);
                tokenResponse.Uid = instanceId;
                currentToken = tokenResponse;
                return tokenResponse.Token;
            }
        }

        /// <summary>
        /// Has the same effect as CancelRestaurantLink, disposing whichever subscription is held,
        /// whether a link wait or a reservation stream.
        /// </summary>
        public void Unsubsribe()
        {
            logger?.Invoke("Removing subscriptions...");
            RemoveSubscriptions();
        }
    }
}

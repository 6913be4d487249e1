/*
 * Calls Viva Wallet directly: it fetches a client-credentials OAuth2 token from the accounts host,
 * then creates, reads and cancels payment orders on the API host with that token as Bearer. The
 * token lives in _token and is shared by all calls. Each public operation first runs
 * ValidateToken, which fetches a token only when none is held. Every request uses a new HttpClient
 * with its base address set. Errors are logged and turned into a default result (false, 0 or a
 * NullInstance) instead of reaching the caller.
 */
using Newtonsoft.Json;
using Serilog;
using System.Net.Http.Headers;
using System.Text;

namespace Bravanor.TPAs.VivaWallet
{
    public class VivaWalletService
    {
        // The environment variables VIVAWALLET_ACCOUNTS_URL / VIVAWALLET_API_URL point the services elsewhere.
        private static readonly string VIVAWALLET_ACCOUNTS_URL = Environment.GetEnvironmentVariable("VIVAWALLET_ACCOUNTS_URL") ?? "https://accounts.vivapayments.com";
        /// <summary>
        /// Both hosts are read once, when the type is first used; changing the variables afterwards
        /// has no effect on a running process.
        /// </summary>
        private static readonly string VIVAWALLET_API_URL = Environment.GetEnvironmentVariable("VIVAWALLET_API_URL") ?? "https://api.vivapayments.com";
        /// <summary>
        /// Client id and secret, joined as id:secret to form the Basic credentials in
        /// GetBasicAuthHeaders.
        /// </summary>
        private const string username = "YOUR_VIVAWALLET_CLIENT_ID";
        private const string password = "YOUR_VIVAWALLET_CLIENT_SECRET";

        private ILogger _logger;
        /// <summary>
        /// Null until the first successful GetToken and set to empty after a rejected one;
        /// ValidateToken fetches a new token only while it is null, empty or whitespace.
        /// </summary>
        private string _token;
        public VivaWalletService(ILogger logger)
        {
            _logger = logger;
        }

        private HttpRequestHeaders GetBasicAuthHeaders()
        {
            // E.g. id "abc" and secret "xyz" become "abc:xyz" as ASCII bytes, which are then
            // Base64-encoded.
            string encoded = Convert.ToBase64String(Encoding.ASCII.GetBytes(username + ":" + password));
            // The headers of a throwaway HttpClient serve as a container; GetToken copies them
            // onto its own client.
            HttpRequestHeaders headers = new HttpClient().DefaultRequestHeaders;
            headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/x-www-form-urlencoded"));
            headers.Authorization = new AuthenticationHeaderValue("Basic", encoded);
            return headers;
        }
        /// <summary>
        /// Returns the success status of the token call. A success whose body deserializes to null
        /// still returns true but leaves _token as it was. Any exception returns false and also
        /// leaves _token unchanged.
        /// </summary>
        public async Task<bool> GetToken()
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(VIVAWALLET_ACCOUNTS_URL);
                    HttpRequestHeaders? headers = GetBasicAuthHeaders();
                    if (headers is not null)
                    {
                        // Clearing first makes the outgoing defaults exactly the Accept and
                        // Authorization headers built above.
                        client.DefaultRequestHeaders.Clear();
                        headers
                            .ToList()
                            .ForEach(header => client.DefaultRequestHeaders.Add(header.Key, header.Value));
                    }

                    var data = new StringContent("grant_type=client_credentials", Encoding.UTF8, "application/x-www-form-urlencoded");
                    // The relative "connect/token" path resolves against the accounts host set as
                    // BaseAddress.
                    HttpResponseMessage response = await client.PostAsync(VivaWalletEndpoints.OAuth2, data);
                    string jsonContent = await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        _logger.Information("==OAuth2== token received");
                        var result = JsonConvert.DeserializeObject<OAuth2Response>(jsonContent);
                        if (result is not null)
                        {
                            _token = result.AccessToken;
                        }
                    }
                    else
                    {
                        _logger.Error($"Error: {response}");
                        _token = string.Empty;
                    }

                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error in GetToken");
                return false;
            }
        }

        private PaymentRequest GenerateOrderModel(int cents, string languageCode, string sourceCode)
        {
            // GetCultureInfo normalizes the code, e.g. "pt-pt" becomes "pt-PT"; an unknown code
            // throws, and Purchase catches that and returns 0. Amount is in cents, so 12.50 is
            // passed as 1250. 978 is the ISO 4217 numeric code for euro. MerchantTrns gets a fresh
            // GUID, so each order carries its own merchant reference.
            PaymentRequest order = new PaymentRequest(System.Globalization.CultureInfo.GetCultureInfo(languageCode).Name)
            {
                Amount = cents,
                CustomerTrns = null,
                SourceCode = sourceCode,
                MerchantTrns = Guid.NewGuid().ToString(),
                CurrencyCode = 978,
                Preauth = false
            };
            return order;
        }

        /// <summary>
        /// Returns true or throws; it never returns false, so callers rely on their own catch
        /// blocks when no token can be obtained.
        /// </summary>
        private async Task<bool> ValidateToken()
        {
            if (string.IsNullOrWhiteSpace(_token))
            {
                if (!await GetToken())
                {
                    _logger.Error("Error getting token");
                    throw new Exception("Error getting token");
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the order code from the API on success. On a rejected request, an empty body or
        /// any exception, including one from ValidateToken, it returns 0 rather than null, so
        /// callers should treat 0 as failure.
        /// </summary>
        public async Task<long?> Purchase(int cents, string languageCode, string sourceCode)
        {
            try
            {
                await ValidateToken();
                PaymentRequest order = GenerateOrderModel(cents, languageCode, sourceCode);
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, VivaWalletEndpoints.PaymentOrder);
                // The Bearer token is set on the message itself rather than on the client's
                // default headers.
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _token);
                request.Content = new StringContent(JsonConvert.SerializeObject(order), Encoding.UTF8, "application/json");
                using (HttpClient client = new HttpClient())
                {
                    // The relative "checkout/v2/orders" path resolves against the API host.
                    client.BaseAddress = new Uri(VIVAWALLET_API_URL);

                    HttpResponseMessage response = await client.SendAsync(request);
                    string jsonContent = await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        var result = JsonConvert.DeserializeObject<PaymentOrderResponse>(jsonContent);
                        if (result is not null)
                        {
                            return result.OrderCode;
                        }
                        else
                        {
                            _logger.Information("==Purchase== " + jsonContent);
                        }
                    }
                    else
                    {
                        _logger.Error($"Error: {response}");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error creating payment order");
            }

            return 0;
        }

        public async Task<OrderRetrieveResponse> GetOrderInfo(long orderCode)
        {
            try
            {
                await ValidateToken();
                // E.g. orderCode 1234 requests "api/orders/1234" with GET.
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, VivaWalletEndpoints.GetRetrieveOrder(orderCode.ToString()));
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _token);
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(VIVAWALLET_API_URL);

                    HttpResponseMessage response = await client.SendAsync(request);
                    string jsonContent = await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        var result = JsonConvert.DeserializeObject<OrderRetrieveResponse>(jsonContent);
                        _logger.Information("==GetOrderInfo== " + jsonContent);
                        return result;
                    }
                    else
                    {
                        _logger.Error($"Error: {response}");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error retrieving order data");
            }

            // Any failure yields the shared NullInstance rather than null.
            return OrderRetrieveResponse.NullInstance;
        }
        /// <summary>
        /// Cancels by sending DELETE to the same api/orders path that GetOrderInfo reads; the
        /// reference is used verbatim as the order code in that path.
        /// </summary>
        public async Task<CancelResponse> Refund(string reference, int returnAmountCents)
        {
            try
            {
                await ValidateToken();
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Delete, VivaWalletEndpoints.GetCancelPaymentOrder(reference));
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _token);
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(VIVAWALLET_API_URL);

                    HttpResponseMessage response = await client.SendAsync(request);
                    string jsonContent = await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        _logger.Information("==Refund== " + jsonContent);
                        var result = JsonConvert.DeserializeObject<CancelResponse>(jsonContent);
                        if (result is not null)
                        {
                            return result;
                        }
                        }
                    else
                    {
                        _logger.Error($"Error: {response}");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error canceling payment order");
            }

            // A success whose body deserializes to null also ends here with NullInstance.
            return CancelResponse.NullInstance;
        }
    }
}

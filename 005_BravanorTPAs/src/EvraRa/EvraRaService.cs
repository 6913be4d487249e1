/*
 * Shared base for gateway-backed terminal services. The constructor fixes the credentials, the
 * client identifier and an HTTP client rooted at the gateway base plus a service prefix.
 * Subclasses send each request through GetRequestHeaders, which signs the exact JSON body, and the
 * payment and refund helpers log the request before and after the POST using the client's last
 * code and error.
 */
using System.Net.Http.Headers;
using Serilog;
using Bravanor.Commons;
using Bravanor.TPAs.EvraRa.Response;

namespace Bravanor.TPAs.EvraRa
{
    /// <summary>
    /// Common part of the services that reach a terminal through the EvraRa payment gateway: the gateway address for the
    /// environment (0 production, else staging; EVRARA_BASE_URL replaces both), the signed headers and the payment,
    /// refund and status calls.
    /// </summary>
    public class EvraRaService
    {
        private const string BaseUrl_Dev = "https://stg-pay.relay.example/";
        private const string API_KEY_DEV = "YOUR_DEV_API_KEY";
        private const string API_SECRET_DEV = "YOUR_DEV_API_SECRET";

        private const string BaseUrl_Prod = "https://pay.relay.example/";
        private const string API_KEY_PROD = "YOUR_PROD_API_KEY";
        private const string API_SECRET_PROD = "YOUR_PROD_API_SECRET";

        /// <summary>
        /// The key and secret are chosen once, in the constructor, from apiEnvironment.
        /// </summary>
        private readonly string _apiKey;
        private readonly string _apiSecret;

        /// <summary>
        /// Built as serNum_loja_posto. For example, "A1", "03" and 2 give "A1_03_2".
        /// </summary>
        protected string _zsClientId;
        protected readonly string _terminalSerialNumber;
        protected readonly string _merchantId;
        protected readonly ZSHttpClient _client;
        protected readonly ILogger _logger;

        public EvraRaService(string prefix, string terminalSerialNumber, string serNum, string loja, int posto, string merchantId, int apiEnvironment, ILogger? logger)
        {
            _terminalSerialNumber = terminalSerialNumber;
            _merchantId = merchantId;
            _zsClientId = $"{serNum}_{loja}_{posto}";
            _logger = logger ?? Log.Logger;
            // 0 selects the production credentials, and any other value selects staging.
            _apiKey = apiEnvironment == 0 ? API_KEY_PROD : API_KEY_DEV;
            _apiSecret = apiEnvironment == 0 ? API_SECRET_PROD : API_SECRET_DEV;
            // The environment variable replaces only the address. The credentials still follow
            // apiEnvironment.
            string baseUrl = Environment.GetEnvironmentVariable("EVRARA_BASE_URL") ?? (apiEnvironment == 0 ? BaseUrl_Prod : BaseUrl_Dev);
            // Trailing slashes are trimmed, so the base and the prefix are always joined by
            // exactly one slash.
            _client = new ZSHttpClient(baseUrl.TrimEnd('/') + "/" + prefix, _logger, false);
        }

        protected HttpRequestHeaders GetRequestHeaders(string body)
        {
            // Each call gets its own header collection, so headers from one request never reach
            // another.
            HttpRequestHeaders headers = new HttpClient().DefaultRequestHeaders;
            headers.Add("User-Agent", "velsato");
            headers.Add("X-EVRARA-APIKEY", _apiKey);
            // The signature covers this exact body string, so the body sent must be the same
            // string that was signed.
            headers.Add("X-EVRARA-SIGNATURE", ZSCryptography.HashRequest(body, _apiSecret));
            // A new GUID for every request.
            headers.Add("Request-Id", Guid.NewGuid().ToString());
            return headers;
        }

        /// <summary>
        /// Status queries are posted to "status" under the service prefix, signed like any other
        /// request.
        /// </summary>
        protected async Task<T> GetStatusAsync<T>(string json) =>
            await _client.PostRequest<T>("status", json, GetRequestHeaders(json));

        protected async Task<EvraRaPaymentResponse> ProcessPaymentAsync(string resource, string json, decimal amount, string zsTransactionId, string serviceName)
        {
            _logger.Information($"Request {serviceName} payment request of {amount} with id {zsTransactionId}");
            var response = await _client.PostRequest<EvraRaPaymentResponse>(resource, json, GetRequestHeaders(json));
            // LastCode and LastError are read from the shared client after the await, so they
            // describe this call only if no other request ran on that client in between.
            _logger.Information($"Request {serviceName} payment request of {amount} with id {zsTransactionId} ended with code: {_client.LastCode} {_client.LastError}");
            return response;
        }

        protected async Task<EvraRaRefundResponse> ProcessRefundAsync(string resource, string json, decimal amount, string zsTransactionId, string serviceName)
        {
            _logger.Information($"Request {serviceName} refund request of {amount} with id {zsTransactionId}");
            var response = await _client.PostRequest<EvraRaRefundResponse>(resource, json, GetRequestHeaders(json));
            _logger.Information($"Request {serviceName} refund request of {amount} with id {zsTransactionId} ended with code: {_client.LastCode} {_client.LastError}");
            return response;
        }
    }
}

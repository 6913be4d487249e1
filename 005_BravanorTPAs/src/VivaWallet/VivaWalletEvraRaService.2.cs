/*
 * Sends payment, refund, status and webhook calls as signed JSON to a relay service through one
 * ZSHttpClient. The constructor fixes the environment, choosing the production base URL and key
 * pair when apiEnvironment is 0 and staging otherwise. Each operation builds a request object and
 * serializes it once with Newtonsoft. It passes that same string to GetRequestHeaders for signing,
 * then hands body and headers to the client with a relative path. Payment and refund log before
 * and after the call, reading LastCode and LastError from the shared client.
 */
using Serilog;
using System.Net.Http.Headers;
using Bravanor.Commons;
using Bravanor.TPAs.EvraRa.Interface;
using Newtonsoft.Json;
using Bravanor.TPAs.EvraRa.Request;
using Bravanor.TPAs.EvraRa.Response;

namespace Bravanor.TPAs.VivaWallet
{
    public class VivaWalletEvraRaService : IZSPayService
    {
        #region Properties
        /// <summary>
        /// Staging settings, used for any apiEnvironment other than 0.
        /// </summary>
        private const string BaseUrl_Dev = "https://stg-pay.relay.example/viva/";
        private const string API_KEY_DEV = "YOUR_DEV_API_KEY";
        private const string API_SECRET_DEV = "YOUR_DEV_API_SECRET";

        private const string BaseUrl_Prod = "https://pay.relay.example/viva/";
        private const string API_KEY_PROD = "YOUR_PROD_API_KEY";
        private const string API_SECRET_PROD = "YOUR_PROD_API_SECRET";
        /// <summary>
        /// Created once in the constructor against the chosen base URL; each operation passes only
        /// a relative path such as "payment" or "webhook/status".
        /// </summary>
        private readonly ZSHttpClient _client = default!;
        private readonly string _apiKey = default!;
        private readonly string _apiSecret = default!;
        private readonly string _terminalSerialNumber = default!;
        /// <summary>
        /// Built as serNum_loja_posto, e.g. serNum "A1", loja "7" and posto 2 give "A1_7_2"; it
        /// goes into every payment, refund and status request.
        /// </summary>
        private readonly string _zsClientId = default!;
        
        private readonly string _cashRegisterId = default!;
        private readonly string _merchantId = default!;
        private readonly string _sourceCode = default!;

        private readonly ILogger _logger;

        /// <summary>
        /// Set only in the constructor. GetRequestHeaders reads API_KEY and API_SECRET, while
        /// request bodies use _apiKey and _apiSecret, which are copied from them, so both hold the
        /// same pair.
        /// </summary>
        private string BaseUrl = string.Empty;
        private string API_KEY = string.Empty;
        private string API_SECRET = string.Empty;
        #endregion

        #region Methods
        public VivaWalletEvraRaService(string terminalSerialNumber, string serNum, string loja, string cashRegisterId, string merchantId, string sourceCode, int posto, int apiEnvironment, ILogger logger)
        {
            _terminalSerialNumber = terminalSerialNumber;
            _cashRegisterId = cashRegisterId;
            _merchantId = merchantId;
            _sourceCode = sourceCode;
            _zsClientId = $"{serNum}_{loja}_{posto}";
            _logger = logger;

            if (apiEnvironment == 0)
            {
                BaseUrl = BaseUrl_Prod;
                API_KEY = API_KEY_PROD;
                API_SECRET = API_SECRET_PROD;
            }
            else
            {
                BaseUrl = BaseUrl_Dev;
                API_KEY = API_KEY_DEV;
                API_SECRET = API_SECRET_DEV;
            }
            _apiKey = API_KEY;
            _apiSecret = API_SECRET;
            _client = new ZSHttpClient(BaseUrl, logger, false);

        }

        /// <summary>
        /// Uses the header collection of a fresh HttpClient as a standalone container. The
        /// signature is ZSCryptography.HashRequest over the exact body string with the secret, so
        /// the caller must send that same string unchanged. Only the API key is masked in the log;
        /// the signature and Request-Id are logged in full.
        /// </summary>
        private HttpRequestHeaders GetRequestHeaders(string body)
        {
            HttpRequestHeaders headers = new HttpClient().DefaultRequestHeaders;
            headers.Add("User-Agent", "velsato");
            headers.Add("X-EVRARA-APIKEY", API_KEY);
            headers.Add("X-EVRARA-SIGNATURE", ZSCryptography.HashRequest(body, API_SECRET));
            headers.Add("Request-Id", Guid.NewGuid().ToString().Replace("{", string.Empty).Replace("}", string.Empty));
            _logger.Information("Request headers: {Headers}", string.Join("; ", headers.Select(h => h.Key + "=" + (h.Key == "X-EVRARA-APIKEY" ? "***" : string.Join(",", h.Value)))));
            return headers;
        }

        /// <summary>
        /// E.g. posto 4 gives "cashRegisterID-4".
        /// </summary>
        private string GenerateCashRegisterId(int posto)
        {
            return "cashRegisterID-" + posto.ToString();
        }

        /// <summary>
        /// ZsTransactionId is read from the request object in both log lines, so the start and end
        /// entries of one payment can be matched.
        /// </summary>
        public async Task<EvraRaPaymentResponse> ProcessPaymentAsync(decimal amount, int posto)
        {
            var req = new EvraRaPaymentRequest(_apiKey, _apiSecret, _zsClientId, _terminalSerialNumber, _cashRegisterId, _merchantId, _sourceCode, amount);
            string json = JsonConvert.SerializeObject(req);
            var headers = GetRequestHeaders(json);
            _logger.Information($"Request evrara-vivawallet payment request of {amount} with id {req.ZsTransactionId}");
            var response = _client.PostRequest<EvraRaPaymentResponse>("payment", json, headers);
            _logger.Information($"Request evrara-vivawallet payment request of {amount} with id {req.ZsTransactionId} ended with code: {_client.LastCode} {_client.LastError}");

            return response;
        }

        public async Task<EvraRaRefundResponse> ProcessRefundAsync(string transactionId, decimal amount, int posto)
        {
            // Same shape as a payment, with the transaction id to refund in place of the source
            // code, and posted to "refund".
            var req = new EvraRaRefundRequest(_apiKey, _apiSecret, _zsClientId, _terminalSerialNumber, _cashRegisterId, _merchantId, transactionId, amount);
            string json = JsonConvert.SerializeObject(req);
            var headers = GetRequestHeaders(json);
            _logger.Information($"Request evrara-vivawallet refund request of {amount} with id {req.ZsTransactionId}");
            var response = _client.PostRequest<EvraRaRefundResponse>("refund", json, headers);
            _logger.Information($"Request evrara-vivawallet refund request of {amount} with id {req.ZsTransactionId} ended with code: {_client.LastCode} {_client.LastError}");
            return response;
        }

        public async Task<EvraRaStatusResponse> GetStatusAsync(string transactionId, TransactionType transactionType)
        {
            // The status request carries only credentials, client id, transaction id and type, and
            // this call writes no log entries.
            var req = new EvraRaStatusRequest(_apiKey, _apiSecret, _zsClientId, transactionId, transactionType);
            string json = JsonConvert.SerializeObject(req);
            var headers = GetRequestHeaders(json);
            return _client.PostRequest<EvraRaStatusResponse>("status", json, headers);
        }

        public async Task<EvraRaWebhookCreateResponseRoot> CreateWebhookAsync(string apiKey, string apiSecret, string merchantId, string revendedorId)
        {
            // The body takes the caller's key, secret and merchant, but the headers are still
            // keyed and signed with this instance's environment pair.
            var req = new EvraRaWebhookCreateRequest(apiKey, apiSecret, merchantId, revendedorId);
            string json = JsonConvert.SerializeObject(req);
            var headers = GetRequestHeaders(json);

            var response = _client.PostRequest<EvraRaWebhookCreateResponseRoot>("webhook/create", json, headers);

            return response;
        }

        public async Task<EvraRaWebhookStatusResponse> StatusWebhookAsync(string revendedorId)
        {
            var req = new EvraRaWebhookStatusRequest(revendedorId); 
            string json = JsonConvert.SerializeObject(req);
            var headers = GetRequestHeaders(json);

            // The serialized body is passed to GetRequest as well as being signed, so the
            // signature covers that string even on a GET.
            var response = _client.GetRequest<EvraRaWebhookStatusResponse>("webhook/status", headers, json);
            return response;
        }
        #endregion
    }
}

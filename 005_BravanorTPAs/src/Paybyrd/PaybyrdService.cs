/*
 * Sends payment, refund and status requests for a Paybyrd terminal to an HTTP gateway. Each
 * request is an envelope carrying the terminal's API key, a client id, a transaction id and a
 * payload. It is serialized to JSON first, then GetRequestHeaders signs that exact text, and the
 * unchanged text is posted through the one shared ZSHttpClient. That client's LastCode and
 * LastError describe only the most recent post, so they must be read right after the call they
 * belong to.
 */
namespace Bravanor.TPAs.Paybyrd
{
    using System.Net.Http.Headers;
    using System;
    using Bravanor.TPAs.Model;
    using System.Text.Json;
    using Bravanor.Commons;
    using System.Threading.Tasks;
    using System.Net.Http;
    using System.Globalization;
    using System.Net;


    public class PaybyrdService
    {
        private Bravanor.Commons.ZSHttpClient _client;
        private readonly string _apiKey;
        private readonly string _terminalSerialNumber;
        /// <summary>
        /// Built by joining the three values with underscores: serNum "A1", loja "7" and numPosto
        /// "2" give "A1_7_2".
        /// </summary>
        private readonly string _zsClientId;

        // The environment variable EVRARA_BASE_URL points the gateway elsewhere.
        static readonly string EVRARA_BASE_URL = Environment.GetEnvironmentVariable("EVRARA_BASE_URL") ?? "https://payments.payhub.example/";
        /// <summary>
        /// Gateway-level key and secret used only in the headers, apart from the per-terminal
        /// _apiKey that travels inside each body.
        /// </summary>
        const string API_KEY = "YOUR_API_KEY";
        const string API_SECRET = "YOUR_API_SECRET";

        private readonly Serilog.ILogger _logger;

        public PaybyrdService(string serNum, string loja, string numPosto, string terminalSerialNumber, string apiKey, Serilog.ILogger logger)
        {
            _client = new Bravanor.Commons.ZSHttpClient(EVRARA_BASE_URL, logger, false);
            _apiKey = apiKey;
            _terminalSerialNumber = terminalSerialNumber;
            _zsClientId = $"{serNum}_{loja}_{numPosto}";
            _logger = logger;
        }

        /// <summary>
        /// Yields the envelope only when it and its Response both deserialized and the last status
        /// code was 200. Anything else, such as an error body, becomes null, which
        /// GetTransactionStatus treats as a reason to retry. Each call sends a fresh
        /// ZsTransactionId.
        /// </summary>
        private async Task<PaybyrdStatusResponseEnvelope?> GetStatus(string transactionId)
        {
            var request = new PaybyrdStatusRequest
            {
                Auth = new Auth
                {
                    ApiKey = _apiKey,
                },
                ZsClientId = _zsClientId,
                ZsTransactionId = Guid.NewGuid().ToString(),
                DataType = "json_object",
                Data = new Data
                {
                    TransactionId = transactionId,
                    TransactionType = "payment"
                },
            };

            string json = JsonSerializer.Serialize(request);
            var headers = GetRequestHeaders(json);

            var response = await _client.PostRequest<PaybyrdStatusResponseEnvelope>("v1.0/paybyrd/status", json, headers);
            if (response != null && response.Response != null)
            {
                if (_client.LastCode == HttpStatusCode.OK)
                    return response;
            }
            return null;
        }

        /// <summary>
        /// Makes up to four requests. After each miss, attempts rises and a one-second delay
        /// follows, and the loop stops once attempts reaches 4, so four misses cost about four
        /// seconds before null is returned.
        /// </summary>
        public async Task<PaybyrdStatusResponse?> GetTransactionStatus(string transactionId)
        {
            var attempts = 0;
            do
            {
                var response = await GetStatus(transactionId);
                if (response != null)
                {
                    return response.Response;
                }
                attempts++;
                await Task.Delay(1000);
                continue;
            } while (attempts <= 3);

            return null;
        }

        public HttpRequestHeaders GetRequestHeaders(string body)
        {
            // A throwaway HttpClient's DefaultRequestHeaders serves only as a header collection to
            // return; that client never sends anything.
            var requestHeaders = new HttpClient().DefaultRequestHeaders;
            requestHeaders.Add("User-Agent", "velsato");
            requestHeaders.Add("X-EVRARA-APIKEY", API_KEY);
            // The signature covers the body passed in, so the body must be serialized before this
            // call and posted exactly as signed.
            requestHeaders.Add("X-EVRARA-SIGNATURE", ZSCryptography.HashRequest(body, API_SECRET));
            requestHeaders.Add("Request-Id", Guid.NewGuid().ToString().Replace("{", string.Empty).Replace("}", string.Empty));

            return requestHeaders;
        }

        /// <summary>
        /// The amount uses the invariant culture's general format, so 12.5m becomes "12.5", and the
        /// currency is fixed to EUR. The inner Response is returned whenever it deserialized,
        /// without the LastCode check that GetStatus makes.
        /// </summary>
        public async Task<PaybyrdPaymentResponse?> Payment(decimal amount)
        {
            var uuid = Guid.NewGuid();

            var request = new PaybyrdPaymentRequest
            {
                Auth = new Auth
                {
                    ApiKey = _apiKey,
                },
                ZsClientId = _zsClientId,
                ZsTransactionId = uuid.ToString().Replace("{", "").Replace("}", ""),
                DataType = "json_object",
                Data = new PaybyrdPaymentRequestData
                {
                    Amount = amount.ToString("G", CultureInfo.InvariantCulture),
                    Currency = "EUR",
                    TerminalSerialNumber = _terminalSerialNumber,
                },
            };

            string json = JsonSerializer.Serialize(request);
            var headers = GetRequestHeaders(json);

            _logger.Information($"Request paybyrd payment request of {amount} with id {request.ZsTransactionId}");
            var response = await _client.PostRequest<PaybyrdPaymentResponseEnvelope>("v1.0/paybyrd/payment", json, headers);
            _logger.Information($"Request paybyrd payment request of {amount} with id {request.ZsTransactionId} ended with code: {_client.LastCode} {_client.LastError}");

            return response?.Response;
        }

        /// <summary>
        /// The amount gets two decimals in the current culture, and any comma is replaced by a dot,
        /// so 12.5m gives "12.50" whether the culture writes "12,50" or "12.50".
        /// </summary>
        public async Task<PaybyrdRefundResponse?> Refund(string transactionId, decimal amount)
        {
            var request = new PaybyrdRefundCancelRequest
            {
                Auth = new Auth
                {
                    ApiKey = _apiKey,
                },
                ZsTransactionId = "",
                ZsClientId = _zsClientId,
                DataType = "json_object",
                Data = new PaybyrdRefundCancelRequestData
                {
                    TransactionId = transactionId,
                    Amount = amount.ToString("F2").Replace(',', '.')
                }
            };
            string json = JsonSerializer.Serialize(request);
            var headers = GetRequestHeaders(json);

            _logger.Information("Request paybyrd refund request with id " + request.Data.TransactionId);
            var response = await _client.PostRequest<PaybyrdRefundResponseEnvelope>("v1.0/paybyrd/refund", json, headers);
            _logger.Information("Request paybyrd refund request with id " + request.Data.TransactionId + " ended with code: " + _client.LastCode + " " + _client.LastError);

            return response?.Response;
        }
    }
}

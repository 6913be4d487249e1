/*
 * Talks to a payment gateway over HTTP. It serializes payment, status and refund requests, signs
 * each body into the headers, and posts through one ZSHttpClient, then unwraps the reply envelope.
 * Every request carries a client identifier built from the constructor's serial, store and post
 * numbers. Callers such as TPASaltPay send Payment or Refund first, then call GetTransactionStatus
 * with the transaction id from the reply. Success is judged from the client's LastCode as read
 * right after each post.
 */
using Newtonsoft.Json;
using Serilog;
using System.Net;
using System.Net.Http.Headers;
using Bravanor.Commons;

namespace Bravanor.TPAs.SaltPay
{
    public class SaltPayService
    {
        private const string EVRARA_BASE_URL = "https://payments.example";
        // The gateway's key and signing secret are settings of each deployment (environment variables
        // EVRARA_API_KEY and EVRARA_API_SECRET).
        private static readonly string API_KEY = Environment.GetEnvironmentVariable("EVRARA_API_KEY") ?? "YOUR_API_KEY";
        private static readonly string API_SECRET = Environment.GetEnvironmentVariable("EVRARA_API_SECRET") ?? "YOUR_API_SECRET";

        /// <summary>
        /// Its LastCode and LastError describe the most recent post and are read immediately after
        /// each call.
        /// </summary>
        private readonly ZSHttpClient _client;
        private readonly string _apiKey;
        private readonly string _terminalSerialNumber;
        private readonly string _zsClientId;
        private readonly string _storeId;
        private readonly ILogger _logger;

        public SaltPayService(string serNum, string loja, string numPosto, string terminalSerialNumber, string apiKey, string storeId, ILogger logger)
        {
            this._client = new ZSHttpClient(EVRARA_BASE_URL, logger, false);
            this._apiKey = apiKey;
            this._storeId = storeId;
            this._terminalSerialNumber = terminalSerialNumber;
            // Joins the three identifiers with underscores, so serNum "A1", loja "3" and numPosto
            // "2" give "A1_3_2".
            this._zsClientId = $"{serNum}_{loja}_{numPosto}";
            this._logger = logger;
        }
        /// <summary>
        /// Makes one status query with a fresh GUID. It returns the envelope only when both it and
        /// its Response are present and the HTTP code was 200; any other code, including 201,
        /// yields null.
        /// </summary>
        private async Task<SaltPayStatusResponseEnvelope?> GetStatus(string? transactionId)
        {
            var model = new SaltPayStatusRequest
            {
                Auth = new Auth
                {
                    ApiKey = this._apiKey
                },
                ZsClientId = this._zsClientId,
                ZsTransactionId = Guid.NewGuid().ToString(),
                DataType = "json_object",
                Data = new Data
                {
                    TransactionId = transactionId,
                    TransactionType = "payment"
                }
            };

            // Serialized before the headers are built, because the signature header is computed
            // from this exact string.
            var body = System.Text.Json.JsonSerializer.Serialize(model);

            HttpRequestHeaders headers = this.GetRequestHeaders(body);

            var result = await this._client.PostRequest<SaltPayStatusResponseEnvelope?>("/saltpay/status", body, headers);

            if (result != null && result.Response != null && this._client.LastCode == HttpStatusCode.OK)
            {
                return result;
            }
            return null;
        }
        /// <summary>
        /// attempts counts failed queries, and the loop repeats while it is at most 3. That gives
        /// up to four GetStatus calls, each failure followed by a one-second pause, so about four
        /// seconds pass before null is returned.
        /// </summary>
        public async Task<SaltPayStatusResponse?> GetTransactionStatus(string? transactionId)
        {
            var attempts = 0;
            do
            {
                var result = await this.GetStatus(transactionId);
                if (result != null)
                {
                    return result.Response;
                }
                attempts++;
                await Task.Delay(1000);
            } while (attempts <= 3);

            return null;
        }
        /// <summary>
        /// Builds a new header collection on each call. The key in the header comes from the
        /// environment, while the request body's Auth carries the constructor's apiKey. The
        /// signature matches only the body string passed in, so that body must be sent unchanged.
        /// </summary>
        public HttpRequestHeaders GetRequestHeaders(string body)
        {
            var headers = new HttpClient().DefaultRequestHeaders;
            headers.Add("User-Agent", "velsato");
            headers.Add("X-EVRARA-APIKEY", API_KEY);
            headers.Add("X-EVRARA-SIGNATURE", ZSCryptography.HashRequest(body, API_SECRET));
            headers.Add("Request-Id", Guid.NewGuid().ToString().Replace("{", string.Empty).Replace("}", string.Empty));
            return headers;
        }

        /// <summary>
        /// Requests a euro payment on the configured terminal and store. On 200 or 201 it returns
        /// the reply's Response, which may be null. Otherwise it returns an empty response whose
        /// StatusMessage holds the client's last error text, which Purchase then tries to parse as
        /// a SaltPayResponseError.
        /// </summary>
        public async Task<SaltPayPaymentResponse> Payment(decimal amount)
        {
            SaltPayPaymentResponse paymentResponse = new SaltPayPaymentResponse();
            Guid id = Guid.NewGuid();
            var request = new SaltPayPaymentRequest()
            {
                Auth = new Auth()
                {
                    ApiKey = _apiKey
                },
                ZsClientId = this._zsClientId,
                ZsTransactionId = id.ToString().Replace("{", "").Replace("}", ""),
                DataType = "json_object",
                Data = new SaltPayPaymentRequestData()
                {
                    Amount = amount,
                    Currency = "EUR",
                    TerminalSerialNumber = this._terminalSerialNumber,
                    StoreId = this._storeId
                }
            };

            var body = System.Text.Json.JsonSerializer.Serialize(request);

            HttpRequestHeaders headers = this.GetRequestHeaders(body);
            _logger.Information($"Request SaltPay payment request of {amount} with id {request.ZsTransactionId}");

            var result = await this._client.PostRequest<SaltPayPaymentResponseEnvelope>("/saltpay/payment", body, headers);
            _logger.Information($"Request SaltPay payment request of {amount} with id {request.ZsTransactionId} ended with code: {_client.LastCode} {_client.LastError}");

            var codesSuccess = new List<HttpStatusCode>()
            {
                HttpStatusCode.Created,
                HttpStatusCode.OK
            };

            // A missing LastCode becomes Continue, which is not in the success list, so it takes
            // the error branch.
            if (codesSuccess.Contains(_client.LastCode ?? HttpStatusCode.Continue))
            {
                paymentResponse = result?.Response;
            }
            else
            {
                paymentResponse.StatusMessage = _client.LastError;
            }

            return paymentResponse;

        }
        /// <summary>
        /// Returns the envelope's Response, or null when no envelope came back. Unlike Payment it
        /// does not check the HTTP code, so the caller judges the reply by its content.
        /// </summary>
        public async Task<SaltPayRefundResponse> Refund(string gatewayPaymentId, decimal amount)
        {
            var model = new SaltPayRefundCancelRequest()
            {
                Auth = new Auth()
                {
                    ApiKey = _apiKey
                },
                ZsTransactionId = null,
                ZsClientId = this._zsClientId,
                DataType = "json_object",
                Data = new SaltPayRefundCancelRequestData()
                {
                    GatewayPaymentId = gatewayPaymentId,
                    Amount = amount
                }
            };

            var body = System.Text.Json.JsonSerializer.Serialize(model);

            HttpRequestHeaders headers = this.GetRequestHeaders(body);
            _logger.Information("Request SaltPay refund request with id " + gatewayPaymentId);

            var result = await this._client.PostRequest<SaltPayRefundResponseEnvelope>("/saltpay/refund", body, headers);
            _logger.Information("Request SaltPay refund request with id " + gatewayPaymentId + " ended with code: " + this._client.LastCode.ToString() + " " + this._client.LastError);

            return result?.Response;
        }
    }
}

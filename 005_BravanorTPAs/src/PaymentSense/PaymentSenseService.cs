/*
 * HTTP client for the card-terminal REST API. Every call builds a fresh HttpClient through
 * CreateHttpClient (base URL, Basic auth, versioned Accept type, software-house and installer
 * headers) and disposes of it with using. The async helpers return a tuple of (result, error
 * text), where an empty error means success. The public wrappers block on .Result and hand the
 * text back through an out parameter; the detail getters throw when it is set. A sale, refund or
 * end-of-day post yields a request id, and the caller then polls GetTransactionDetail or
 * GetReportDetail with that id.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Serilog;
using Bravanor.Commons;
using Bravanor.TPAs.Model;

namespace Bravanor.TPAs.PaymentSense
{
    public class PaymentSenseService
    {
        /// <summary>
        /// Kept encoded. CreateHttpClient turns it into the Software-House-Id header value through
        /// ZSCryptography on every client it builds.
        /// </summary>
        private const string SW_HOUSE_ID = "5313074812CD8AD3";
        /// <summary>
        /// Sent as the Accept media type; this vendor type selects the API version.
        /// </summary>
        private const string API_VERSION = "application/connect.v2+json";

        /// <summary>
        /// These paths are relative to BaseAddress, and relative URI resolution replaces the last
        /// base segment unless ApiUrl ends with "/". A base ending in ".../api" without a slash
        /// would lose "api".
        /// </summary>
        private const string METHOD_PREFIX = "pac/terminals";
        private const string METHOD_TRANSACTIONS = "transactions";
        private const string METHOD_REPORTS = "reports";

        private readonly TPARequestPaymentSense _request;
        private readonly ILogger _logger;

        public PaymentSenseService(TPARequestPaymentSense request, ILogger logger)
        {
            this._request = request;
            this._logger = logger;
        }

        #region HttpClient
        /// <summary>
        /// One client per call: every public method wraps the result in using, so no client or
        /// header state is shared between calls.
        /// </summary>
        private HttpClient CreateHttpClient()
        {
            HttpClient client = new HttpClient { BaseAddress = new Uri(_request.ApiUrl) };

            // The Basic credential is base64 of "POSId:ApiKey" in ASCII. For POSId "pos1" and key
            // "k" it is base64("pos1:k") = "cG9zMTpr". Non-ASCII characters would become '?'.
            String authToken = Convert.ToBase64String(Encoding.ASCII.GetBytes(_request.POSId + ":" + _request.ApiKey));
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(API_VERSION));
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", authToken);
            client.DefaultRequestHeaders.Add("Software-House-Id", ZSCryptography.Decrypt(ZSCryptography.HexToStr(SW_HOUSE_ID), 170));
            client.DefaultRequestHeaders.Add("Installer-Id", _request.InstallerId);

            return client;
        }
        #endregion

        #region List Terminals

        /// <summary>
        /// Returns the deserialized list, or TerminalList.NullInstance when the status is not 2xx
        /// or the body is null; callers such as ValidateTerminalId check the result before use.
        /// </summary>
        public async Task<TerminalList> GetTerminalList(Boolean allTerminals)
        {
            using (HttpClient client = this.CreateHttpClient())
            {
                // True adds the status=AVAILABLE filter; false lists every terminal.
                HttpResponseMessage response = await client.GetAsync(METHOD_PREFIX + (allTerminals ? "?status=AVAILABLE" : string.Empty));
                // Only the reason phrase is logged; the error body is not read on this path.
                if (response.IsSuccessStatusCode)
                {
                    string strTerminalList = await response.Content.ReadAsStringAsync();
                    if (strTerminalList != null)
                        return JsonConvert.DeserializeObject<TerminalList>(strTerminalList);
                }
                else
                {
                    _logger.Error("Error listing terminals: {0}", response.ReasonPhrase);
                }
            }
            return TerminalList.NullInstance;
        }
        #endregion

        #region Transactions

        /// <summary>
        /// Posts a sale and returns its request id for polling, or an empty string if no response
        /// object came back. The error text comes out through msgError.
        /// </summary>
        public string Sale(string terminalId, int amount, out String msgError)
        {
            SaleTransaction request = new SaleTransaction(amount);

            (TransactionResponse transactionResponse, string error) = ExecTransaction(terminalId, request).Result;
            msgError = error;
            return transactionResponse != null ? transactionResponse.RequestId : String.Empty;
        }

        /// <summary>
        /// The body is read before the status is checked. On failure the returned error is the HTTP
        /// reason phrase, not the body.
        /// </summary>
        private async Task<(TransactionResponse TransactionResponse, string msgError)> ExecTransaction(string terminalId, Transaction request)
        {
            using (HttpClient client = this.CreateHttpClient())
            {
                var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
                // For terminal "T1" this posts to pac/terminals/T1/transactions.
                var response = await client.PostAsync($"{METHOD_PREFIX}/{terminalId}/{METHOD_TRANSACTIONS}", content);

                string strTransactionResponse = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    if (strTransactionResponse != null)
                        return (JsonConvert.DeserializeObject<TransactionResponse>(strTransactionResponse), string.Empty);
                }
                else
                {
                    _logger.Error("Error: {0}", response.ReasonPhrase);
                }
                // Reached on any non-2xx status and when a 2xx body is null. The caller gets the
                // fallback object and the reason phrase.
                return (TransactionResponse.NullInstance, response?.ReasonPhrase);
            }
        }

        /// <summary>
        /// Throws an Exception carrying the reason text whenever the fetch reports an error. When
        /// it returns normally, msgError is null or whitespace.
        /// </summary>
        public FullTransactionResponse GetTransactionDetail(string terminalId, string requestId, out string msgError)
        {
            (FullTransactionResponse ftl, string error) = GetTransactionData(terminalId, requestId).Result;
            msgError = error;

            if (!string.IsNullOrWhiteSpace(msgError))
            {
                _logger.Error("Error getting transaction detail: {0}", msgError);
                throw new Exception(msgError);
            }
            return ftl;
        }

        private async Task<(FullTransactionResponse, string)> GetTransactionData(string terminalId, string requestId)
        {
            using (HttpClient client = this.CreateHttpClient())
            {
                // The same path as the post, with the request id appended:
                // pac/terminals/T1/transactions/{requestId}.
                var response = await client.GetAsync($"{METHOD_PREFIX}/{terminalId}/{METHOD_TRANSACTIONS}/{requestId}");
                if (response.IsSuccessStatusCode)
                {
                    string strTransactionResponse = await response.Content.ReadAsStringAsync();
                    if (strTransactionResponse != null)
                        return (JsonConvert.DeserializeObject<FullTransactionResponse>(strTransactionResponse), string.Empty);
                }
                else
                {
                    _logger.Error("Error getting transaction data: {0}", response.ReasonPhrase);
                }
                return (FullTransactionResponse.NullInstance, response?.ReasonPhrase);
            }
        }

        /// <summary>
        /// Sends DELETE to the same path that GetTransactionDetail reads. It returns true on any
        /// 2xx status, and otherwise returns the reason phrase through msgError.
        /// </summary>
        public bool CancelTransaction(string terminalId, string requestId, out string msgError)
        {
            using (HttpClient client = this.CreateHttpClient())
            {
                var response = client.DeleteAsync($"{METHOD_PREFIX}/{terminalId}/{METHOD_TRANSACTIONS}/{requestId}").Result;
                if (response.IsSuccessStatusCode)
                {
                    msgError = string.Empty;
                    return true;
                }
                else
                {
                    msgError = response.ReasonPhrase;
                    _logger.Error("Error canceling transaction: {0}", msgError);
                    return false;
                }
            }
        }
        #endregion
        #region Reports

        /// <summary>
        /// Mirrors GetTransactionDetail for reports: it throws on an error and otherwise returns
        /// the parsed report, which includes its lines and notifications.
        /// </summary>
        public ReportResponse GetReportDetail(string terminalId, string requestId, out string msgError)
        {
            (ReportResponse ftl, string error) = GetReportData(terminalId, requestId).Result;
            msgError = error;

            if (!string.IsNullOrWhiteSpace(msgError))
            {
                _logger.Error("Error getting report details: {0}", msgError);
                throw new Exception(msgError);
            }
            return ftl;
        }

        private async Task<(ReportResponse, string)> GetReportData(string terminalId, string requestId)
        {
            using (HttpClient client = this.CreateHttpClient())
            {
                var response = await client.GetAsync($"{METHOD_PREFIX}/{terminalId}/{METHOD_REPORTS}/{requestId}");
                if (response.IsSuccessStatusCode)
                {
                    string strTransactionResponse = await response.Content.ReadAsStringAsync();
                    if (strTransactionResponse != null)
                        return (JsonConvert.DeserializeObject<ReportResponse>(strTransactionResponse), string.Empty);
                }
                else
                {
                    _logger.Error("Error getting report data: {0}", response.ReasonPhrase);
                }
                return (ReportResponse.NullInstance, response?.ReasonPhrase);
            }
        }

        /// <summary>
        /// Posts a "REFUND" transaction for the given cent amount through the same path as a sale.
        /// The body holds only the type, the amount and the currency, with no reference to the
        /// original payment.
        /// </summary>
        internal string Refund(string terminalId, int returnAmountCents, out string msgError)
        {
            CustomTransaction request = new CustomTransaction("REFUND", returnAmountCents);

            (TransactionResponse transactionResponse, string error) = ExecTransaction(terminalId, request).Result;
            msgError = error;
            return transactionResponse != null ? transactionResponse.RequestId : String.Empty;
        }

        /// <summary>
        /// Like ExecTransaction, but it posts to the reports path. The reply is read as a
        /// TransactionResponse only to get the request id that GetReportDetail polls.
        /// </summary>
        private async Task<(TransactionResponse TransactionResponse, string msgError)> ExecReport(string terminalId, Report request)
        {
            using (HttpClient client = this.CreateHttpClient())
            {
                var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
                var response = await client.PostAsync($"{METHOD_PREFIX}/{terminalId}/{METHOD_REPORTS}", content);

                string strTransactionResponse = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    if (strTransactionResponse != null)
                        return (JsonConvert.DeserializeObject<TransactionResponse>(strTransactionResponse), string.Empty);
                }
                else
                {
                    _logger.Error("Error: {0}", response.ReasonPhrase);
                }
                return (TransactionResponse.NullInstance, response?.ReasonPhrase);
            }
        }

        /// <summary>
        /// Starts an END_OF_DAY report and returns its request id, or an empty string, with the
        /// error text through msgError.
        /// </summary>
        internal string EndOfDay(string terminalId, out string msgError)
        {
            Report request = new Report("END_OF_DAY");

            (TransactionResponse transactionResponse, string error) = ExecReport(terminalId, request).Result;
            msgError = error;
            return transactionResponse != null ? transactionResponse.RequestId : String.Empty;
        }

        #endregion
        
    }
}

/*
 * Talks to PaymentSense terminals through their REST connect API and turns the results into calls
 * on the shared terminal state. PaymentSenseService builds an authenticated HttpClient per call,
 * posts sale, refund and end-of-day requests, and reads back terminal lists, transaction details
 * and reports as the DTOs declared above it. TPAPaymentSense drives each operation: it checks that
 * a terminal id is set, starts the request to get a request id, then polls that id up to 30 times
 * two seconds apart. It reports progress, success or failure through _state and renders receipt
 * lines into printable text. The service's sale, detail and report methods block on their async
 * calls with .Result, so the TPA operations run synchronously on the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Serilog;
using Bravanor.Commons;
using Bravanor.TPAs.Model;

namespace Bravanor.TPAs.PaymentSense
{
    /// <summary>
    /// Base of the request bodies posted to the transactions endpoint; TransactionType is
    /// serialized as given, for example SALE or REFUND from the subclasses below.
    /// </summary>
    public class Transaction
    {
        public string TransactionType { get; private set; }

        public Transaction(string type)
        {
            TransactionType = type;
        }
    }

    public class CustomTransaction : Transaction
    {
        public int Amount { get; private set; }
        public string Currency { get; private set; }

        /// <summary>
        /// Purchase and Refund pass their cent values here unchanged, so a 12.50 sale arrives as
        /// Amount 1250, and Currency is always EUR.
        /// </summary>
        public CustomTransaction(string type, int amount) : base(type)
        {
            Amount = amount;
            Currency = "EUR";
        }
    }

    public class SaleTransaction : CustomTransaction
    {
        public int AmountCashback { get; private set; }
        public bool CardholderNotPresent { get; private set; }
        /// <summary>
        /// A sale always goes out with no cashback and the cardholder marked present; both are
        /// fixed here and have private setters.
        /// </summary>
        public SaleTransaction(int amount) : base("SALE", amount)
        {
            AmountCashback = 0;
            CardholderNotPresent = false;
        }
    }
    
    /// <summary>
    /// Body posted to the reports endpoint; EndOfDay sends ReportType END_OF_DAY.
    /// </summary>
    public class Report
    {
        public Report(string reportType)
        {
            ReportType = reportType;
        }

        public string ReportType { get; set; }
    }

    public class Terminal
    {
        public string Tid { get; set; }
        public string Status { get; set; }
        public string Currency { get; set; }

        public Terminal() { }
    }

    /// <summary>
    /// Shape of the terminal list response; the constructor starts Terminals empty, so a reply with
    /// no terminals key still leaves a usable collection.
    /// </summary>
    public class TerminalList
    {
        /// <summary>
        /// Returned by GetTerminalList on failure or on an empty body, which is why
        /// ValidateTerminalId checks for null before reading Terminals.
        /// </summary>
        public static TerminalList NullInstance;

        public List<Terminal> Terminals { get; set; }

        public TerminalList()
        {
            Terminals = new List<Terminal>();
        }
    }

    /// <summary>
    /// Reply to a transaction or report start: only RequestId is kept, and it is the key later used
    /// to poll the GET detail endpoints.
    /// </summary>
    public class TransactionResponse
    {
        public static TransactionResponse NullInstance;
        public string RequestId { get; set; }

        public TransactionResponse() { }
    }

    public class BaseTransactionResponse : TransactionResponse
    {
        public string[] Notifications { get; set; }
        public string UserMessage { get; set; }

        public BaseTransactionResponse() { }
    }

    /// <summary>
    /// Poll result for one transaction; a null or unrecognised TransactionResult makes the polling
    /// loops fall through to the Notifications check and keep waiting.
    /// </summary>
    public class FullTransactionResponse : BaseTransactionResponse
    {
        public static FullTransactionResponse NullInstance;
        public string TransactionId { get; set; }
        public string TransactionResult { get; set; }
        public ReceiptLines ReceiptLines { get; set; }

        public FullTransactionResponse() { }
    }

    /// <summary>
    /// MERCHANT and CUSTOMER bind to the receipt keys of the reply; Newtonsoft matches property
    /// names without regard to case.
    /// </summary>
    public class ReceiptLines
    {
        public List<ReceiptLine> MERCHANT { get; set; }
        public List<ReceiptLine> CUSTOMER { get; set; }

        public ReceiptLines() { }
    }
    public class ReportResponse : BaseTransactionResponse
    {
        public static ReportResponse NullInstance;
        public List<ReceiptLine> ReportLines { get; set; }

        public ReportResponse() { }
    }

    /// <summary>
    /// One printable receipt or report row; Format holds style flags such as BOLD and Type marks
    /// special rows such as LINE_SEPARATOR_DOUBLE, both read by GetPrintText.
    /// </summary>
    public class ReceiptLine
    {
        public string[] Format { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }

        public ReceiptLine() { }
    }
    public class PaymentSenseService
    {
        /// <summary>
        /// Not sent as written: CreateHttpClient passes it through ZSCryptography.HexToStr and
        /// Decrypt before it becomes the Software-House-Id header.
        /// </summary>
        private const string SW_HOUSE_ID = "SOFTWARE_HOUSE_ID_PLACEHOLDER";
        /// <summary>
        /// Sent as the Accept media type on every request.
        /// </summary>
        private const string API_VERSION = "application/connect.v2+json";
        /// <summary>
        /// Relative to ApiUrl; every endpoint is built as pac/terminals, optionally followed by
        /// /{terminalId}/transactions or /reports and then /{requestId}.
        /// </summary>
        private const string METHOD_PREFIX = "pac/terminals";
        private const string METHOD_TRANSACTIONS = "transactions";
        private const string METHOD_REPORTS = "reports";

        private readonly TPARequestPaymentSense _request;
        private readonly ILogger _logger;

        public PaymentSenseService(TPARequestPaymentSense request, ILogger logger)
        {
            _request = request;
            _logger = logger;
        }

        /// <summary>
        /// Builds a fresh client per call, disposed by each caller's using block. Basic auth is the
        /// base64 of POSId:ApiKey in ASCII; for example, POSId pos and ApiKey key give pos:key,
        /// encoded as cG9zOmtleQ==. Installer-Id comes straight from the request.
        /// </summary>
        private System.Net.Http.HttpClient CreateHttpClient()
        {
            var httpClient = new System.Net.Http.HttpClient
            {
                BaseAddress = new Uri(_request.ApiUrl)
            };

            var authorization = Convert.ToBase64String(
                System.Text.Encoding.ASCII.GetBytes($"{_request.POSId}:{_request.ApiKey}"));

            httpClient.DefaultRequestHeaders.Accept.Add(
                new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(API_VERSION));
            httpClient.DefaultRequestHeaders.Authorization =
                new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", authorization);
            httpClient.DefaultRequestHeaders.Add("Software-House-Id", ZSCryptography.Decrypt(ZSCryptography.HexToStr(SW_HOUSE_ID), 170));
            httpClient.DefaultRequestHeaders.Add("Installer-Id", _request.InstallerId);

            return httpClient;
        }

        /// <summary>
        /// Lists terminals with GET pac/terminals; with allTerminals true the query
        /// ?status=AVAILABLE is appended, and with false no filter is sent. Returns the
        /// deserialized list on success; otherwise it logs the reason phrase and returns
        /// TerminalList.NullInstance.
        /// </summary>
        public async System.Threading.Tasks.Task<TerminalList> GetTerminalList(bool allTerminals)
        {
            using (var client = CreateHttpClient()) 
            {
                var response = await client.GetAsync(METHOD_PREFIX + (allTerminals ? "?status=AVAILABLE" : string.Empty));

                if (response.IsSuccessStatusCode)
                {
                    var terminalList = await response.Content.ReadAsStringAsync();

                    if (terminalList is not null)
                    {
                        return Newtonsoft.Json.JsonConvert.DeserializeObject<TerminalList>(terminalList);
                    }
                }
                else
                {
                    _logger.Error("Error listing terminals: {0}", response.ReasonPhrase);
                }

                return TerminalList.NullInstance;
            }
        }

        /// <summary>
        /// Starts a sale and blocks until the POST completes. Returns the terminal's RequestId, or
        /// an empty string when no response object came back; msgError is empty on success and
        /// holds the HTTP reason phrase otherwise.
        /// </summary>
        public string Sale(string terminalId, int amount, out string msgError)
        {
            var transaction = new SaleTransaction(amount);
            var response = ExecTransaction(terminalId, transaction).Result;
            msgError = response.Item2;

            if (response.Item1 is not null)
            {
                return response.Item1.RequestId;
            }
            return string.Empty;
        }

        /// <summary>
        /// Posts the serialized transaction to pac/terminals/{terminalId}/transactions. Newtonsoft
        /// serializes the runtime type, so a SaleTransaction also sends Amount, Currency,
        /// AmountCashback and CardholderNotPresent under their C# property names. The body is read
        /// before the status check but parsed only on success.
        /// </summary>
        private async System.Threading.Tasks.Task<(TransactionResponse, string)> ExecTransaction(string terminalId, Transaction request)
        {
            using (var client = CreateHttpClient())
            {
                var content = new System.Net.Http.StringContent(
                    Newtonsoft.Json.JsonConvert.SerializeObject(request),
                    Encoding.UTF8, "application/json");

                var response = await client.PostAsync($"{METHOD_PREFIX}/{terminalId}/{METHOD_TRANSACTIONS}", content);
                var responseBody = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    if (responseBody is not null)
                    {
                        return (Newtonsoft.Json.JsonConvert.DeserializeObject<TransactionResponse>(responseBody), string.Empty);
                    }
                }
                else
                {
                    _logger.Error("Error: {0}", response.ReasonPhrase);
                }

                // On the failure path the reason phrase becomes the error text that Sale and
                // Refund hand back through msgError.
                return (TransactionResponse.NullInstance, response?.ReasonPhrase);
            }
        }

        /// <summary>
        /// Synchronous wrapper used by the polling loops. A non-blank error is logged and thrown,
        /// so a failed poll ends Purchase or Refund with an exception rather than another retry.
        /// </summary>
        public FullTransactionResponse GetTransactionDetail(string terminalId, string requestId, out string msgError)
        {
            var resultado = GetTransactionData(terminalId, requestId).Result;
            var transaction = resultado.Item1;
            msgError = resultado.Item2;

            if (!string.IsNullOrWhiteSpace(msgError))
            {
                _logger.Error("Error getting transaction detail: {0}", msgError);
                throw new Exception(msgError);
            }

            return transaction;
        }

        /// <summary>
        /// GETs pac/terminals/{terminalId}/transactions/{requestId}; the tuple carries either the
        /// parsed detail with an empty error or the fallback instance with the reason phrase.
        /// </summary>
        private async System.Threading.Tasks.Task<(FullTransactionResponse, string)> GetTransactionData(string terminalId, string requestId)
        {
            using (var client = CreateHttpClient())
            {
                var response = await client.GetAsync($"{METHOD_PREFIX}/{terminalId}/{METHOD_TRANSACTIONS}/{requestId}");

                if (response.IsSuccessStatusCode)
                {
                    var responseBody = await response.Content.ReadAsStringAsync();
                    if (responseBody is not null)
                    {
                        return (Newtonsoft.Json.JsonConvert.DeserializeObject<FullTransactionResponse>(responseBody), string.Empty);
                    }
                }
                else
                {
                    _logger.Error("Error getting transaction data: {0}", response.ReasonPhrase);
                }

                return (FullTransactionResponse.NullInstance, response?.ReasonPhrase);
            }
        }

        /// <summary>
        /// Sends DELETE to the same transaction URL used for polling. Returns true only on a
        /// success status; otherwise msgError holds the reason phrase.
        /// </summary>
        public bool CancelTransaction(string terminalId, string requestId, out string msgError)
        {
            using (var client = CreateHttpClient())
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

        /// <summary>
        /// Same pattern as GetTransactionDetail, but for reports: a non-blank error is logged and
        /// thrown, which ends ClosePeriod's polling.
        /// </summary>
        public ReportResponse GetReportDetail(string terminalId, string requestId, out string msgError)
        {
            var resultado = GetReportData(terminalId, requestId).Result;
            var report = resultado.Item1;
            msgError = resultado.Item2;

            if (!string.IsNullOrWhiteSpace(msgError))
            {
                _logger.Error("Error getting report details: {0}", msgError);
                throw new Exception(msgError);
            }

            return report;
        }

        private async System.Threading.Tasks.Task<(ReportResponse, string)> GetReportData(string terminalId, string requestId)
        {
            using (var client = CreateHttpClient())
            { 
                var response = await client.GetAsync($"{METHOD_PREFIX}/{terminalId}/{METHOD_REPORTS}/{requestId}");

                if (response.IsSuccessStatusCode)
                {
                    var responseBody = await response.Content.ReadAsStringAsync();
                    if (responseBody is not null)
                    {
                        return (Newtonsoft.Json.JsonConvert.DeserializeObject<ReportResponse>(responseBody), string.Empty);
                    }
                }
                else
                {
                    _logger.Error("Error getting report data: {0}", response.ReasonPhrase);
                }

                return (ReportResponse.NullInstance, response?.ReasonPhrase);
            }
        }

        /// <summary>
        /// Only the type REFUND and the cent amount are posted; the body carries no reference to an
        /// earlier sale. The returned RequestId is polled like a sale's.
        /// </summary>
        internal string Refund(string terminalId, int returnAmountCents, out string msgError)
        {
            var transaction = new CustomTransaction("REFUND" ,returnAmountCents);
            var response = ExecTransaction(terminalId, transaction).Result;
            msgError = response.Item2;

            if (response.Item1 is not null)
            {
                return response.Item1.RequestId;
            }
            return string.Empty;
        }

        /// <summary>
        /// Same flow as ExecTransaction, but it posts a Report to the reports endpoint and keeps
        /// only the RequestId of the reply.
        /// </summary>
        private async System.Threading.Tasks.Task<(TransactionResponse, string)> ExecReport(string terminalId, Report request)
        {
            using (var client = CreateHttpClient())
            {
                var content = new System.Net.Http.StringContent(
                    Newtonsoft.Json.JsonConvert.SerializeObject(request),
                    Encoding.UTF8, "application/json");

                var response = await client.PostAsync($"{METHOD_PREFIX}/{terminalId}/{METHOD_REPORTS}", content);
                var responseBody = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    if (responseBody is not null)
                    {
                        return (Newtonsoft.Json.JsonConvert.DeserializeObject<TransactionResponse>(responseBody), string.Empty);
                    }
                }
                else
                {
                    _logger.Error("Error: {0}", response.ReasonPhrase);
                }

                return (TransactionResponse.NullInstance, response?.ReasonPhrase);
            }
        }

        /// <summary>
        /// Starts an END_OF_DAY report and returns its RequestId for GetReportDetail polling, or an
        /// empty string with msgError set to the reason phrase.
        /// </summary>
        internal string EndOfDay(string terminalId, out string msgError)
        {
            var report = new Report("END_OF_DAY");
           
            var response = ExecReport(terminalId, report).Result;
            msgError = response.Item2;

            if (response.Item1 is not null)
            {
                return response.Item1.RequestId;
            }
            return string.Empty;
        }
    }
    
    /// <summary>
    /// Adapter between the generic TPA operations and PaymentSenseService; results reach the caller
    /// through _state rather than through return values.
    /// </summary>
    public class TPAPaymentSense : BaseAPITPA
    {
        private PaymentSenseService _service;
        private string _terminalId;
        private TPALanguagePack _languagePack;

        public TPAPaymentSense(TPARequestPaymentSense request, ITPAState state) :
            base(TPAModelEnum.PAYMENTSENSE)
        {
            _state = state;
            _service = new PaymentSenseService(request, _logger);
            _terminalId = request.TerminalId;

            // Resolves the user-facing status texts for the request's language code; the _state
            // messages below take their text from this pack.
            _languagePack = ZSLocalization.GetLanguage<TPALanguagePack>(request.LanguageCode, "");
        }


        /// <summary>
        /// Maps a final terminal result to a state call. Only SUCCESSFUL counts as success; the
        /// other five known results report failure, with TIMED_OUT using the OUT_OF_SERVICE text.
        /// Returns true for any of the six so the caller stops polling, and false for null or any
        /// other value so it keeps waiting.
        /// </summary>
        private bool ValidateTransactionResult(string transactionResult)
        {
            if (transactionResult is not null)
            {
                switch (transactionResult)
                {
                    case "SUCCESSFUL":
                        _state.Success(_languagePack.SUCCESS);
                        return true;
                    case "DECLINED":
                        _state.Failure(_languagePack.DECLINED);
                        return true;
                    case "VOID":
                        _state.Failure(_languagePack.VOID);
                        return true;
                    case "UNSUCCESSFUL":
                        _state.Failure(_languagePack.UNSUCCESSFUL);
                        return true;
                    case "CANCELLED":
                        _state.Failure(_languagePack.CANCELLED);
                        return true;
                    case "TIMED_OUT":
                        _state.Failure(_languagePack.OUT_OF_SERVICE);
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Handles the first entry of Notifications. Progress values update the Processing text and
        /// return false so polling continues; TRANSACTION_FINISHED and SIGNATURE_VERIFICATION
        /// report success and return true, which ends the poll. Unknown values change nothing and
        /// return false.
        /// </summary>
        private bool ValidateLastNotification(string lastNotification)
        {
            switch (lastNotification)
            {
                case "REPLACE_PAPER":
                    _state.Processing(_languagePack.REPLACE_PAPER);
                    break;
                case "TRANSACTION_STARTED":
                    _state.Processing(_languagePack.TRANSACTION_STARTED);
                    break;
                case "PRESENT_CARD":
                    _state.Processing(_languagePack.PRESENT_CARD);
                    break;
                case "PLEASE_WAIT":
                    _state.Processing(_languagePack.PLEASE_WAIT);
                    break;
                case "PIN_ENTRY":
                    _state.Processing(_languagePack.PIN_ENTRY);
                    break;
                case "CONNECTING":
                    _state.Processing(_languagePack.CONNECTING);
                    break;
                case "CONNECTION_MADE":
                    _state.Processing(_languagePack.CONNECTION_MADE);
                    break;
                case "APPROVED":
                    _state.Processing(_languagePack.APPROVED);
                    break;
                case "TRANSACTION_FINISHED":
                    _state.Success(_languagePack.TRANSACTION_FINISHED);
                    return true;
                case "SIGNATURE_VERIFICATION":
                    _state.Success(_languagePack.SIGNATURE_NEEDED);
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True only for a non-null transaction whose result is exactly CANCELLED; the loops use it
        /// to stop polling.
        /// </summary>
        private bool IsTransactionCancelled(FullTransactionResponse transaction)
        {
            return transaction is not null && transaction.TransactionResult is not null
                && transaction.TransactionResult == "CANCELLED";
        }

        /// <summary>
        /// Without a configured terminal id, no operation runs. The terminal list is fetched
        /// unfiltered, and a null or empty list throws NO_TPA_AVAILABLE. Otherwise the state
        /// reports PLEASE_SELECT_TPA and false tells the caller to return.
        /// </summary>
        private bool ValidateTerminalId()
        {
            if (string.IsNullOrWhiteSpace(_terminalId))
            {
                _state.Processing(_languagePack.TERMINAL_LIST);
                var terminalList = _service.GetTerminalList(false).Result;

                if (terminalList is null || terminalList.Terminals.Count == 0)
                {
                    throw new Exception(_languagePack.NO_TPA_AVAILABLE);
                }

                _state.Success(_languagePack.PLEASE_SELECT_TPA);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Flattens receipt lines into printer text, joining entries with newlines. BOLD rows are
        /// wrapped in #SETBOLD and #UNSETBOLD marker lines. A LINE_SEPARATOR_DOUBLE row prints its
        /// first character 40 times, so a value of = becomes a 40-character rule.
        /// </summary>
        private string GetPrintText(List<ReceiptLine> report)
        {
            var stringBuilder = new StringBuilder();
            foreach (var line in report)
            {
                if (stringBuilder.Length > 0)
                {
                    stringBuilder.Append('\n');
                }

                if (line.Format.Contains("BOLD"))
                {
                    stringBuilder.Append("#SETBOLD").Append('\n');
                }

                if (line.Type == "LINE_SEPARATOR_DOUBLE")
                {
                    stringBuilder.Append(new String(line.Value[0], 40));
                }
                else
                {
                    stringBuilder.Append(line.Value);
                }

                if (line.Format.Contains("BOLD"))
                {
                    stringBuilder.Append('\n').Append("#UNSETBOLD");
                }
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Logs the title with the raw message, then throws with the localized ERROR prefix, so
        /// callers never continue past this call.
        /// </summary>
        private void GenerateErrorAndQuit(string errorTitle, string msgError)
        {
            _logger.Error(errorTitle + " " + msgError);
            throw new Exception(_languagePack.ERROR + " : " + msgError);
        }

        /// <summary>
        /// Reports the operation as cancelled to the state first. Only when a request id is known
        /// does it send the DELETE to the terminal, and the outcome of that call is only logged.
        /// </summary>
        private void CancelTransaction(string requestId)
        {
            _state.Failure(_languagePack.CANCELLED);

            _logger.Information("==TRANSACTION_CANCELED_BY_POS==");
            if (!string.IsNullOrEmpty(requestId))
            {
                if (_service.CancelTransaction(_terminalId, requestId, out var msgError))
                {
                    _logger.Information("==CANCELATION_SENT_TO_TERMINAL==SUCCESS");
                }
                else
                {
                    _logger.Information($"==ERROR_SENDING_CANCELATION_TO_TERMINAL== {msgError}");
                }
            }
        }

        /// <summary>
        /// Starts a sale, then polls its detail up to 30 times with 2 seconds between polls, about
        /// one minute in all. A poll ends the purchase when the result is final or the first
        /// notification is terminal; both receipts are then copied into the state and the content
        /// is cleared.
        /// </summary>
        public override void Purchase(int cents)
        {
            if(!ValidateTerminalId()) return;

            _state.Processing(_languagePack.PAYMENT);

            var requestId = _service.Sale(_terminalId, cents, out var msgError);
            // The error is raised only when no request id came back and an error text exists;
            // GenerateErrorAndQuit throws, so in that case polling never starts.
            if (string.IsNullOrWhiteSpace(requestId) &&
                !string.IsNullOrWhiteSpace(msgError))
            {
                GenerateErrorAndQuit("==ERROR_ONPURCHASE==", msgError);
            }

            bool cancelled = false;
            for (var i = 0; !cancelled && i < 30; i++)
            {
                var transaction = _service.GetTransactionDetail(_terminalId, requestId, out msgError);
                cancelled = IsTransactionCancelled(transaction);
                if (!string.IsNullOrEmpty(msgError)) 
                {
                    GenerateErrorAndQuit("==ERROR_ONPURCHASE==", msgError);
                }

                if (transaction is not null)
                {
                    // The transaction id is shown as content while polling and cleared once the
                    // receipts are stored.
                    _state.SetContent(transaction.TransactionId);
                    if (transaction.TransactionResult is not null &&
                        ValidateTransactionResult(transaction.TransactionResult))
                    {
                        _state.SetMerchantReceipt(GetPrintText(transaction.ReceiptLines.MERCHANT)).
                            SetCustomerReceipt(GetPrintText(transaction.ReceiptLines.CUSTOMER)).
                            ClearContent();
                        return;
                    }
                    if (transaction.Notifications is not null &&
                        transaction.Notifications.Count() > 0 &&
                        ValidateLastNotification(transaction.Notifications[0]))
                    {
                        _state.SetMerchantReceipt(GetPrintText(transaction.ReceiptLines.MERCHANT)).
                            SetCustomerReceipt(GetPrintText(transaction.ReceiptLines.CUSTOMER)).
                            ClearContent();
                        return;
                    }
                }

                // Neither a final result nor a terminal notification has arrived yet, so wait
                // before the next poll.
                Thread.Sleep(2000);
            }

            // CancelTransaction runs only when the cancelled flag stopped the loop; after 30
            // unresolved polls the method returns with no further state call.
            if (cancelled)
            {
                CancelTransaction(requestId);
            }
        }

        /// <summary>
        /// Same start-and-poll flow as Purchase, for a REFUND of returnAmountCents. The reference
        /// is not passed to the service, and no transaction id is shown as content while polling.
        /// </summary>
        public override void Refund(string reference, int returnAmountCents)
        {
            if (!ValidateTerminalId()) return;

            _state.Processing(_languagePack.REFUND);

            var requestId = _service.Refund(_terminalId, returnAmountCents, out var msgError);
            if (string.IsNullOrWhiteSpace(requestId) &&
                !string.IsNullOrWhiteSpace(msgError))
            {
                GenerateErrorAndQuit("==ERROR_ONREFUND==", msgError);
            }

            bool cancelled = false;
            for (var i = 0; !cancelled && i < 30; i++)
            {
                var transaction = _service.GetTransactionDetail(_terminalId, requestId, out msgError);
                cancelled = IsTransactionCancelled(transaction);
                if (!string.IsNullOrEmpty(msgError))
                {
                    GenerateErrorAndQuit("==ERROR_ONREFUND==", msgError);
                }

                if (transaction is not null)
                {
                    if (transaction.TransactionResult is not null &&
                        ValidateTransactionResult(transaction.TransactionResult))
                    {
                        _state.SetMerchantReceipt(GetPrintText(transaction.ReceiptLines.MERCHANT)).
                            SetCustomerReceipt(GetPrintText(transaction.ReceiptLines.CUSTOMER)).
                            ClearContent();
                        return;
                    }
                    if (transaction.Notifications is not null &&
                        transaction.Notifications.Count() > 0 &&
                        ValidateLastNotification(transaction.Notifications[0]))
                    {
                        _state.SetMerchantReceipt(GetPrintText(transaction.ReceiptLines.MERCHANT)).
                            SetCustomerReceipt(GetPrintText(transaction.ReceiptLines.CUSTOMER)).
                            ClearContent();
                        return;
                    }
                }

                Thread.Sleep(2000);
            }

            if (cancelled)
            {
                // An empty request id is passed, so only the cancelled state is reported and no
                // DELETE is sent.
                CancelTransaction(string.Empty);
            }
        }

        /// <summary>
        /// Runs the end-of-day report on the configured terminal and polls it up to 30 times, 2
        /// seconds apart. Completion is a first notification equal to REPORT_FINISHED; the report
        /// lines then become the state content and DAY_END is reported as success.
        /// </summary>
        public override void ClosePeriod()
        {
            if (!ValidateTerminalId()) return;

            _state.Processing(_languagePack.DAY_END);
            var requestId = _service.EndOfDay(_terminalId, out var msgError);
            if (string.IsNullOrWhiteSpace(requestId) &&
                !string.IsNullOrWhiteSpace(msgError))
            {
                GenerateErrorAndQuit("==ERROR_ONCLOSEPERIOD==", msgError);
            }

            bool cancelled = false;
            for (var i = 0; !cancelled && i < 30; i++)
            {
                var report = _service.GetReportDetail(_terminalId, requestId, out msgError);
                if (!string.IsNullOrEmpty(msgError))
                {
                    GenerateErrorAndQuit("==ERROR_ONCLOSEPERIOD==", msgError);
                }

                if (report != null && report.Notifications.Any() && report.Notifications[0] == "REPORT_FINISHED")
                {
                    _state.SetContent(GetPrintText(report.ReportLines)).Success(_languagePack.DAY_END);
                    return;
                }

                Thread.Sleep(2000);
            }
          
        }
    }
}

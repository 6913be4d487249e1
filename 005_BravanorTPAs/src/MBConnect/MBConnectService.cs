/*
 * Wraps a terminal's HTTP API on port 8080 through one ZSHttpClient and exposes one async method
 * per endpoint. POST methods build a request object and serialize it with Newtonsoft.Json. The GET
 * and DELETE methods send no body. Each method returns the typed response only if the body is
 * non-null and the client's LastCode is an accepted status; otherwise it returns null. GET methods
 * accept only 200, while POST and DELETE methods also accept 201. Non-accepted statuses and empty
 * bodies both reach callers as the same null.
 */
using Newtonsoft.Json;
using Serilog;
using System;
using Bravanor.Commons;

namespace Bravanor.TPAs.MBConnect
{
    public class MBConnectService
    {
        readonly ILogger _logger;
        /// <summary>
        /// Shared by every method. LastCode is read after each await, so the status checked belongs
        /// to whichever request the client completed last, and calls on one instance are expected
        /// not to overlap.
        /// </summary>
        readonly ZSHttpClient _client;

        public MBConnectService(string apiUrl, ILogger logger)
        {
            _client = new ZSHttpClient("http://" + apiUrl + ":8080/", logger, false);
            _logger = logger;
        }


        public async System.Threading.Tasks.Task<MBConnectTerminalStatusResponse> GetStatus()
        {
            // Only 200 counts as success for this GET; a 201 or any other code returns null even
            // if a body was parsed.
            var response = await _client.GetRequest<MBConnectTerminalStatusResponse>("terminalStatus");

            if (response != null && _client.LastCode == System.Net.HttpStatusCode.OK)
                return response;

            return null;
        }

        public async System.Threading.Tasks.Task<MBConnectReconciliationResponse> Reconciliation(string iban = "")
        {
            var request = JsonConvert.SerializeObject(new MBConnectReconciliationRequest() { IBAN = iban });
            var response = await _client.PostRequest<MBConnectReconciliationResponse>("reconciliation", request);

            if (response != null && (_client.LastCode == System.Net.HttpStatusCode.OK || _client.LastCode == System.Net.HttpStatusCode.Created))
                return response;

            return null;
        }

        /// <summary>
        /// amount is a double here, whereas Payment and PaymentWithReceipt take a decimal.
        /// originalTransactionData is placed into the request as given.
        /// </summary>
        public async System.Threading.Tasks.Task<MBConnectRefundResponse> Refund(string transactionId, double amount, string reference, OriginalTransactionData originalTransactionData)
        {
            var request = JsonConvert.SerializeObject(new MBConnectRefundRequest()
            {
                RefundTransactionId = transactionId,
                Amount = amount,
                Reference = reference,
                OriginalTransactionData = originalTransactionData
            });
            var response = await _client.PostRequest<MBConnectRefundResponse>("refund", request);

            if (response != null && (_client.LastCode == System.Net.HttpStatusCode.OK || _client.LastCode == System.Net.HttpStatusCode.Created))
                return response;

            return null;
        }

        public async System.Threading.Tasks.Task<MBConnectPaymentResponse> Payment(string transactionRef, decimal amount)
        {
            // Total carries the decimal amount as given; no rounding or range check happens first,
            // so zero or negative values are sent as they are.
            var request = JsonConvert.SerializeObject(new MBConnectPaymentRequest()
            {
                Total = amount,
                TransactionRef = transactionRef,
            });
            var response = await _client.PostRequest<MBConnectPaymentResponse>("payment", request);

            if (response != null && (_client.LastCode == System.Net.HttpStatusCode.OK || _client.LastCode == System.Net.HttpStatusCode.Created))
                return response;

            return null;
        }

        /// <summary>
        /// Follows the same flow as Payment, but posts to paymentWithReceipt and deserializes into
        /// MBConnectPaymentWithReceiptResponse.
        /// </summary>
        public async System.Threading.Tasks.Task<MBConnectPaymentWithReceiptResponse> PaymentWithReceipt(string transactionRef, decimal amount)
        {
            var request = JsonConvert.SerializeObject(new MBConnectPaymentWithReceiptRequest()
            {
                Total = amount,
                TransactionRef = transactionRef,
            });
            var response = await _client.PostRequest<MBConnectPaymentWithReceiptResponse>("paymentWithReceipt", request);

            if (response != null && (_client.LastCode == System.Net.HttpStatusCode.OK || _client.LastCode == System.Net.HttpStatusCode.Created))
                return response;

            return null;
        }

        public async System.Threading.Tasks.Task<MBConnectLastReceiptResponse> LastReceipt()
        {
            // Like GetStatus, this accepts only 200.
            var response = await _client.GetRequest<MBConnectLastReceiptResponse>("lastReceipt");

            if (response != null && _client.LastCode == System.Net.HttpStatusCode.OK)
                return response;

            return null;
        }

        public async System.Threading.Tasks.Task<MBConnectCredentialsResponse> Credentials()
        {
            // These four values are fixed literals, so every call posts the same merchant and
            // terminal identifiers regardless of the caller.
            int merchantId = 123;
            int terminalId = 456;
            string merchantAuthId = "string";
            string merchantAuthKey = "string";

            var request = JsonConvert.SerializeObject(new MBConnectCredentialsRequest()
            {
                MerchantId = merchantId,
                TerminalId = terminalId,
                MerchantAuthId = merchantAuthId,
                MerchantAuthKey = merchantAuthKey
            });
            var response = await _client.PostRequest<MBConnectCredentialsResponse>("credentials", request);

            if (response != null && (_client.LastCode == System.Net.HttpStatusCode.OK || _client.LastCode == System.Net.HttpStatusCode.Created))
                return response;

            return null;
        }

        public async System.Threading.Tasks.Task<MBConnectValidatePairingCodeResponse> ValidatePairingCode()
        {
            // The pairing code is fixed at 123456 and posted to the pairing path; Pairing below
            // sends a DELETE to that same path.
            int pairingCode = 123456;

            var request = JsonConvert.SerializeObject(new MBConnectValidatePairingCodeRequest()
            {
                PairingCode = pairingCode,
            });
            var response = await _client.PostRequest<MBConnectValidatePairingCodeResponse>("pairing", request);

            if (response != null && (_client.LastCode == System.Net.HttpStatusCode.OK || _client.LastCode == System.Net.HttpStatusCode.Created))
                return response;

            return null;
        }

        public async System.Threading.Tasks.Task<MBConnectPairingResponse> Pairing()
        {
            
            // No body is sent. The DELETE verb is the only thing that distinguishes this call from
            // ValidatePairingCode's POST to the same route.
            var response = await _client.DeleteRequest<MBConnectPairingResponse>("pairing");

            if (response != null && (_client.LastCode == System.Net.HttpStatusCode.OK || _client.LastCode == System.Net.HttpStatusCode.Created))
                return response;

            return null;
        }

        public async System.Threading.Tasks.Task<MBConnectConfigResponse> Config()
        {
            // All settings are literals, so every call sends the same configuration. The Ms keys
            // point to milliseconds, which would make PaymentTXIdTimeoutMs 120000 two minutes and
            // SystemTimeoutMs 30000 thirty seconds.
            var request = JsonConvert.SerializeObject(new MBConnectConfigRequest()
            {
                ItemsListTitle = "Transaction Items",
                MerchantLogo = "base64-encoded-logo",
                NotifyMerchantPeriodMs = 5000,
                PaymentTXIdTimeoutMs = 120000,
                ReceiptFormat = "FOURTY_COLUMNS",
                ReceiptLogo = "base64-encoded-logo",
                ReconciliationReceiptPrintMode = "MODE_C",
                RefundReceiptPrintMode = "MODE_B",
                SaleReceiptPrintMode = "MODE_A",
                ScreenTimeoutMs = 10000,
                SystemTimeoutMs = 30000,
            });
            var response = await _client.PostRequest<MBConnectConfigResponse>("config", request);

            if (response != null && (_client.LastCode == System.Net.HttpStatusCode.OK || _client.LastCode == System.Net.HttpStatusCode.Created))
                return response;

            return null;
        }
    }
}

/*
 * Wraps the MBConnect terminal's local HTTP API. Each MBConnectService method builds a request
 * object, serializes it to JSON with Newtonsoft.Json, and sends it through one shared
 * ZSHttpClient. It returns the typed reply only when a body came back and the client's LastCode is
 * an accepted success status. Callers get null both when no reply was parsed and when the status
 * is unexpected, so null must be treated as failure. Several reply types expose nothing but the
 * service's JSON "message" text.
 */
using Newtonsoft.Json;
using Bravanor.Commons;

namespace Bravanor.TPAs.MBConnect
{
    /// <summary>
    /// Base for replies whose only mapped content is the JSON "message" property. The five
    /// subclasses below add no members, so they differ only in which endpoint's result they stand
    /// for.
    /// </summary>
    public class MBConnectMessageResponse
    {
        [JsonProperty("message")]
        public string? Message { get; set; }
    }

    public class MBConnectCredentialsResponse : MBConnectMessageResponse
    {
    }

    public class MBConnectGeneratePairingCodeResponse

        : MBConnectMessageResponse
    {
    }

    public class MBConnectPairingResponse : MBConnectMessageResponse
    {
    }

    public class MBConnectValidatePairingCodeResponse : MBConnectMessageResponse
    {
    }
    public class MBConnectConfigResponse : MBConnectMessageResponse
    {
    }

    public class MBConnectService
    {
        private readonly Serilog.ILogger _logger;
        /// <summary>
        /// Shared by every call. Each method reads LastCode right after its own request, so the
        /// status check describes that request only when no other call on this instance runs in
        /// between.
        /// </summary>
        private readonly ZSHttpClient _client;

        public MBConnectService(string apiUrl, Serilog.ILogger logger)
        {
            _client = new("http://" + apiUrl + ":8080/", logger, false);
            _logger = logger;
        }

        /// <summary>
        /// Uses a GET on terminalStatus and accepts only 200. The POST methods below also accept
        /// 201.
        /// </summary>
        public MBConnectTerminalStatusResponse? GetStatus()
        {
            var response = _client.GetRequest<MBConnectTerminalStatusResponse>("terminalStatus");

            if (response != null)
            {
                if (_client.LastCode == System.Net.HttpStatusCode.OK)
                {
                    return response;
                }
            }
            return null;
        }

        /// <summary>
        /// Posts the IBAN (empty by default) to reconciliation and returns the reply on 200 or 201.
        /// </summary>
        public MBConnectReconciliationResponse? Reconciliation(string iban = "")
        {
            var request = new MBConnectReconciliationRequest()
            {
                IBAN = iban
            };

            var json = JsonConvert.SerializeObject(request);

            var response = _client.PostRequest<MBConnectReconciliationResponse>("reconciliation", json);

            if (response != null)
            {
                if (_client.LastCode == System.Net.HttpStatusCode.OK || _client.LastCode == System.Net.HttpStatusCode.Created)
                {
                    return response;
                }
            }
            return null;
        }

        /// <summary>
        /// The amount arrives as a double in currency units, because the caller divides cents by
        /// 100. originalTransactionData carries the fields copied from the original payment's
        /// reply.
        /// </summary>
        public MBConnectRefundResponse? Refund(string transactionId, double amount, string reference, OriginalTransactionData originalTransactionData)
        {
            var request = new MBConnectRefundRequest
            {
                RefundTransactionId = transactionId,
                Amount = amount,
                Reference = reference,
                OriginalTransactionData = originalTransactionData
            };

            var json = JsonConvert.SerializeObject(request);
            var response = _client.PostRequest<MBConnectRefundResponse>("refund", json);

            if (response != null)
            {
                if (_client.LastCode == System.Net.HttpStatusCode.OK || _client.LastCode == System.Net.HttpStatusCode.Created)
                {
                    return response;
                }
            }
            return null;
        }
        /// <summary>
        /// The amount is a decimal in currency units, and transactionRef is chosen by the caller.
        /// The reply is returned only on 200 or 201.
        /// </summary>
        public MBConnectPaymentResponse? Payment(string transactionRef, decimal amount)
        {
            var request = new MBConnectPaymentRequest()
            {
                Total = amount,
                TransactionRef = transactionRef
            };

            var json = JsonConvert.SerializeObject(request);

            var response = _client.PostRequest<MBConnectPaymentResponse>("payment", json);

            if (response != null)
            {
                if (_client.LastCode == System.Net.HttpStatusCode.OK || _client.LastCode == System.Net.HttpStatusCode.Created)
                {
                    return response;
                }
            }
            return null;
        }

        /// <summary>
        /// Follows the same flow as Payment, but posts to paymentWithReceipt and uses that
        /// endpoint's request and reply types.
        /// </summary>
        public MBConnectPaymentWithReceiptResponse? PaymentWithReceipt(string transactionRef, decimal amount)
        {
            var request = new MBConnectPaymentWithReceiptRequest()
            {
                Total = amount,
                TransactionRef = transactionRef
            };

            var json = JsonConvert.SerializeObject(request);

            var response = _client.PostRequest<MBConnectPaymentWithReceiptResponse>("paymentWithReceipt", json);

            if (response != null)
            {
                if (_client.LastCode == System.Net.HttpStatusCode.OK || _client.LastCode == System.Net.HttpStatusCode.Created)
                {
                    return response;
                }
            }
            return null;

        }
        /// <summary>
        /// Uses a GET on lastReceipt and, like GetStatus, accepts only 200.
        /// </summary>
        public MBConnectLastReceiptResponse? LastReceipt()
        {
            var response = _client.GetRequest<MBConnectLastReceiptResponse>("lastReceipt");

            if (response != null)
            {
                if (_client.LastCode == System.Net.HttpStatusCode.OK)
                {
                    return response;
                }
            }
            return null;
        }

        public MBConnectCredentialsResponse? Credentials()
        {
            var merchantId = 123;
            var terminalId = 456;
            var merchantAuthId = "string";
            var merchantAuthKey = "string";

            var request = new MBConnectCredentialsRequest()
            {
                MerchantId = merchantId,
                TerminalId = terminalId,
                MerchantAuthId = merchantAuthId,
                MerchantAuthKey = merchantAuthKey
            };

            var json = JsonConvert.SerializeObject(request);

            var response = _client.PostRequest<MBConnectCredentialsResponse>("credentials", json);

            if (response != null)
            {
                if (_client.LastCode == System.Net.HttpStatusCode.OK || _client.LastCode == System.Net.HttpStatusCode.Created)
                {
                    return response;
                }
            }
            return null;
        }

        /// <summary>
        /// Posts to the same "pairing" path that Pairing() calls with DELETE, so only the HTTP verb
        /// separates the two operations.
        /// </summary>
        public MBConnectValidatePairingCodeResponse? ValidatePairingCode()
        {
            var pairingCode = 123456;

            var request = new MBConnectValidatePairingCodeRequest()
            {
                PairingCode = pairingCode,
            };
            var json = JsonConvert.SerializeObject(request);

            var response = _client.PostRequest<MBConnectValidatePairingCodeResponse>("pairing", json);

            if (response != null)
            {
                if (_client.LastCode == System.Net.HttpStatusCode.OK || _client.LastCode == System.Net.HttpStatusCode.Created)
                {
                    return response;
                }
            }
            return null;
        }

        /// <summary>
        /// Sends a DELETE to pairing with no body and accepts 200 or 201.
        /// </summary>
        public MBConnectPairingResponse? Pairing()
        {
            var response = _client.DeleteRequest<MBConnectPairingResponse>("pairing");

            if (response != null)
            {
                if (_client.LastCode == System.Net.HttpStatusCode.OK || _client.LastCode == System.Net.HttpStatusCode.Created)
                {
                    return response;
                }
            }
            return null;
        }

        /// <summary>
        /// Sends a fixed configuration in which every timing value is in milliseconds. For example,
        /// 5000 is 5 s, 120000 is 2 min, 10000 is 10 s and 30000 is 30 s.
        /// </summary>
        public MBConnectConfigResponse? Config()
        {
            var request = new MBConnectConfigRequest()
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
                SystemTimeoutMs = 30000
            };

            var json = JsonConvert.SerializeObject(request);

            var response = _client.PostRequest<MBConnectConfigResponse>("config", json);

            if (response != null)
            {
                if (_client.LastCode == System.Net.HttpStatusCode.OK || _client.LastCode == System.Net.HttpStatusCode.Created)
                {
                    return response;
                }
            }
            return null;
        }

    }
}

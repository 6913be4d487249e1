/*
 * Builds the JSON request bodies for terminal payments, refunds, status checks and webhook setup,
 * and uses Newtonsoft attributes to fix every key name. The payment, refund and status requests
 * derive from EvraRaRequest. Their constructors fill the shared envelope (client id, transaction
 * id, data type "json_object" and, except for the SumUp payment, an auth block) and then attach a
 * type-specific Data object. A useISV flag blanks the auth key and secret. On the Viva payment it
 * also attaches ISVDetails, with a fee derived from the amount. A status request reuses an id from
 * an earlier payment or refund and tags it with a TransactionType.
 */
using System;
using Newtonsoft.Json;

namespace Bravanor.TPAs.EvraRa.Request
{
    /// <summary>
    /// These JSON names are "apikey"/"apisecret", while EvraRaWebhookCreateRequest uses
    /// "api_key"/"api_secret". Changing either spelling changes the JSON sent.
    /// </summary>
    public class AuthData
    {
        [JsonProperty("apikey")]
        public string ApiKey { get; set; }

        [JsonProperty("apisecret")] 
        public string ApiSecret { get; set; }
    }

    /// <summary>
    /// Shared envelope that every "data"-carrying request inherits. Each subclass constructor sets
    /// the client id, transaction id and data type itself, because this class has no constructor.
    /// </summary>
    public class EvraRaRequest
    {
        [JsonProperty("auth")]
        public AuthData Auth { get; set; }

        [JsonProperty("zs_client_id")]
        public string ZsClientId { get; set; }

        [JsonProperty("zs_transaction_id")]
        public string ZsTransactionId { get; set; }

        [JsonProperty("data_type")]
        public string DataType { get; set; }
    }
    
    public class EvraRaWebhookCreateRequest
    {        
        [JsonProperty("api_key")]
        public string ApiKey { get; set; }
        
        [JsonProperty("api_secret")] 
        public string ApiSecret { get; set; }

        [JsonProperty("merchant_id")]
        public string MerchantId { get; set; }
        
        [JsonProperty("revendedor_id")]
        public string RevendedorId { get; set; }

        /// <summary>
        /// Key and secret start as empty strings, not null, so the "api_key" and "api_secret" keys
        /// are always written. Any other value must be set through the public setters after
        /// construction.
        /// </summary>
        public EvraRaWebhookCreateRequest(string merchantId, string revendedorId)
        {
            ApiKey = "";
            ApiSecret = "";
            MerchantId = merchantId;
            RevendedorId = revendedorId;
        }
    }

    public class EvraRaWebhookStatusRequest
    {
        [JsonProperty("revendedor_id")]
        public string RevendedorId { get; set; }

        public EvraRaWebhookStatusRequest(string revendedorId)
        {
            RevendedorId = revendedorId;
        }
    }
    
    public class EvraRaPaymentRequest : EvraRaRequest
    {
        [JsonProperty("data")]
        public RequestDataPaymentViva Data { get; set; }

        public EvraRaPaymentRequest(string apiKey, 
                                   string apiSecret, 
                                   string zsClientId, 
                                   string terminalSerialNumber, 
                                   string cashRegisterId, 
                                   string merchantId, 
                                   string sourceCode,
                                   decimal amount, 
                                   bool useISV)
        {
            ZsClientId = zsClientId;
            // Each payment gets a fresh transaction id. EvraRaStatusRequest takes an id as a
            // parameter and puts it in both ZsTransactionId and transaction_id.
            ZsTransactionId = Guid.NewGuid().ToString().Replace("{", "").Replace("}", "");
            DataType = "json_object";

            // Currency is fixed at "EUR" and the tip at zero, whatever the caller passes.
            Data = new RequestDataPaymentViva
            {
                Amount = amount,
                Currency = "EUR",
                TerminalSerialNumber = terminalSerialNumber,
                TipAmount = 0,
                CashRegisterId = cashRegisterId,
                ISVDetails = (useISV) ? new ISVDetails(merchantId, sourceCode, amount) : null,
            };

            // With useISV the auth block is still sent, but it holds empty strings and the
            // credentials passed in are dropped.
            Auth = new AuthData
            {
                ApiKey = (useISV) ? "" : apiKey,
                ApiSecret = (useISV) ? "" : apiSecret
            };
        }
    }

    public class EvraRaPaymentSumUpRequest : EvraRaRequest
    {
        [JsonProperty("data")]
        public RequestDataPaymentSumUp Data { get; set; }

        /// <summary>
        /// No Auth is set here, so the inherited property stays null, unlike the other request
        /// types.
        /// </summary>
        public EvraRaPaymentSumUpRequest(string zsClientId, 
                                        string terminalSerialNumber, 
                                        string merchantId, 
                                        decimal amount,
                                        string transactionId = null,
                                        string pairingCode = null)
        {
            ZsClientId = zsClientId;
            // A caller can pass transactionId to reuse a known id. Null makes a fresh GUID string.
            ZsTransactionId = transactionId ?? Guid.NewGuid().ToString().Replace("{", "").Replace("}", "");
            DataType = "json_object";

            Data = new RequestDataPaymentSumUp
            {
                Amount = amount,
                Currency = "EUR",
                TerminalSerialNumber = terminalSerialNumber,
                MerchantId = merchantId,
                PairingCode = pairingCode
            };
        }
    }

    public class RequestDataPaymentBase
    {
        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }

        /// <summary>
        /// The key is all lowercase here, while the refund data spells it "terminalSerialNumber".
        /// The two base classes are separate, so each keeps its own spelling.
        /// </summary>
        [JsonProperty("terminalserialnumber")]
        public string TerminalSerialNumber { get; set; }

    }
    
    public class RequestDataPaymentSumUp : RequestDataPaymentBase
    {
        [JsonProperty("merchant_id")]
        public string MerchantId { get; set; }

        /// <summary>
        /// PairingCode is null unless passed. It has no NullValueHandling of its own, so whether a
        /// null is written depends on the serializer settings, unlike "isvdetails".
        /// </summary>
        [JsonProperty("pairing_code")]
        public string PairingCode { get; set; }

    }

    public class RequestDataPaymentViva : RequestDataPaymentBase
    {
        [JsonProperty("tipamount")]
        public decimal TipAmount { get; set; }

        [JsonProperty("cashregister_id")]
        public string CashRegisterId { get; set; }

        /// <summary>
        /// Ignore drops the key entirely when ISVDetails is null, which is every non-ISV payment.
        /// </summary>
        [JsonProperty("isvdetails", NullValueHandling = NullValueHandling.Ignore)]
        public ISVDetails ISVDetails { get; set; }
    }

    public class ISVDetails
    {
        public ISVDetails(string merchantId, string sourceCode, decimal totalAmount)
        {
            MerchantId = merchantId;
            SourceCode = sourceCode;
            // This runs after MerchantId and SourceCode are assigned. CalcISVAmount reads both,
            // and before assignment they are null, which would force the fee to 0.
            Amount = CalcISVAmount(totalAmount);
        }

        [JsonProperty("merchant_id")]
        public string MerchantId { get; set; }

        /// <summary>
        /// A whole number, always 0, 1, 2, 5 or 8, as CalcISVAmount returns.
        /// </summary>
        [JsonProperty("amount")]
        public int Amount { get; set; }

        [JsonProperty("sourcecode")]
        public string SourceCode { get; set; }

        /// <summary>
        /// Returns 0 unless both SourceCode and MerchantId are non-empty. Each band includes its
        /// upper bound: 10.00 gives 1, 10.01 gives 2, 50.00 gives 2, 100.00 gives 5 and 100.01
        /// gives 8. A total of zero or below gives 0.
        /// </summary>
        private int CalcISVAmount(decimal total)
        {
            // PERCENTAGENS DE ISV
            // 0-10€     = 1€
            // 10-50€    = 2€
            // 50-100€   = 5€
            // >= 100€   = 8€

            if (!string.IsNullOrEmpty(SourceCode) && !string.IsNullOrEmpty(MerchantId))
            {
                if (total > 00m && total <= 010m)
                    return 1;
                if (total > 10m && total <= 050m)
                    return 2;
                if (total > 50m && total <= 100m)
                    return 5;
                if (total > 100m)
                    return 8;
            }

            return 0;
        }
    }

    public class EvraRaRefundRequest : EvraRaRequest
    {
        [JsonProperty("data")]
        public RequestDataRefund Data { get; set; }

        /// <summary>
        /// Unlike the payment, useISV here only blanks the credentials and no ISV details are sent.
        /// The transactionId argument goes into data.transaction_id, while the envelope's
        /// ZsTransactionId gets a new GUID, so the two ids differ.
        /// </summary>
        public EvraRaRefundRequest(string apiKey, 
                                  string apiSecret, 
                                  string zsClientId, 
                                  string terminalSerialNumber, 
                                  string cashRegisterId, 
                                  string merchantId, 
                                  string transactionId,
                                  decimal amount, 
                                  bool useISV)
        {
            ZsClientId = zsClientId;
            ZsTransactionId = Guid.NewGuid().ToString().Replace("{", "").Replace("}", "");
            DataType = "json_object";

            Data = new RequestDataRefund
            {
                Amount = amount,
                Currency = "EUR",
                TerminalSerialNumber = terminalSerialNumber,
                TransactionId = transactionId,
                CashRegisterID = cashRegisterId,
                MerchantId = merchantId
            };

            Auth = new AuthData
            {
                ApiKey = (useISV) ? "" : apiKey,
                ApiSecret = (useISV) ? "" : apiSecret
            };
        }
    }

    public class RequestDataRefundBase
    {
        [JsonProperty("transaction_id")]
        public string TransactionId { get; set; }

        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }

        /// <summary>
        /// Camel-cased key, unlike the lowercase "terminalserialnumber" in payment data.
        /// </summary>
        [JsonProperty("terminalSerialNumber")]
        public string TerminalSerialNumber { get; set; }

        [JsonProperty("merchant_id")]
        public string MerchantId { get; set; }
    }

    public class RequestDataRefund : RequestDataRefundBase
    {
        [JsonProperty("cashregister_id")]
        public string CashRegisterID { get; set; }
    }

    /// <summary>
    /// String-valued enum substitute. The private constructor limits instances to the two static
    /// fields, but default(TransactionType) still exists and has a null Value, which ToString
    /// returns.
    /// </summary>
    public readonly struct TransactionType
    {
        public string Value { get; }

        private TransactionType(string value)
        {
            Value = value;
        }

        public override string ToString()
        {
            return Value;
        }

        public static readonly TransactionType Payment = new("payment");

        public static readonly TransactionType Refund = new("refund");
    }

    public class EvraRaStatusRequest : EvraRaRequest
    {
        [JsonProperty("data")]
        public RequestDataStatus Data { get; set; }

        /// <summary>
        /// The same transactionId fills both the envelope and the data block. The data sends no
        /// amount, only the id and the type text "payment" or "refund".
        /// </summary>
        public EvraRaStatusRequest(string apiKey, string apiSecret, string zsClientId, string transactionId, TransactionType transactiontype, bool useISV)
        {
            ZsClientId = zsClientId;
            ZsTransactionId = transactionId;
            DataType = "json_object";

            Data = new RequestDataStatus
            {
                TransactionId = transactionId,
                TransactionType = transactiontype.ToString()
            };

            Auth = new AuthData
            {
                ApiKey = (useISV) ? "" : apiKey,
                ApiSecret = (useISV) ? "" : apiSecret
            };
        }

    }

    public class RequestDataStatus
    {
        [JsonProperty("transaction_id")]
        public string TransactionId { get; set; }

        [JsonProperty("transaction_type")]
        public string TransactionType { get; set; }
    }
}

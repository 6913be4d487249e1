/*
 * JSON request bodies for the EvraRa service, serialized by Newtonsoft with the keys given in the
 * JsonProperty attributes. Payment, refund and status requests share the EvraRaRequest envelope of
 * auth credentials, client id, transaction id and data type, and each adds its own data block.
 * Their constructors fill every field, so callers only pass values. Webhook requests are separate
 * flat objects that carry credentials or the revendedor id at top level.
 */
using Newtonsoft.Json;
using System;

namespace Bravanor.TPAs.EvraRa.Request
{
    public class AuthData
    {
        [JsonProperty("apikey")]
        public string ApiKey { get; set; }
        [JsonProperty("apisecret")]
        public string ApiSecret { get; set; }
    }

    /// <summary>
    /// Envelope shared by payment, refund and status calls. Every constructor here sets DataType to
    /// json_object.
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

    /// <summary>
    /// Credentials sit at top level here under api_key and api_secret, unlike the auth object used
    /// by the envelope.
    /// </summary>
    public class EvraRaWebhookCreateRequest
    {
        public EvraRaWebhookCreateRequest(string apiKey, string apiSecret, string merchantId, string revendedorId)
        {
            ApiKey = apiKey;
            ApiSecret = apiSecret;
            MerchantId = merchantId;
            RevendedorId = revendedorId;
        }

        [JsonProperty("api_key")]
        public string ApiKey { get; set; }
        [JsonProperty("api_secret")]
        public string ApiSecret { get; set; }
        [JsonProperty("merchant_id")]
        public string MerchantId { get; set; }
        [JsonProperty("revendedor_id")]
        public string RevendedorId { get; set; }
    }

    public class EvraRaWebhookStatusRequest
    {
        public EvraRaWebhookStatusRequest(string revendedorId)
        {
            RevendedorId = revendedorId;
        }

        [JsonProperty("revendedor_id")]
        public string RevendedorId { get; set; }
    }

    public class EvraRaPaymentRequest: EvraRaRequest
    {
        public EvraRaPaymentRequest(string apiKey, string apiSecret, string zsClientId, string terminalSerialNumber, string cashRegisterId, string merchantId, string sourceCode, decimal amount)
        {
            ZsClientId = zsClientId;
            // Each constructed payment gets a new GUID as its transaction id, so building a fresh
            // request for a retry sends a different id.
            ZsTransactionId = Guid.NewGuid().ToString().Replace("{", "").Replace("}", "");
            DataType = "json_object";
            // Currency is fixed to EUR and the tip to zero. The ISV amount is derived from the
            // same amount that is passed in.
            Data = new RequestDataPayment
            {
                Amount = amount,
                Currency = "EUR",
                TerminalSerialNumber = terminalSerialNumber,
                TipAmount = 0,
                CashRegisterId = cashRegisterId,
                ISVDetails = new ISVDetails(merchantId, sourceCode, amount)
            };
            Auth = new AuthData
            {
                ApiKey = apiKey,
                ApiSecret = apiSecret
            };
        }

        [JsonProperty("data")]
        public RequestDataPayment Data { get; set; }
    }

    public class RequestDataPayment
    {
        [JsonProperty("amount")]
        public decimal Amount { get; set; }
        [JsonProperty("currency")]
        public string Currency { get; set; }
        [JsonProperty("terminalserialnumber")]
        public string TerminalSerialNumber { get; set; }
        [JsonProperty("tipamount")]
        public decimal TipAmount { get; set; }
        [JsonProperty("cashregister_id")]
        public string CashRegisterId { get; set; }
        [JsonProperty("isvdetails")]
        public ISVDetails ISVDetails { get; set; }
    }

    /// <summary>
    /// Extra details attached to a payment. Its Amount is a small whole number chosen from a band
    /// of the payment total.
    /// </summary>
    public class ISVDetails
    {
        public ISVDetails(string merchantId, string sourceCode, decimal totalAmount)
        {
            // MerchantId and SourceCode must be assigned before CalcISVAmount runs, because it
            // returns 0 when either is empty.
            MerchantId = merchantId;
            SourceCode = sourceCode;
            Amount = CalcISVAmount(totalAmount);
        }
        
        [JsonProperty("merchant_id")]
        public string MerchantId { get; set; }
        [JsonProperty("amount")]
        public int Amount { get; set; }
        [JsonProperty("sourcecode")]
        public string SourceCode { get; set; }

        /// <summary>
        /// Maps the total to a band. Above 0 up to 10 gives 1, up to 50 gives 2, up to 100 gives 5,
        /// and above 100 gives 8. Band tops are inclusive, so 10 gives 1 and 10.01 gives 2. A total
        /// of 0 or below, or a missing merchant id or source code, gives 0.
        /// </summary>
        private int CalcISVAmount(decimal total)
        {
            if (!String.IsNullOrEmpty(SourceCode) && !String.IsNullOrEmpty(MerchantId))
            {
                if (total > 0 && total <= 10)
                {
                    return 1;
                }

                if (total > 10 && total <= 50)
                {
                    return 2;
                }

                if (total > 50 && total <= 100)
                {
                    return 5;
                }

                if (total > 100)
                {
                    return 8;
                }
            }
            return 0;
        }
    }

    /// <summary>
    /// The refund carries the id of the transaction being refunded in its data, while the envelope
    /// still gets a new GUID of its own.
    /// </summary>
    public class EvraRaRefundRequest : EvraRaRequest
    {
        public EvraRaRefundRequest(string apiKey, string apiSecret, string zsClientId, string terminalSerialNumber, string cashRegisterId, string merchantId, string transactionId, decimal amount)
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
                ApiKey = apiKey,
                ApiSecret = apiSecret
            };
        }
        
        [JsonProperty("data")]
        public RequestDataRefund Data { get; set; }
    }

    public class RequestDataRefund
    {
        [JsonProperty("transaction_id")]
        public string TransactionId { get; set; }
        [JsonProperty("amount")]
        public decimal Amount { get; set; }
        [JsonProperty("currency")]
        public string Currency { get; set; }
        [JsonProperty("terminalSerialNumber")]
        public string TerminalSerialNumber { get; set; }
        [JsonProperty("cashregister_id")]
        public string CashRegisterID { get; set; }
        [JsonProperty("merchant_id")]
        public string MerchantId { get; set; }
    }

    /// <summary>
    /// A closed set of transaction types: the private constructor allows only Payment and Refund,
    /// and ToString gives the text sent in status queries. A default-initialized value has a null
    /// Value.
    /// </summary>
    public readonly struct TransactionType
    {
        public string Value { get; }

        private TransactionType(string value)
        {
            Value = value;
        }

        public static readonly TransactionType Payment = new TransactionType("payment");
        public static readonly TransactionType Refund = new TransactionType("refund");

        public override string ToString()
        {
            return Value;
        }
    }

    /// <summary>
    /// Status queries reuse the id of the transaction being checked as ZsTransactionId instead of a
    /// new GUID, and send the transaction type as its text.
    /// </summary>
    public class EvraRaStatusRequest : EvraRaRequest
    {
        public EvraRaStatusRequest(string apiKey, string apiSecret, string zsClientId, string transactionId, TransactionType transactiontype)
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
                ApiKey = apiKey,
                ApiSecret = apiSecret
            };
        }
        
        [JsonProperty("data")]
        public RequestDataStatus Data { get; set; }
    }
}

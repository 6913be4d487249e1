/*
 * Newtonsoft.Json request bodies for the payment gateway. A shared base carries the client id,
 * transaction id and data type. The status, payment and refund/cancel requests each add an "auth"
 * object holding the API key and a "data" object whose fields depend on the operation.
 * JsonProperty attributes fix the wire names, so renaming a C# property does not change the JSON.
 * Each constructor creates Auth and Data up front, so callers can set nested fields straight away.
 */
using Newtonsoft.Json;
using Bravanor.TPAs.Model;

namespace Bravanor.TPAs.Paybyrd
{
    public class PaybyrdBaseRequest
    {
        [JsonProperty("zs_client_id")]
        public string ZsClientId {  get; set; }
        [JsonProperty("zs_transaction_id")]
        public string ZsTransactionId { get; set; }
        [JsonProperty("data_type")]
        public string DataType { get; set; }
    }
    public class PaybyrdStatusRequest : PaybyrdBaseRequest
    {
        /// <summary>
        /// Creating both children here lets a caller write request.Auth.ApiKey = ... without first
        /// assigning Auth; otherwise that line throws a NullReferenceException.
        /// </summary>
        public PaybyrdStatusRequest()
        {
            Auth = new Auth();
            Data = new Data();   
        }

        [JsonProperty("auth")]
        public Auth Auth { get; set; }
        [JsonProperty("data")]
        public Data Data { get; set; }
    }


    public class Auth
    {
        [JsonProperty("apikey")]
        public string ApiKey { get; set; }
    }

    /// <summary>
    /// Data is used only by the status request here; the payment and refund requests each have
    /// their own data class.
    /// </summary>
    public class Data
    {
        [JsonProperty("transaction_id")]
        public string TransactionId { get; set; }
        [JsonProperty("transaction_type")]
        public string TransactionType { get; set; }

    }

    public class PaybyrdPaymentRequestData
    {
        /// <summary>
        /// The amount is a string, so it is serialized as a JSON string, not a number. Any decimal
        /// formatting is up to the caller.
        /// </summary>
        [JsonProperty("amount")]
        public string Amount { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }
        /// <summary>
        /// This key is camelCase while the other keys in these bodies are snake_case; the attribute
        /// sends it exactly as written.
        /// </summary>
        [JsonProperty("terminalSerialNumber")]
        public string TerminalSerialNumber { get; set; }
    }


    public class PaybyrdPaymentRequest : PaybyrdBaseRequest
    {
        [JsonProperty("auth")]
        public Auth Auth { get; set; }
        [JsonProperty("data")]
        public PaybyrdPaymentRequestData Data { get; set; }

        public PaybyrdPaymentRequest()
        {
            Auth = new Auth();
            Data = new PaybyrdPaymentRequestData();
        }
    }
    /// <summary>
    /// The same pattern as the payment request: an auth and a data object, both created in the
    /// constructor.
    /// </summary>
    public class PaybyrdRefundCancelRequest : PaybyrdBaseRequest
    {
        [JsonProperty("auth")]
        public Auth Auth { get; set; }
        [JsonProperty("data")]
        public PaybyrdRefundCancelRequestData Data { get; set; }

        public PaybyrdRefundCancelRequest()
        {
            Auth = new Auth();
            Data = new PaybyrdRefundCancelRequestData();
        }
    }
    /// <summary>
    /// The body that identifies the earlier transaction to refund or cancel, together with the
    /// amount.
    /// </summary>
    public class PaybyrdRefundCancelRequestData
    {
        [JsonProperty("amount")]
        public string Amount { get; set; }
        [JsonProperty("transaction_id")]
        public string TransactionId { get; set; }
    }
}

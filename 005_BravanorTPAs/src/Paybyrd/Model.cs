/*
 * Defines the JSON request bodies sent for Paybyrd status, payment and refund-or-cancel
 * operations, serialized through System.Text.Json with the key names fixed by the attributes. Each
 * request inherits the client id, transaction id and data type keys from PaybyrdBaseRequest and
 * adds an auth object plus an operation-specific data object. The constructors create both nested
 * objects up front, so callers can assign fields such as Auth.ApiKey or Data.Amount without null
 * checks.
 */
using System.Text.Json.Serialization;

namespace Bravanor.TPAs.Paybyrd
{
    public class PaybyrdBaseRequest  
    {
        [JsonPropertyName("zs_client_id")]
        public string ZsClientId { get; set; }

        [JsonPropertyName("zs_transaction_id")]
        public string ZsTransactionId { get; set; }

        [JsonPropertyName("data_type")]
        public string DataType { get; set; }

    }

    public class PaybyrdStatusRequest : PaybyrdBaseRequest
    {
        /// <summary>
        /// Because Auth and Data are created here, a fresh request serializes with both nested
        /// objects present even if only some of their fields are filled.
        /// </summary>
        public PaybyrdStatusRequest()
        {
            Auth = new Auth();
            Data = new Data();
        }

        [JsonPropertyName("auth")]
        public Auth Auth { get; set; }

        [JsonPropertyName("data")]
        public Data Data { get; set; }
    }

    public class Auth
    {
        [JsonPropertyName("apikey")]
        public string ApiKey { get; set; }
    }

    public class Data
    {
        [JsonPropertyName("transaction_id")]
        public string TransactionId { get; set; }

        [JsonPropertyName("transaction_type")]
        public string TransactionType { get; set; }
    }

    public class PaybyrdPaymentRequestData
    {
        /// <summary>
        /// Amount is carried as a string, so any number formatting is left to the caller and the
        /// serializer writes it quoted.
        /// </summary>
        [JsonPropertyName("amount")]
        public string Amount { get; set; }

        [JsonPropertyName("currency")]
        public string Currency { get; set; }

        [JsonPropertyName("terminalSerialNumber")]
        public string TerminalSerialNumber { get; set; }
    }

    public class PaybyrdPaymentRequest : PaybyrdBaseRequest
    {    
        [JsonPropertyName("auth")]
        public Auth Auth { get; set; }

        [JsonPropertyName("data")]
        public PaybyrdPaymentRequestData Data { get; set; }

        public PaybyrdPaymentRequest()
        {
            Auth = new Auth();
            Data = new PaybyrdPaymentRequestData();
        }
    }

    public class PaybyrdRefundCancelRequest : PaybyrdBaseRequest
    {
        [JsonPropertyName("auth")]
        public Auth Auth { get; set; }

        [JsonPropertyName("data")]
        public PaybyrdRefundCancelRequestData Data { get; set; }

        public PaybyrdRefundCancelRequest()
        {
            Auth = new Auth();
            Data = new PaybyrdRefundCancelRequestData();
        }
    }

        public class PaybyrdRefundCancelRequestData
    {
        [JsonPropertyName("amount")]
        public string Amount { get; set; }

        [JsonPropertyName("transaction_id")]
        public string TransactionId { get; set; }
    }
}

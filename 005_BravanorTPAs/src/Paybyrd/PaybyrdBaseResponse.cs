/*
 * Newtonsoft.Json targets for the gateway's status replies. The nesting runs from
 * PaybyrdStatusResponseEnvelope.Response (status code and message) to Content (client and
 * transaction ids, status, timestamps, errors) and on to ServiceResponse, which holds the
 * processor's transaction details. The envelope and the base classes have no JsonProperty
 * attributes, so their keys are matched by Newtonsoft's default case-insensitive name lookup. Most
 * values are strings, so dates and amounts arrive as text, and any parsing happens elsewhere.
 * PaybyrdPaymentResponseContentService is a separate, smaller shape for the fields of a payment
 * reply.
 */
namespace Bravanor.TPAs.Paybyrd
{
    public class PaybyrdBaseResponse
    {
        /// <summary>
        /// A non-nullable int, so a reply without this key leaves it at 0, not at a missing value.
        /// </summary>
        public int StatusCode { get; set; }
        public string StatusMessage {  get; set; }
    }
    /// <summary>
    /// The outer object of the reply; its single "response" key is matched to Response by name.
    /// </summary>
    public class PaybyrdStatusResponseEnvelope
    {
        public PaybyrdStatusResponse Response { get; set; }
    }

    /// <summary>
    /// Adds the payload to the shared status code and message.
    /// </summary>
    public class PaybyrdStatusResponse : PaybyrdBaseResponse
    {
        public PaybyrdStatusResponseContent Content { get; set; }
    }
    /// <summary>
    /// Every member is a reference type, so any key the gateway leaves out stays null; read each
    /// one with a null check.
    /// </summary>
    public class PaybyrdStatusResponseContent
    {
      
        [Newtonsoft.Json.JsonProperty("zs_client_id")]
        public string ZsClientId { get; set; } // nullable

        [Newtonsoft.Json.JsonProperty("zs_transaction_id")]
        public string ZsTransactionId { get; set; } // nullable

        [Newtonsoft.Json.JsonProperty("status")]
        public string Status { get; set; } // nullable

        [Newtonsoft.Json.JsonProperty("created_at")]
        public string CreatedAt { get; set; } // nullable

        [Newtonsoft.Json.JsonProperty("updated_at")]
        public string UpdatedAt { get; set; } // nullable

        /// <summary>
        /// Null when the key is absent. It can be an empty array when the gateway sends [].
        /// </summary>
        [Newtonsoft.Json.JsonProperty("errors")]
        public string[] Errors { get; set; } // nullable

        [Newtonsoft.Json.JsonProperty("service_id")]
        public string ServiceId { get; set; } // nullable

        /// <summary>
        /// This object sits under the "service_response" key. ServiceResponseType travels next to
        /// it as a separate string.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("service_response")]
        public PaybyrdStatusResponseContentService ServiceResponse { get; set; } // nullable

        [Newtonsoft.Json.JsonProperty("service_response_type")]
        public string ServiceResponseType { get; set; } // nullable
    }

    /// <summary>
    /// Keys here mix camelCase and snake_case, as the processor sends them; each attribute must
    /// match the wire spelling exactly.
    /// </summary>
    public class PaybyrdStatusResponseContentService
    {
        [Newtonsoft.Json.JsonProperty("code")] public string Code { get; set; }
        /// <summary>
        /// Index and PersonId are ints, so an absent key gives 0. A JSON null makes Newtonsoft
        /// throw, because it cannot put null into a non-nullable value type.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("index")] public int Index { get; set; }
        /// <summary>
        /// The amount is text, so a value such as "12.50" is kept as sent, and no culture-specific
        /// number parsing happens here.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("amount")] public string Amount { get; set; }
        [Newtonsoft.Json.JsonProperty("status")] public string Status { get; set; }
        [Newtonsoft.Json.JsonProperty("currency")] public string Currency { get; set; }
        [Newtonsoft.Json.JsonProperty("orderRef")] public string OrderRef { get; set; }
        [Newtonsoft.Json.JsonProperty("personId")] public int PersonId { get; set; }
        [Newtonsoft.Json.JsonProperty("request_id")] public string RequestId { get; set; }
        [Newtonsoft.Json.JsonProperty("createdDate")] public string CreatedDate { get; set; }
        [Newtonsoft.Json.JsonProperty("description")] public string Description { get; set; }
        [Newtonsoft.Json.JsonProperty("initiatedFrom")] public string InitiatedFrom { get; set; }
        [Newtonsoft.Json.JsonProperty("brand")] public string Brand { get; set; }
        [Newtonsoft.Json.JsonProperty("operationType")] public string OperationType { get; set; }
        [Newtonsoft.Json.JsonProperty("transactionId")] public string TransactionId { get; set; }
        [Newtonsoft.Json.JsonProperty("vgs_request_id")] public string VgsRequestId { get; set; }
        [Newtonsoft.Json.JsonProperty("fingerPrint")] public string FingerPrint { get; set; }
        /// <summary>
        /// The ids of transactions this one relates to; null when the key is absent.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("referencedTransactions")] public string[] ReferencedTransactions { get; set; }
        [Newtonsoft.Json.JsonProperty("transactionDate")] public string TransactionDate { get; set; }
        [Newtonsoft.Json.JsonProperty("capturedDate")] public string CapturedDate { get; set; }
        [Newtonsoft.Json.JsonProperty("maskedCardNumber")] public string MaskedCardNumber { get; set; }
        [Newtonsoft.Json.JsonProperty("subscriptionGuid")] public string SubscriptionGuid { get; set; }
        [Newtonsoft.Json.JsonProperty("externalCustomIdentifier")] public string ExternalCustomIdentifier { get; set; }
        [Newtonsoft.Json.JsonProperty("externalSessionIdentifier")] public string ExternalSessionIdentifier { get; set; }
        [Newtonsoft.Json.JsonProperty("externalTransactionIdentifier")] public string ExternalTransactionIdentifier { get; set; }
    }
    /// <summary>
    /// Payment reply details for a terminal. Unlike the status shape, it carries the terminal
    /// serial number and a pre-authorization flag.
    /// </summary>
    public class PaybyrdPaymentResponseContentService
    {
        [Newtonsoft.Json.JsonProperty("terminalSerialNumber")] public string TerminalSerialNumber { get; set; }
        /// <summary>
        /// A non-nullable bool, so a missing "isPreAuth" reads as false.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("isPreAuth")] public bool IsPreAuth { get; set; }
        [Newtonsoft.Json.JsonProperty("type")] public string Type { get; set; }
        [Newtonsoft.Json.JsonProperty("currency")] public string Currency { get; set; }
        [Newtonsoft.Json.JsonProperty("orderRef")] public string OrderRef { get; set; }
        [Newtonsoft.Json.JsonProperty("code")] public string Code { get; set; }
        [Newtonsoft.Json.JsonProperty("description")] public string Description { get; set; }
        [Newtonsoft.Json.JsonProperty("transactionId")] public string TransactionId { get; set; }
        [Newtonsoft.Json.JsonProperty("amount")] public string Amount { get; set; }
        [Newtonsoft.Json.JsonProperty("request_id")] public string RequestId { get; set; }
        [Newtonsoft.Json.JsonProperty("vgs_request_id")] public string VgsRequestId { get; set; }
    }
}

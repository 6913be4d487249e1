/*
 * Response models for the EvraRa service, deserialized by Newtonsoft. Every reply has a root with
 * a Response object that carries StatusCode and StatusMessage plus a Content block. Payment,
 * refund and status contents share the ContentBaseData fields and each adds its own
 * service_response. Keys missing from the JSON leave properties at their defaults, null for
 * strings, lists and objects and 0 for ints, so Content and Errors need checking before use.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Bravanor.TPAs.EvraRa.Response
{
    /// <summary>
    /// Outer status of the call, separate from the status string inside Content.
    /// </summary>
    public class ResponseBaseData
    {
        [JsonProperty("StatusCode")]
        public int StatusCode { get; set; }
        [JsonProperty("StatusMessage")]
        public string StatusMessage { get; set; }
    }

    /// <summary>
    /// Fields shared by payment, refund and status contents. Status here is text, while the webhook
    /// contents use an integer status.
    /// </summary>
    public class ContentBaseData
    {            
        [JsonProperty("zs_client_id")]
        public string ZsClientId { get; set; }
        [JsonProperty("errors")]
        public List<ContentBaseError> Errors { get; set; }
        [JsonProperty("service_id")]
        public string ServiceId { get; set; }
        [JsonProperty("zs_transaction_id")]
        public string ZsTransactionId { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("created_at")]
        public string CreatedAt { get; set; }
        [JsonProperty("updated_at")]
        public string UpdatedAt { get; set; }
    }

    public class ContentBaseError
    {
        [JsonProperty("code")]
        public string Code { get; set; }
        [JsonProperty("message")]
        public string Message { get; set; }
        [JsonProperty("property")]
        public string Property { get; set; }
    }

    /// <summary>
    /// Root of the webhook creation reply. The webhook status reply below follows the same Response
    /// and Content shape.
    /// </summary>
    public class EvraRaWebhookCreateResponseRoot
    {
        [JsonProperty("Response")]
        public EvraRaWebhookCreateResponse Response { get; set; }
    }

    public class EvraRaWebhookCreateResponse : ResponseBaseData
    {
        [JsonProperty("Content")]
        public ContentCreateWebhook Content { get; set; }
    }

    /// <summary>
    /// Webhook creation content has an integer status and its own error list rather than the
    /// ContentBaseData fields.
    /// </summary>
    public class ContentCreateWebhook
    {
        [JsonProperty("status")]
        public int Status { get; set; }
        [JsonProperty("errors")]
        public List<ContentBaseError> Errors { get; set; }
    }

    public class EvraRaWebhookStatusResponse
    {
        [JsonProperty("Response")]
        public EvraRaWebhookStatusResponseResponse Response { get; set; }
    }

    public class EvraRaWebhookStatusResponseResponse : ResponseBaseData
    {
        [JsonProperty("Content")]
        public ContentStatusWebhook Content { get; set; }
    }

    public class ContentStatusWebhook
    {
        [JsonProperty("status")]
        public int Status { get; set; }
        [JsonProperty("revendedor_id")]
        public string RevendedorId { get; set; }
    }

    public class EvraRaPaymentResponse
    {
        [JsonProperty("Response")]
        public ResponsePaymentData Response { get; set; }
    }

    public class ResponsePaymentData : ResponseBaseData
    {        
        [JsonProperty("Content")]
        public ContentDataPayment Content { get; set; }
    }

    public class ContentDataPayment: ContentBaseData
    {        
        [JsonProperty("service_response")]
        public ServiceResponsePayment ServiceResponse { get; set; }
    }

    public class ServiceResponsePayment
    {
        [JsonProperty("code")]
        public string Code { get; set; }
        [JsonProperty("detail")]
        public string Detail { get; set; }
    }

    /// <summary>
    /// Response is typed as ResponsePaymentData, so a refund reply deserializes into
    /// ContentDataPayment and ServiceResponsePayment. Those types use the same code and detail keys
    /// as the refund types.
    /// </summary>
    public class EvraRaRefundResponse
    {
        [JsonProperty("Response")]
        public ResponsePaymentData Response { get; set; }
    }

    public class ResponseRefundData : ResponseBaseData
    {        
        [JsonProperty("Content")]
        public ContentDataRefund Content { get; set; }
    }

    public class ContentDataRefund: ContentBaseData
    {        
        [JsonProperty("service_response")]
        public ServiceResponseRefund ServiceResponse { get; set; }
    }

    public class ServiceResponseRefund
    {
        [JsonProperty("code")]
        public string Code { get; set; }
        [JsonProperty("detail")]
        public string Detail { get; set; }
    }

    public class EvraRaStatusResponse
    {
        [JsonProperty("Response")]
        public ResponseStatusData Response { get; set; }
    }

    public class ResponseStatusData : ResponseBaseData
    {        
        [JsonProperty("Content")]
        public ContentDataStatus Content { get; set; }
    }

    public class ContentDataStatus : ContentBaseData
    {
        /// <summary>
        /// Event-style payload keyed in PascalCase, unlike the snake_case keys around it.
        /// </summary>
        [JsonProperty("service_response")]
        public ServiceResponseStatus ServiceResponse { get; set; }

        // The status of a payment made in POS (checkout) mode.
        [JsonProperty("checkout_service_response")]
        public ServiceResponseCheckoutStatus CheckoutServiceResponse { get; set; }
    }

    /// <summary>
    /// Delay is typed as object, so whatever JSON appears there is kept as a JSON token or
    /// primitive rather than failing deserialization.
    /// </summary>
    public class ServiceResponseStatus
    {
        [JsonProperty("Url")]
        public string Url { get; set; }
        [JsonProperty("EventData")]
        public EventData EventData { get; set; }
        [JsonProperty("Created")]
        public string Created { get; set; }
        [JsonProperty("CorrelationId")]
        public string CorrelationId { get; set; }
        [JsonProperty("EventTypeId")]
        public int EventTypeId { get; set; }
        [JsonProperty("Delay")]
        public object Delay { get; set; }
        [JsonProperty("MessageId")]
        public string MessageId { get; set; }
        [JsonProperty("RecipientId")]
        public string RecipientId { get; set; }
        [JsonProperty("MessageTypeId")]
        public int MessageTypeId { get; set; }
    }

}

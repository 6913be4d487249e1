/*
 * Maps a gateway error reply: a Response wrapper with an HTTP status code and message, and a
 * content body with errors, identifiers, status and timestamps. Purchase in TPASaltPay parses
 * failed payment text into this shape. It shows the first error's message and falls back to the
 * raw text when no errors are present.
 */
namespace Bravanor.TPAs.SaltPay
{
    using Newtonsoft.Json;

    public class SaltPayResponseError
    {
        /// <summary>
        /// Has no JSON name, so Newtonsoft.Json matches it to a "Response" field by property name.
        /// </summary>
        public SaltPayResponseErrorResponse Response { get; set; }
    }
    public class SaltPayResponseErrorResponse
    {
        [JsonProperty("StatusCode")]
        public string StatusCode { get; set; }

        [JsonProperty("Content")]
        public SaltPayResponseErrorContent Content { get; set; }

        [JsonProperty("StatusMessage")]
        public string StatusMessage { get; set; }
    }

    public class SaltPayResponseErrorContent
    {
        [JsonProperty("zs_client_id")]
        public string ZsClientId { get; set; }

        /// <summary>
        /// May be absent or empty; Purchase checks both before reading the first element.
        /// </summary>
        [JsonProperty("errors")]
        public SaltPayResponseErrorContentError[] Errors { get; set; }

        [JsonProperty("service_id")]
        public string ServiceId { get; set; }

        [JsonProperty("service_response")]
        public SaltPayResponseErrorContentService ServiceResponse { get; set; }

        [JsonProperty("service_response_type")]
        public string ServiceResponseType { get; set; }

        [JsonProperty("transaction_id")]
        public string TransactionId { get; set; }

        [JsonProperty("zs_transaction_id")]
        public string ZsTransactionId { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("created_at")]
        public string CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public string UpdatedAt { get; set; }
    }
    public class SaltPayResponseErrorContentError
    {
        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("property")]
        public string Property { get; set; }
    }
    public class SaltPayResponseErrorContentService
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }
}

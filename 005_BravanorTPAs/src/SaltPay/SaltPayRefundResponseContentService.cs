/*
 * Holds the service part of a refund reply from the gateway: a result code, a description, request
 * identifiers and a nested record of the source transaction. TPASaltPay.Refund reads Code to judge
 * success and TransactionId to poll the refund's status.
 */
using Newtonsoft.Json;

namespace Bravanor.TPAs.SaltPay
{
    public class SaltPayRefundResponseContentService
    {
        [JsonProperty("code")]
        public string? Code { get; set; }

        [JsonProperty("description")]
        public string? Description { get; set; }

        [JsonProperty("transaction_id")]
        public string? TransactionId { get; set; }

        /// <summary>
        /// Amounts arrive as strings, here and in the source transaction, so they must be parsed
        /// before any arithmetic.
        /// </summary>
        [JsonProperty("amount")]
        public string? Amount { get; set; }

        [JsonProperty("request_id")]
        public string? RequestId { get; set; }

        [JsonProperty("vgs_request_id")]
        public string? VdsRequestId { get; set; }

        [JsonProperty("sourceTransaction")]
        public SaltPayRefundResponseContentServiceSourceTransaction? SourceTransaction { get; set; }
    }
    public class SaltPayRefundResponseContentServiceSourceTransaction
    {
        [JsonProperty("refundedAmount")]
        public string? RefundedAmount { get; set; }

        [JsonProperty("remainingAmount")]
        public string? RemainingAmount { get; set; }

        [JsonProperty("transactionId")]
        public string? TransactionId { get; set; }

        [JsonProperty("amount")]
        public string? Amount { get; set; }
    }
}

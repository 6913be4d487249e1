/*
 * Builds a refund body from four parts: the refund transaction id, a double amount, a reference
 * and an OriginalTransactionData block that identifies the payment being refunded. The same block
 * type is also held by MBConnectPaymentDataToSave and TPARequestMBConnectRefund.
 */
using Newtonsoft.Json;

namespace Bravanor.TPAs.MBConnect
{
    public class MBConnectRefundRequest
    {
        [JsonProperty("refundTransactionId")]
        public string? RefundTransactionId { get; set; } // 1

        /// <summary>
        /// Amount is a double, unlike the decimal Total of a payment request.
        /// </summary>
        [JsonProperty("amount")]
        public double Amount { get; set; } // 2

        [JsonProperty("reference")]
        public string? Reference { get; set; } // 3

        [JsonProperty("originalTransactionData")]
        public OriginalTransactionData? OriginalTransactionData { get; set; } // 4
    }

    public class OriginalTransactionData
    {
        [JsonProperty("serverId")]
        public string? ServerId { get; set; } // 1

        [JsonProperty("sdkId")]
        public string? SdkId { get; set; } // 2

        [JsonProperty("serverDateTime")]
        public string? ServerDateTime { get; set; } // 3

        [JsonProperty("transactionType")]
        public string? TransactionType { get; set; } // 4

        [JsonProperty("paymentType")]
        public string? PaymentType { get; set; } // 5

        [JsonProperty("dccInitiatorId")]
        public string? DccInitiatorId { get; set; } // 6

        [JsonProperty("phoneNumberUsedInMBWayPayment")]
        public string? PhoneNumberUsedInMBWayPayment { get; set; } // 7

        [JsonProperty("authorizationType")]
        public string? AuthorizationType { get; set; } // 8
    }
}

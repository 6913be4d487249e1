/*
 * Groups what is kept from a payment: its transaction id, its reference and an
 * OriginalTransactionData block. That block is the same type MBConnectRefundRequest carries.
 */
using Newtonsoft.Json;

namespace Bravanor.TPAs.MBConnect
{
    public class MBConnectPaymentDataToSave
    {
        [JsonProperty("transactionId")]
        public string? TransactionId { get; set; } // 1

        [JsonProperty("reference")]
        public string? Reference { get; set; } // 2

        [JsonProperty("originalTransactionData")]
        public OriginalTransactionData? OriginalTransactionData { get; set; } // 3
    }
}

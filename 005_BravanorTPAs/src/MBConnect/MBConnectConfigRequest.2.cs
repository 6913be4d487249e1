/*
 * Each property is bound to a fixed camelCase key by JsonProperty, so a C# property can be renamed
 * without changing the JSON that Newtonsoft writes.
 */
using Newtonsoft.Json;

namespace Bravanor.TPAs.MBConnect
{
    public class MBConnectConfigRequest
    {
        /// <summary>
        /// The four timing values are ints whose key names mark them as milliseconds. An unset
        /// value is still written, as 0.
        /// </summary>
        [JsonProperty("systemTimeoutMs")]
        public int SystemTimeoutMs { get; set; } // 1

        [JsonProperty("screenTimeoutMs")]
        public int ScreenTimeoutMs { get; set; } // 2

        [JsonProperty("notifyMerchantPeriodMs")]
        public int NotifyMerchantPeriodMs { get; set; } // 3

        [JsonProperty("paymentTXIdTimeoutMs")]
        public int PaymentTXIdTimeoutMs { get; set; } // 4

        /// <summary>
        /// Logos, formats and print modes are nullable strings. Under Newtonsoft's default settings
        /// an unset one is written as JSON null rather than left out.
        /// </summary>
        [JsonProperty("merchantLogo")]
        public string? MerchantLogo { get; set; } // 5

        [JsonProperty("receiptLogo")]
        public string? ReceiptLogo { get; set; } // 6

        [JsonProperty("receiptFormat")]
        public string? ReceiptFormat { get; set; } // 7

        [JsonProperty("saleReceiptPrintMode")]
        public string? SaleReceiptPrintMode { get; set; } // 8

        [JsonProperty("refundReceiptPrintMode")]
        public string? RefundReceiptPrintMode { get; set; } // 9

        [JsonProperty("reconciliationReceiptPrintMode")]
        public string? ReconciliationReceiptPrintMode { get; set; } // 10

        [JsonProperty("itemsListTitle")]
        public string? ItemsListTitle { get; set; } // 11
    }
}

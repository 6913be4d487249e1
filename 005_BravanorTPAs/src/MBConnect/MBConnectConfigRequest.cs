/*
 * Carries the terminal settings that MBConnectService.Config serializes with Newtonsoft.Json and
 * posts to the config endpoint. Each property is written under the camelCase key named in its
 * JsonProperty attribute.
 */
using Newtonsoft.Json;

namespace Bravanor.TPAs.MBConnect
{
    public class MBConnectConfigRequest
    {
        /// <summary>
        /// The four int settings end in Ms in their JSON keys. Config sends 30000, 10000, 5000 and
        /// 120000 for them, in property order.
        /// </summary>
        [JsonProperty("systemTimeoutMs")]
        public int SystemTimeoutMs { get; set; }

        [JsonProperty("screenTimeoutMs")]
        public int ScreenTimeoutMs { get; set; }

        [JsonProperty("notifyMerchantPeriodMs")]
        public int NotifyMerchantPeriodMs { get; set; }

        [JsonProperty("paymentTXIdTimeoutMs")]
        public int PaymentTXIdTimeoutMs { get; set; }

        [JsonProperty("merchantLogo")]
        public string MerchantLogo { get; set; }

        [JsonProperty("receiptLogo")]
        public string ReceiptLogo { get; set; }

        [JsonProperty("receiptFormat")]
        public string ReceiptFormat { get; set; }

        [JsonProperty("saleReceiptPrintMode")]
        public string SaleReceiptPrintMode { get; set; }

        [JsonProperty("refundReceiptPrintMode")]
        public string RefundReceiptPrintMode { get; set; }

        [JsonProperty("reconciliationReceiptPrintMode")]
        public string ReconciliationReceiptPrintMode { get; set; }

        [JsonProperty("itemsListTitle")]
        public string ItemsListTitle { get; set; }
    }
}

/*
 * Describes receipt text as sent by the terminal. ReceiptTextsData holds the acquirer text and
 * logo plus an array of ReceiptContent entries, each giving content, format, content type and
 * destination. RefundData refers to these types.
 */
using Newtonsoft.Json;

namespace Bravanor.TPAs.MBConnect
{
    public class ReceiptTextsData
    {
        [JsonProperty("acquirerText")]
        public string AcquirerText { get; set; }

        [JsonProperty("receiptContent")]
        public ReceiptContent[] ReceiptContent { get; set; }

        [JsonProperty("acquirerLogo")]
        public string AcquirerLogo { get; set; }
    }

    public class ReceiptContent
    {
        [JsonProperty("content")]
        public string Content { get; set; }

        [JsonProperty("format")]
        public string Format { get; set; }

        [JsonProperty("contentType")]
        public string ContentType { get; set; }

        [JsonProperty("destination")]
        public string Destination { get; set; }
    }
}

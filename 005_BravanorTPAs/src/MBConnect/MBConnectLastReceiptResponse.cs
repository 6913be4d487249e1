/*
 * Models a last-receipt reply as a tree. The response holds a type string and a Receipt, and the
 * Receipt has a header, a body and a footer. Each of those is a ReceiptSection holding a list of
 * ReceiptLine entries with type, text and graphic strings. Any level can be null when its key is
 * missing.
 */
using Newtonsoft.Json;

namespace Bravanor.TPAs.MBConnect
{
    public class MBConnectLastReceiptResponse
    {
        [JsonProperty("receiptType")]
        public string? ReceiptType { get; set; } // 1

        [JsonProperty("receipt")]
        public Receipt? Receipt { get; set; } // 2
    }

    public class Receipt
    {
        [JsonProperty("format")]
        public string? Format { get; set; } // 1

        [JsonProperty("header")]
        public ReceiptSection? Header { get; set; } // 2

        [JsonProperty("body")]
        public ReceiptSection? Body { get; set; } // 3

        [JsonProperty("footer")]
        public ReceiptSection? Footer { get; set; } // 4
    }

    /// <summary>
    /// ReceiptSection and ReceiptLine have no JsonProperty attributes, so Newtonsoft binds them by
    /// property name, ignoring case on read. When written out, they use the PascalCase names.
    /// </summary>
    public class ReceiptSection
    {
        public List<ReceiptLine>? Lines { get; set; } // 1
    }

    public class ReceiptLine
    {
        public string? Type { get; set; } // 1
        public string? Text { get; set; } // 2
        public string? Graphic { get; set; } // 3
    }

    /// <summary>
    /// Holds the same three strings as ReceiptLine, but under explicit lowercase keys.
    /// </summary>
    public class Line
    {
        [JsonProperty("text")]
        public string? Text { get; set; } // 1

        [JsonProperty("type")]
        public string? Type { get; set; } // 2

        [JsonProperty("graphic")]
        public string? Graphic { get; set; } // 3
    }
}

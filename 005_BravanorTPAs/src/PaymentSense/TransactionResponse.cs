/*
 * Terminal reply shapes. TransactionResponse holds the request id that starting a transaction or
 * report returns. BaseTransactionResponse adds notifications and a user message.
 * FullTransactionResponse adds the final result and the merchant and customer receipts, and
 * ReportResponse adds report lines. ReceiptLine is shared by receipts and reports and is turned
 * into text by GetPrintText. The static NullInstance fields are the fallbacks the service returns
 * on failure.
 */
using System.Collections.Generic;

namespace Bravanor.TPAs.PaymentSense
{
    public class TransactionResponse
    {
        public string RequestId { get; set; }
        public static TransactionResponse NullInstance;
    }

    public class BaseTransactionResponse : TransactionResponse
    { 
        /// <summary>
        /// Pollers read only element 0 of this array.
        /// </summary>
        public string[] Notifications { get; set; }
        public string UserMessage { get; set; }
    }

    public class FullTransactionResponse : BaseTransactionResponse
    {
        public static FullTransactionResponse NullInstance;

        public string TransactionId { get; set; }
        /// <summary>
        /// Null while the transaction is in progress; the poll treats a known value as final.
        /// </summary>
        public string TransactionResult { get; set; }
        public ReceiptLines ReceiptLines { get; set; }
    }

    public class ReceiptLines
    {
        public List<ReceiptLine> MERCHANT { get; set; }
        public List<ReceiptLine> CUSTOMER { get; set; }
    }

    public class ReportResponse : BaseTransactionResponse
    {
        public static ReportResponse NullInstance;
        public List<ReceiptLine> ReportLines { get; set; }
    }

    public class ReceiptLine
    {
        /// <summary>
        /// GetPrintText looks for "BOLD" in Format and uses the first character of Value to draw
        /// double separators.
        /// </summary>
        public string[] Format { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
    }
}

/*
 * Builds fixed-layout command strings for an Ingenico terminal and declares plain data holders for
 * parsed terminal replies, such as period close, confirmation, status and receipt messages. Each
 * request builder turns an amount in cents into an eight-digit zero-padded field and joins it to
 * fixed text. The response classes hold no logic and are filled by whatever parses the terminal's
 * replies.
 */
using System.Collections.Generic;

namespace Bravanor.TPAs.Ingenico
{
    internal static class IngenicoRequest
    {
        /// <summary>
        /// printMode is inserted with the default int-to-string conversion between two fixed
        /// segments. A value of 10 or more, or a negative value, therefore adds characters and
        /// shifts every later field. Example: printMode 1 and cents 1250 give "P0510", "1", the
        /// second fixed segment, then "00001250".
        /// </summary>
        public static string GetPurchaseCommand(int printMode, int cents)
        {
            // "D8" pads with leading zeros to at least eight digits but never truncates. So
            // 123456789 cents yields nine digits, and a negative amount gains a leading minus
            // sign; either case lengthens the command.
            string stringValue = cents.ToString("D8");

            return "P0510" + printMode + "1001049782" + stringValue;           
        }

        /// <summary>
        /// The amount field comes before the reference, and the caller's reference is appended as
        /// it stands, with no padding or length check. It must therefore already have the layout
        /// the terminal expects.
        /// </summary>
        public static string GetRefundCommand(string reference, int cents)
        {
            string stringValue = cents.ToString("D8");

            return "P061001001029782" +stringValue + reference;
        }
    }

    public class CloseOpenResponse
    {
        public bool Success { get; set; }
        public string? CloseReceipt { get; set; }
        public List<Transaction>? Transactions { get; set; }
        public List<Contract>? Contracts { get; set; }
        public string? NumPeriod { get; set; }
        public string? IdTPA { get; set; }
        public string? NumTrx { get; set; }
        public string? NumMsg { get; set; }
        public string? CommandCode { get; set; }
        public string? ResponseCode { get; set; }
        public string? OperatorMessage { get; set; }
        public string? TotalCommission { get; set; }
        public string? TotalAmount { get; set; }
    }

    public class ConfirmResponse
    {
        public bool Success { get; set; }
        public string? MerchantReceipt { get; set; }
        public string? CustomerReceipt { get; set; }
        public string? OperatorMessage { get; set; }
        public bool IsContactless { get; set; }
    }

    /// <summary>
    /// Amounts here are decimals, while M025Response.Amount and the CloseOpenResponse totals are
    /// kept as raw strings, so the parsing code decides which ones get converted.
    /// </summary>
    public class Contract
    {
        public string? Description { get; set; }
        public int TotalTransactions { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal TotalComission { get; set; }
    }

    public class M001Response
    {
        public string? CommandCode { get; set; }
        public string? ResponseCode { get; set; }
        public string? DisplayText { get; set; }
    }

    public class M004Response
    {
        public string? CommandCode { get; set; }
        public string? ReceiptType { get; set; }
        public string? PrinterText { get; set; }
    }

    public class M025Response
    {
        public string? CommandCode { get; set; }
        public string? CommandVersion { get; set; }
        public string? ControlNumber { get; set; }
        public string? OriginalMessageCode { get; set; }
        public string? PosIdentification { get; set; }
        public string? AccountPeriodNumber { get; set; }
        public string? TransactionSequenceNumber { get; set; }
        public string? ReceiptFormat { get; set; }
        public string? ResponseDateTime { get; set; }
        public string? Amount { get; set; }
    }

    public class StatusResponse
    {
        public string? CommandCode { get; set; }
        public string? ResponseCode { get; set; }
        public string? OperatorMessage { get; set; }
        public string? ProfileDescription { get; set; }
        public string? PosStatus {  get; set; }
    }

    public class Transaction
    {
        public string? Description { get; set; }
        public int TotalTransactions { get; set; }
        public decimal AmountTotal { get; set; }
    }
}

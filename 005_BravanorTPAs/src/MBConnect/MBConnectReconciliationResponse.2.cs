/*
 * Models a reconciliation reply. The envelope holds type, version and a ReconciliationData record.
 * That record carries arrays of credit, debit, reversal, financial and operation totals, plus
 * merchant totals and status fields that largely mirror PaymentData. CreditTotalItem is the one
 * item type defined here; it gives a payment name, a count, an amount and a currency for each
 * credit total.
 */
using Newtonsoft.Json;

namespace Bravanor.TPAs.MBConnect
{
    public class MBConnectReconciliationResponse
    {
        [JsonProperty("reconciliationData")]
        public ReconciliationData? ReconciliationData { get; set; } // 1

        [JsonProperty("type")]
        public string? Type { get; set; } // 2

        [JsonProperty("version")]
        public string? Version { get; set; } // 3
    }

    /// <summary>
    /// Each array is null when its key is missing and zero-length when the JSON array is empty, so
    /// code that reads totals has to handle both.
    /// </summary>
    public class ReconciliationData
    {
        [JsonProperty("creditTotalItems")]
        public CreditTotalItem[]? CreditTotalItems { get; set; } // 1

        [JsonProperty("creditReverseTotalItems")]
        public CreditReverseTotalItem[]? CreditReverseTotalItems { get; set; } // 2

        [JsonProperty("additionalContentList")]
        public AdditionalContent[]? AdditionalContentList { get; set; } // 3

        [JsonProperty("debitTotalItems")]
        public DebitTotalItem[]? DebitTotalItems { get; set; } // 4

        [JsonProperty("financialTotalItems")]
        public FinancialTotalItem[]? FinancialTotalItems { get; set; } // 5

        [JsonProperty("debitReversalTotalItems")]
        public DebitReversalTotalItem[]? DebitReversalTotalItems { get; set; } // 6

        [JsonProperty("operationTotalItems")]
        public OperationTotalItem[]? OperationTotalItems { get; set; } // 7

        [JsonProperty("merchantTotals")]
        public MerchantTotals? MerchantTotals { get; set; } // 8

        [JsonProperty("resultStatus")]
        public string? ResultStatus { get; set; } // 9

        [JsonProperty("transactionType")]
        public string? TransactionType { get; set; } // 10

        /// <summary>
        /// ErrorCode reads as 0 when absent, as in PaymentData, so a missing code cannot be told
        /// apart from 0.
        /// </summary>
        [JsonProperty("errorCode")]
        public int ErrorCode { get; set; } // 11

        [JsonProperty("errorCodeExtension")]
        public string? ErrorCodeExtension { get; set; } // 12

        /// <summary>
        /// The keys devicesn and transnumber are all lowercase here, unlike deviceSn and
        /// transNumber in PaymentData. Newtonsoft accepts either casing on read but writes these
        /// lowercase forms.
        /// </summary>
        [JsonProperty("devicesn")]
        public string? DeviceSN { get; set; } // 13

        [JsonProperty("serverId")]
        public string? ServerId { get; set; } // 14

        [JsonProperty("sdkId")]
        public string? SdkId { get; set; } // 15

        [JsonProperty("appId")]
        public string? AppId { get; set; } // 16

        [JsonProperty("sdkDateTime")]
        public string? SdkDateTime { get; set; } // 17

        [JsonProperty("serverDateTime")]
        public string? ServerDateTime { get; set; } // 18

        /// <summary>
        /// Amount is a double and the other numeric fields are ints; every one of them falls back
        /// to 0 when its key is absent.
        /// </summary>
        [JsonProperty("amount")]
        public double Amount { get; set; } // 19

        [JsonProperty("terminalCode")]
        public int TerminalCode { get; set; } // 20

        [JsonProperty("gratuityAmount")]
        public int GratuityAmount { get; set; } // 21

        [JsonProperty("periodId")]
        public int PeriodId { get; set; } // 22

        /// <summary>
        /// Both bools read as false when their keys are missing.
        /// </summary>
        [JsonProperty("wasOnline")]
        public bool WasOnline { get; set; } // 23

        [JsonProperty("shouldShowAmountToCardholder")]
        public bool ShouldShowAmountToCardholder { get; set; } // 24

        [JsonProperty("transnumber")]
        public string? TransNumber { get; set; } // 25

        [JsonProperty("authorizationType")]
        public string? AuthorizationType { get; set; } // 26

        [JsonProperty("receiptTextsData")]
        public ReceiptTextsData? ReceiptTextsData { get; set; } // 27
    }

    /// <summary>
    /// NrTotalTransactions is a double, so the count arrives as a floating-point number.
    /// TotalPaymentAmount holds the amount for the currency named in TotalPaymentsCurrency.
    /// </summary>
    public class CreditTotalItem
    {
        [JsonProperty("paymentName")]
        public string? PaymentName { get; set; } // 1

        [JsonProperty("nrTotalTransactions")]
        public double NrTotalTransactions { get; set; } // 2

        [JsonProperty("totalPaymentAmount")]
        public double TotalPaymentAmount { get; set; } // 3

        [JsonProperty("totalPaymentsCurrency")]
        public string? TotalPaymentsCurrency { get; set; } // 4
    }
}

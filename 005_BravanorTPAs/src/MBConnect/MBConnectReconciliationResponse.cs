/*
 * Describes the JSON body that MBConnectService.Reconciliation deserializes and returns only on
 * HTTP 200 or 201. The envelope holds a type, a version and one ReconciliationData object. That
 * object groups per-payment totals into several typed arrays and one MerchantTotals object, and
 * also carries status and error fields, device and server identifiers, and receipt texts. Keys
 * absent from the JSON leave properties at their defaults: null for objects, arrays and strings, 0
 * for numbers and false for bools.
 */
using Newtonsoft.Json;
using System;

namespace Bravanor.TPAs.MBConnect
{
    public class MBConnectReconciliationResponse
    {
        [JsonProperty("reconciliationData")]
        public ReconciliationData ReconciliationData { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }
    }

    /// <summary>
    /// Most fields here also appear on RefundData under the same JSON keys, but the two are
    /// separate types, so a change to one shape is not shared with the other.
    /// </summary>
    public class ReconciliationData
    {
        /// <summary>
        /// Each array is null rather than empty when its key is missing or null, so readers must
        /// check before iterating. An empty JSON array gives a zero-length array.
        /// </summary>
        [JsonProperty("creditTotalItems")]
        public CreditTotalItem[] CreditTotalItems { get; set; }

        [JsonProperty("creditReverseTotalItems")]
        public CreditReverseTotalItem[] CreditReverseTotalItems { get; set; }

        [JsonProperty("additionalContentList")]
        public AdditionalContent[] AdditionalContentList { get; set; }

        [JsonProperty("debitTotalItems")]
        public DebitTotalItem[] DebitTotalItems { get; set; }

        [JsonProperty("financialTotalItems")]
        public FinancialTotalItem[] FinancialTotalItems { get; set; }

        [JsonProperty("debitReversalTotalItems")]
        public DebitReversalTotalItem[] DebitReversalTotalItems { get; set; }

        [JsonProperty("operationTotalItems")]
        public OperationTotalItem[] OperationTotalItems { get; set; }

        /// <summary>
        /// MerchantTotals is a single object, not an array like the other totals, even though it
        /// has the same four fields as CreditTotalItem.
        /// </summary>
        [JsonProperty("merchantTotals")]
        public MerchantTotals MerchantTotals { get; set; }

        [JsonProperty("resultStatus")]
        public string ResultStatus { get; set; }

        [JsonProperty("transactionType")]
        public string TransactionType { get; set; }

        /// <summary>
        /// ErrorCode reads as 0 both when the key holds 0 and when it is absent, so the two cases
        /// cannot be told apart here.
        /// </summary>
        [JsonProperty("errorCode")]
        public int ErrorCode { get; set; }

        [JsonProperty("errorCodeExtension")]
        public string ErrorCodeExtension { get; set; }

        [JsonProperty("devicesn")]
        public string DeviceSN { get; set; }

        [JsonProperty("serverId")]
        public string ServerId { get; set; }

        [JsonProperty("sdkId")]
        public string SdkId { get; set; }

        [JsonProperty("appId")]
        public string AppId { get; set; }

        /// <summary>
        /// Both timestamps stay strings; nothing here parses them, so any date handling is left to
        /// the caller.
        /// </summary>
        [JsonProperty("sdkDateTime")]
        public string SdkDateTime { get; set; }

        [JsonProperty("serverDateTime")]
        public string ServerDateTime { get; set; }

        /// <summary>
        /// Amount is a double, but GratuityAmount below is an int, so it cannot hold a fractional
        /// gratuity, unlike RefundData, where the same key is a double.
        /// </summary>
        [JsonProperty("amount")]
        public double Amount { get; set; }

        [JsonProperty("terminalCode")]
        public int TerminalCode { get; set; }

        [JsonProperty("gratuityAmount")]
        public int GratuityAmount { get; set; }

        [JsonProperty("periodId")]
        public int PeriodId { get; set; }

        [JsonProperty("wasOnline")]
        public bool WasOnline { get; set; }

        [JsonProperty("shouldShowAmountToCardholder")]
        public bool ShouldShowAmountToCardholder { get; set; }

        [JsonProperty("transnumber")]
        public string TransNumber { get; set; }

        [JsonProperty("authorizationType")]
        public string AuthorizationType { get; set; }

        /// <summary>
        /// This is the same ReceiptTextsData type that RefundData uses, so both responses expose
        /// their receipt lines through ReceiptContent entries.
        /// </summary>
        [JsonProperty("receiptTextsData")]
        public ReceiptTextsData ReceiptTextsData { get; set; }
    }

    /// <summary>
    /// CreditTotalItem, CreditReverseTotalItem, DebitTotalItem, DebitReversalTotalItem and
    /// MerchantTotals share one four-field shape but are distinct classes, so code that handles all
    /// of them must treat each type on its own.
    /// </summary>
    public class CreditTotalItem
    {
        [JsonProperty("paymentName")]
        public string PaymentName { get; set; }

        /// <summary>
        /// Transaction counts are doubles in these item types, so a count of 3 arrives as 3.0;
        /// FinancialTotalItem uses int instead.
        /// </summary>
        [JsonProperty("nrTotalTransactions")]
        public double NrTotalTransactions { get; set; }

        [JsonProperty("totalPaymentAmount")]
        public double TotalPaymentAmount { get; set; }

        [JsonProperty("totalPaymentsCurrency")]
        public string TotalPaymentsCurrency { get; set; }
    }

    public class CreditReverseTotalItem
    {
        [JsonProperty("paymentName")]
        public string PaymentName { get; set; }

        [JsonProperty("nrTotalTransactions")]
        public double NrTotalTransactions { get; set; }

        [JsonProperty("totalPaymentAmount")]
        public double TotalPaymentAmount { get; set; }

        [JsonProperty("totalPaymentsCurrency")]
        public string TotalPaymentsCurrency { get; set; }
    }

    /// <summary>
    /// Also used as the element type of RefundData.AdditionalContentData, where it sits under a
    /// different JSON key.
    /// </summary>
    public class AdditionalContent
    {
        [JsonProperty("content")]
        public string Content { get; set; }

        [JsonProperty("contentFormat")]
        public string ContentFormat { get; set; }

        [JsonProperty("contentType")]
        public string ContentType { get; set; }

        [JsonProperty("contentDestinationType")]
        public string ContentDestinationType { get; set; }
    }

    public class DebitTotalItem
    {
        [JsonProperty("paymentName")]
        public string PaymentName { get; set; }

        [JsonProperty("nrTotalTransactions")]
        public double NrTotalTransactions { get; set; }

        [JsonProperty("totalPaymentAmount")]
        public double TotalPaymentAmount { get; set; }

        [JsonProperty("totalPaymentsCurrency")]
        public string TotalPaymentsCurrency { get; set; }
    }

    /// <summary>
    /// Carries only int totals, with no payment name or currency, so its entries cannot be matched
    /// by name with the other item lists.
    /// </summary>
    public class FinancialTotalItem
    {
        [JsonProperty("commissionTotal")]
        public int CommissionTotal { get; set; }

        [JsonProperty("nrTotalTransactions")]
        public int NrTotalTransactions { get; set; }

        [JsonProperty("totalPaymentAmount")]
        public int TotalPaymentAmount { get; set; }
    }

    public class DebitReversalTotalItem
    {
        [JsonProperty("paymentName")]
        public string PaymentName { get; set; }

        [JsonProperty("nrTotalTransactions")]
        public double NrTotalTransactions { get; set; }

        [JsonProperty("totalPaymentAmount")]
        public double TotalPaymentAmount { get; set; }

        [JsonProperty("totalPaymentsCurrency")]
        public string TotalPaymentsCurrency { get; set; }
    }

    /// <summary>
    /// Has a payment name but no currency field, unlike the credit and debit item types.
    /// </summary>
    public class OperationTotalItem
    {
        [JsonProperty("paymentName")]
        public string PaymentName { get; set; }

        [JsonProperty("nrTotalTransactions")]
        public double NrTotalTransactions { get; set; }

        [JsonProperty("totalPaymentAmount")]
        public double TotalPaymentAmount { get; set; }
    }

    public class MerchantTotals
    {
        [JsonProperty("paymentName")]
        public string PaymentName { get; set; }

        [JsonProperty("nrTotalTransactions")]
        public double NrTotalTransactions { get; set; }

        [JsonProperty("totalPaymentAmount")]
        public double TotalPaymentAmount { get; set; }

        [JsonProperty("totalPaymentsCurrency")]
        public string TotalPaymentsCurrency { get; set; }
    }

    public class ReceiptTextsData
    {
        [JsonProperty("acquirerText")]
        public string AcquirerText { get; set; }

        [JsonProperty("receiptContent")]
        public ReceiptContent[] ReceiptContent { get; set; }

        [JsonProperty("acquirerLogo")]
        public string AcquirerLogo { get; set; }
    }

    /// <summary>
    /// Receipt lines keep format, content type and destination as plain strings; no enum checks
    /// their values.
    /// </summary>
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

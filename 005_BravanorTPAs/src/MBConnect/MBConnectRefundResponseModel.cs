/*
 * Declares the refund reply. It has an envelope with type, version and refund transaction id, and
 * a RefundData body holding the result status, error codes, device and server identifiers,
 * amounts, receipt texts and card data. TPAMBConnect.Refund decides the outcome only from whether
 * RefundData is present and whether its ResultStatus equals "SUCCESS". Every other field is just
 * carried along.
 */
using Newtonsoft.Json;
using System;

namespace Bravanor.TPAs.MBConnect
{
    public class MBConnectRefundResponse
    {
        [JsonProperty("type")]
        public string? Type { get; set; }

        [JsonProperty("version")]
        public string? Version { get; set; }

        [JsonProperty("refundData")]
        public RefundData? RefundData { get; set; }

        [JsonProperty("refundTransactionId")]
        public string? RefundTransactionId { get; set; }
    }

    /// <summary>
    /// Value-type fields such as ErrorCode, PeriodId, TerminalCode and Amount default to 0 or false
    /// when absent from the JSON. A zero therefore cannot be told apart from a missing field.
    /// </summary>
    public class RefundData
    {
        [JsonProperty("resultStatus")]
        public string? ResultStatus { get; set; }

        [JsonProperty("transactionType")]
        public string? TransactionType { get; set; }

        [JsonProperty("errorCode")]
        public int ErrorCode { get; set; }

        [JsonProperty("errorCodeExtension")]
        public string? ErrorCodeExtension { get; set; }

        /// <summary>
        /// The JSON name is all lowercase ("devicesn"), so the mapping must match it exactly;
        /// transnumber below works the same way.
        /// </summary>
        [JsonProperty("devicesn")]
        public string? DeviceSN { get; set; }

        [JsonProperty("serverId")]
        public string? ServerId { get; set; }

        [JsonProperty("sdkId")]
        public string? SdkId { get; set; }

        [JsonProperty("appId")]
        public string? AppId { get; set; }

        [JsonProperty("sdkDateTime")]
        public string? SdkDateTime { get; set; }

        [JsonProperty("serverDateTime")]
        public string? ServerDateTime { get; set; }

        [JsonProperty("amount")]
        public double Amount { get; set; }

        [JsonProperty("phoneNumberUsedInMBWayPayment")]
        public string? PhoneNumberUsedInMBWayPayment { get; set; }

        [JsonProperty("gratuityAmount")]
        public double GratuityAmount { get; set; }

        /// <summary>
        /// Uses the ReceiptTextsData and ReceiptContent shapes declared with the terminal status
        /// model.
        /// </summary>
        [JsonProperty("receiptTextsData")]
        public ReceiptTextsData? ReceiptTextsData { get; set; }

        [JsonProperty("periodId")]
        public int PeriodId { get; set; }

        [JsonProperty("terminalCode")]
        public int TerminalCode { get; set; }

        [JsonProperty("signatureFilePath")]
        public string? SignatureFilePath { get; set; }

        [JsonProperty("signatureScreenShotFilePath")]
        public string? SignatureScreenShotFilePath { get; set; }

        /// <summary>
        /// This is an array, not a list, and it stays null when the server sends no additional
        /// content.
        /// </summary>
        [JsonProperty("additionalContentData")]
        public AdditionalContent[]? AdditionalContentData { get; set; }

        [JsonProperty("wasOnline")]
        public bool WasOnline { get; set; }

        [JsonProperty("mid")]
        public string? Mid { get; set; }

        [JsonProperty("trn")]
        public string? Trn { get; set; }

        [JsonProperty("transnumber")]
        public string? TransNumber { get; set; }

        [JsonProperty("authorizationId")]
        public string? AuthorizationId { get; set; }

        [JsonProperty("authorizationType")]
        public string? AuthorizationType { get; set; }

        [JsonProperty("shouldShowAmountToCardholder")]
        public bool ShouldShowAmountToCardholder { get; set; }

        /// <summary>
        /// Declared non-nullable, but it is null whenever the reply carries no cardData object, for
        /// example for a payment made without a card.
        /// </summary>
        [JsonProperty("cardData")]
        public CardData CardData { get; set; }
    }

    /// <summary>
    /// Every card field, including balance and expiry date, is a plain string, so no number or date
    /// parsing happens during deserialization.
    /// </summary>
    public class CardData
    {
        [JsonProperty("appId")]
        public string AppId { get; set; }

        [JsonProperty("appLabel")]
        public string AppLabel { get; set; }

        [JsonProperty("bin")]
        public string Bin { get; set; }

        [JsonProperty("cardBalance")]
        public string CardBalance { get; set; }

        [JsonProperty("expiryDate")]
        public string ExpiryDate { get; set; }

        [JsonProperty("maskedPAN")]
        public string MaskedPAN { get; set; }

        [JsonProperty("financialProductDescLong")]
        public string FinancialProductDescLong { get; set; }

        [JsonProperty("financialProductDescMedium")]
        public string FinancialProductDescMedium { get; set; }

        [JsonProperty("financialProductDescShort")]
        public string FinancialProductDescShort { get; set; }

        [JsonProperty("issuerName")]
        public string IssuerName { get; set; }

        [JsonProperty("trackData")]
        public string TrackData { get; set; }
    }
}

/*
 * Describes the JSON body that MBConnectService.Refund returns only on HTTP 200 or 201. The
 * envelope has a type, a version, a RefundTransactionId and one RefundData with status, error,
 * device, amount, receipt and card details. The receipt and additional-content parts reuse
 * ReceiptTextsData and AdditionalContent from the reconciliation response. Missing keys leave
 * properties at their defaults.
 */
using Newtonsoft.Json;

namespace Bravanor.TPAs.MBConnect
{
    public class MBConnectRefundResponse
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("refundData")]
        public RefundData RefundData { get; set; }

        /// <summary>
        /// Refund posts its transactionId argument as the request's RefundTransactionId, so callers
        /// can compare it with this value.
        /// </summary>
        [JsonProperty("refundTransactionId")]
        public string RefundTransactionId { get; set; }
    }

    public class RefundData
    {
        [JsonProperty("resultStatus")]
        public string ResultStatus { get; set; }

        [JsonProperty("transactionType")]
        public string TransactionType { get; set; }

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

        [JsonProperty("sdkDateTime")]
        public string SdkDateTime { get; set; }

        [JsonProperty("serverDateTime")]
        public string ServerDateTime { get; set; }

        [JsonProperty("amount")]
        public double Amount { get; set; }

        [JsonProperty("phoneNumberUsedInMBWayPayment")]
        public string PhoneNumberUsedInMBWayPayment { get; set; }

        /// <summary>
        /// GratuityAmount is a double here, while ReconciliationData declares the same key as an
        /// int.
        /// </summary>
        [JsonProperty("gratuityAmount")]
        public double GratuityAmount { get; set; }

        [JsonProperty("receiptTextsData")]
        public ReceiptTextsData ReceiptTextsData { get; set; }

        /// <summary>
        /// PeriodId and TerminalCode are ints, so an absent key reads as 0.
        /// </summary>
        [JsonProperty("periodId")]
        public int PeriodId { get; set; }

        [JsonProperty("terminalCode")]
        public int TerminalCode { get; set; }

        /// <summary>
        /// The signature paths are plain strings reported in the response; nothing here opens or
        /// checks them.
        /// </summary>
        [JsonProperty("signatureFilePath")]
        public string SignatureFilePath { get; set; }

        [JsonProperty("signatureScreenShotFilePath")]
        public string SignatureScreenShotFilePath { get; set; }

        /// <summary>
        /// Uses the same AdditionalContent type as ReconciliationData.AdditionalContentList, but
        /// under the additionalContentData key.
        /// </summary>
        [JsonProperty("additionalContentData")]
        public AdditionalContent[] AdditionalContentData { get; set; }

        /// <summary>
        /// WasOnline and ShouldShowAmountToCardholder default to false when their keys are missing,
        /// which looks the same as an explicit false.
        /// </summary>
        [JsonProperty("wasOnline")]
        public bool WasOnline { get; set; }

        [JsonProperty("mid")]
        public string Mid { get; set; }

        [JsonProperty("trn")]
        public string Trn { get; set; }

        [JsonProperty("transnumber")]
        public string TransNumber { get; set; }

        [JsonProperty("authorizationId")]
        public string AuthorizationId { get; set; }

        [JsonProperty("authorizationType")]
        public string AuthorizationType { get; set; }

        [JsonProperty("shouldShowAmountToCardholder")]
        public bool ShouldShowAmountToCardholder { get; set; }

        /// <summary>
        /// Null when the response has no cardData key.
        /// </summary>
        [JsonProperty("cardData")]
        public CardData CardData { get; set; }
    }

    /// <summary>
    /// Every card field is a string, including CardBalance and ExpiryDate, so no numeric or date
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

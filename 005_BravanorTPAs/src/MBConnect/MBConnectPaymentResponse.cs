/*
 * Models the payment reply in two shapes. MBConnectPaymentResponse binds camelCase keys through
 * JsonProperty. MBConnectPaymentWithReceiptResponse pairs a ProcessPaymentResp, which has the same
 * four members without attributes, with a ReceiptNotification that carries the Receipt tree from
 * the last-receipt model. Both shapes share one PaymentData record for the transaction outcome, so
 * a change to PaymentData affects both replies.
 */
using Newtonsoft.Json;

namespace Bravanor.TPAs.MBConnect
{
    public class MBConnectPaymentResponse
    {
        [JsonProperty("type")]
        public string? Type { get; set; } // 1

        [JsonProperty("version")]
        public string? Version { get; set; } // 2

        [JsonProperty("transactionId")]
        public string? TransactionId { get; set; } // 3

        /// <summary>
        /// This is null when the reply has no paymentData key, so check it before reading any
        /// outcome field.
        /// </summary>
        [JsonProperty("paymentData")]
        public PaymentData? PaymentData { get; set; }
    }

    /// <summary>
    /// This class has no JsonProperty attributes, so Newtonsoft matches its two keys by property
    /// name, ignoring case on read.
    /// </summary>
    public class MBConnectPaymentWithReceiptResponse
    {
        public ProcessPaymentResp? ProcessPaymentResp { get; set; } // 1
        public ReceiptNotification? ReceiptNotification { get; set; } // 2
    }

    /// <summary>
    /// Flat outcome of one transaction. Int, double and bool fields fall back to 0 or false when
    /// their key is absent, while string fields stay null.
    /// </summary>
    public class PaymentData
    {
        [JsonProperty("authenticationType")]
        public string? AuthenticationType { get; set; } // 1

        [JsonProperty("paymentType")]
        public string? PaymentType { get; set; } // 2

        /// <summary>
        /// An absent errorCode reads as 0, the same as an explicit 0. A value that is not a number
        /// makes deserialization throw.
        /// </summary>
        [JsonProperty("errorCode")]
        public int ErrorCode { get; set; } // 3

        [JsonProperty("cardData")]
        public CardData? CardData { get; set; } // 4

        /// <summary>
        /// Date-times stay as the raw strings the reply sends. Nothing here parses them, so any
        /// comparison on them is textual.
        /// </summary>
        [JsonProperty("sdkDateTime")]
        public string? SdkDateTime { get; set; } // 5

        /// <summary>
        /// The fees and their currency are strings. ExchangeRate, Amount and GratuityAmount are
        /// doubles, so any arithmetic on them is binary floating point, not decimal like the
        /// request's Total.
        /// </summary>
        [JsonProperty("discountFee")]
        public string? DiscountFee { get; set; } // 6

        [JsonProperty("clientFee")]
        public string? ClientFee { get; set; } // 7

        [JsonProperty("clientFeeCurrency")]
        public string? ClientFeeCurrency { get; set; } // 8

        [JsonProperty("exchangeRate")]
        public double ExchangeRate { get; set; } // 9

        [JsonProperty("issuerName")]
        public string? IssuerName { get; set; } // 10

        [JsonProperty("atc")]
        public string? Atc { get; set; } // 11

        [JsonProperty("tsi")]
        public string? Tsi { get; set; } // 12

        [JsonProperty("apc")]
        public string? Apc { get; set; } // 13

        [JsonProperty("authorizationId")]
        public string? AuthorizationId { get; set; } // 14

        [JsonProperty("reference")]
        public string? Reference { get; set; } // 15

        [JsonProperty("aliasMBWay")]
        public string? AliasMBWay { get; set; } // 16

        /// <summary>
        /// ResultStatus is a free string that is not mapped to any enum here, so whatever value the
        /// reply sends is kept as is.
        /// </summary>
        [JsonProperty("resultStatus")]
        public string? ResultStatus { get; set; } // 17

        /// <summary>
        /// PaymentData has every key of OriginalTransactionData: serverId, sdkId, serverDateTime,
        /// transactionType, paymentType, dccInitiatorId, phoneNumberUsedInMBWayPayment and
        /// authorizationType. A refund's original-transaction block can therefore be filled from
        /// these values.
        /// </summary>
        [JsonProperty("serverId")]
        public string? ServerId { get; set; } // 18

        [JsonProperty("sdkId")]
        public string? SdkId { get; set; } // 19

        [JsonProperty("serverDateTime")]
        public string? ServerDateTime { get; set; } // 20

        [JsonProperty("transactionType")]
        public string? TransactionType { get; set; } // 21

        [JsonProperty("dccInitiatorId")]
        public string? DccInitiatorId { get; set; } // 22

        [JsonProperty("phoneNumberUsedInMBWayPayment")]
        public string? PhoneNumberUsedInMBWayPayment { get; set; } // 23

        [JsonProperty("authorizationType")]
        public string? AuthorizationType { get; set; } // 24

        [JsonProperty("selectedPaymentMethod")]
        public string? SelectedPaymentMethod { get; set; } // 25

        [JsonProperty("receiptTextsData")]
        public ReceiptTextsData? ReceiptTextsData { get; set; } // 26

        [JsonProperty("errorCodeExtension")]
        public string? ErrorCodeExtension { get; set; } // 27

        [JsonProperty("deviceSn")]
        public string? DeviceSn { get; set; } // 28

        [JsonProperty("appId")]
        public string? AppId { get; set; } // 29

        [JsonProperty("amount")]
        public double Amount { get; set; } // 30

        [JsonProperty("gratuityAmount")]
        public double GratuityAmount { get; set; } // 31

        [JsonProperty("periodId")]
        public int PeriodId { get; set; } // 32

        [JsonProperty("terminalCode")]
        public int TerminalCode { get; set; } // 33

        [JsonProperty("signatureFilePath")]
        public string? SignatureFilePath { get; set; } // 34

        [JsonProperty("signatureScreenShotFilePath")]
        public string? SignatureScreenShotFilePath { get; set; } // 35

        /// <summary>
        /// This array stays null when the key is missing. An empty JSON array gives a zero-length
        /// array instead, so readers must handle both cases.
        /// </summary>
        [JsonProperty("additionalContentData")]
        public AdditionalContent[]? AdditionalContentData { get; set; } // 36

        /// <summary>
        /// The bools read as false whenever their keys are missing.
        /// </summary>
        [JsonProperty("wasOnline")]
        public bool WasOnline { get; set; } // 37

        [JsonProperty("mid")]
        public string? Mid { get; set; } // 38

        [JsonProperty("trn")]
        public string? Trn { get; set; } // 39

        [JsonProperty("transNumber")]
        public string? TransNumber { get; set; } // 40

        [JsonProperty("shouldShowAmountToCardholder")]
        public bool ShouldShowAmountToCardholder { get; set; } // 41
    }

    /// <summary>
    /// Has the same four members as MBConnectPaymentResponse but no attributes. Newtonsoft binds
    /// them by name, ignoring case on read.
    /// </summary>
    public class ProcessPaymentResp
    {
        public string? Type { get; set; } // 1
        public string? Version { get; set; } // 2
        public string? TransactionId { get; set; } // 3
        public PaymentData? PaymentData { get; set; } // 4
    }

    /// <summary>
    /// Four strings bound by property name, since the class has no JsonProperty attributes.
    /// </summary>
    public class AdditionalContentData
    {
        public string? Content { get; set; } // 1
        public string? ContentFormat { get; set; } // 2
        public string? ContentType { get; set; } // 3
        public string? ContentDestinationType { get; set; } // 4
    }

    /// <summary>
    /// This is the receipt half of the combined reply. Receipt reuses the header, body and footer
    /// tree from the last-receipt model.
    /// </summary>
    public class ReceiptNotification
    {
        public string? Type { get; set; } // 1
        public string? Version { get; set; } // 2
        public string? ReceiptType { get; set; } // 3
        public Receipt? Receipt { get; set; } // 4
    }
}

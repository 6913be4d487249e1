/*
 * Defines the shapes Newtonsoft fills from JSON replies: EventData with PascalCase keys and
 * ServiceResponseCheckoutStatus with camelCase keys. Neither class holds logic, so callers read
 * the properties after deserialization. EventData uses plain value types, so a missing key leaves
 * 0 or false. The checkout status uses nullable types, so a missing key stays null and can be told
 * apart from a real zero or false.
 */
using Newtonsoft.Json;

namespace Bravanor.TPAs.EvraRa.Response
{
    /// <summary>
    /// An explicit JSON null for one of the non-nullable int, long, bool or decimal properties
    /// makes Newtonsoft throw instead of defaulting, so the whole reply fails to deserialize.
    /// </summary>
    public class EventData
    {
        [JsonProperty("Moto")]
        public bool Moto { get; set; }

        [JsonProperty("BinId")]
        public int BinId { get; set; }

        [JsonProperty("IsDcc")]
        public bool IsDcc { get; set; }

        [JsonProperty("Ucaf")]
        public string Ucaf { get; set; }

        [JsonProperty("Email")]
        public string Email { get; set; }

        [JsonProperty("Phone")]
        public string Phone { get; set; }

        [JsonProperty("BankId")]
        public string BankId { get; set; }

        [JsonProperty("Systemic")]
        public bool Systemic { get; set; }

        [JsonProperty("Switching")]
        public bool Switching { get; set; }

        [JsonProperty("ParentId")]
        public string ParentId { get; set; }

        [JsonProperty("Amount")]
        public decimal Amount { get; set; }

        [JsonProperty("ChannelId")]
        public string ChannelId { get; set; }

        /// <summary>
        /// TerminalId is an int here but a string in ServiceResponseCheckoutStatus, so the two
        /// cannot be compared without conversion.
        /// </summary>
        [JsonProperty("TerminalId")]
        public int TerminalId { get; set; }

        [JsonProperty("MerchantId")]
        public string MerchantId { get; set; }

        /// <summary>
        /// A long, where the checkout status keeps orderCode as a string. A JSON value beyond the
        /// long range fails the read.
        /// </summary>
        [JsonProperty("OrderCode")]
        public long OrderCode { get; set; }

        [JsonProperty("ProductId")]
        public string ProductId { get; set; }

        [JsonProperty("StatusId")]
        public string StatusId { get; set; }

        [JsonProperty("FullName")]
        public string FullName { get; set; }

        [JsonProperty("ResellerId")]
        public string ResellerId { get; set; }

        [JsonProperty("DualMessage")]
        public bool DualMessage { get; set; }

        /// <summary>
        /// InsDate is kept as text. Any date arithmetic needs an explicit parse by the caller.
        /// </summary>
        [JsonProperty("InsDate")]
        public string InsDate { get; set; }

        [JsonProperty("TotalFee")]
        public decimal TotalFee { get; set; }

        [JsonProperty("CardToken")]
        public string CardToken { get; set; }

        [JsonProperty("CardNumber")]
        public string CardNumber { get; set; }

        [JsonProperty("Descriptor")]
        public string Descriptor { get; set; }

        [JsonProperty("TipAmount")]
        public decimal TipAmount { get; set; }

        [JsonProperty("SourceCode")]
        public string SourceCode { get; set; }

        [JsonProperty("SourceName")]
        public string SourceName { get; set; }

        [JsonProperty("Latitude")]
        public decimal Latitude { get; set; }

        [JsonProperty("Longitude")]
        public decimal Longitude { get; set; }

        [JsonProperty("CompanyName")]
        public string CompanyName { get; set; }

        [JsonProperty("TransactionId")]
        public string TransactionId { get; set; }

        [JsonProperty("CompanyTitle")]
        public string CompanyTitle { get; set; }

        [JsonProperty("PanEntryMode")]
        public string PanEntryMode { get; set; }

        /// <summary>
        /// ReferenceNumber is an int, while the checkout status uses long?, so a reference above
        /// int.MaxValue only fits the latter.
        /// </summary>
        [JsonProperty("ReferenceNumber")]
        public int ReferenceNumber { get; set; }

        [JsonProperty("ResponseCode")]
        public string ResponseCode { get; set; }

        [JsonProperty("CurrencyCode")]
        public string CurrencyCode { get; set; }

        [JsonProperty("OrderCulture")]
        public string OrderCulture { get; set; }

        [JsonProperty("MerchantTrns")]
        public string MerchantTrns { get; set; }

        [JsonProperty("CustomerTrns")]
        public string CustomerTrns { get; set; }
    }

    public class ServiceResponseCheckoutStatus
    {
        /// <summary>
        /// A null Code means the key was absent, not that it was zero.
        /// </summary>
        [JsonProperty("code")]
        public int? Code { get; set; }

        [JsonProperty("detail")]
        public string Detail { get; set; }

        [JsonProperty("sessionId")]
        public string SessionId { get; set; }

        [JsonProperty("merchantReference")]
        public string MerchantReference { get; set; }

        [JsonProperty("customerTrns")]
        public string CustomerTrns { get; set; }

        [JsonProperty("terminalId")]
        public string TerminalId { get; set; }

        [JsonProperty("tid")]
        public string Tid { get; set; }

        [JsonProperty("cashRegisterId")]
        public string CashRegisterId { get; set; }

        [JsonProperty("amount")]
        public decimal? Amount { get; set; }

        [JsonProperty("tipAmount")]
        public decimal? TipAmount { get; set; }

        [JsonProperty("surchargeAmount")]
        public decimal? SurchargeAmount { get; set; }

        [JsonProperty("currencyCode")]
        public string CurrencyCode { get; set; }

        /// <summary>
        /// Success is a three-state value. Code that needs a definite outcome has to treat null
        /// separately, because a missing key neither confirms nor denies success.
        /// </summary>
        [JsonProperty("success")]
        public bool? Success { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("transactionId")]
        public string TransactionId { get; set; }

        [JsonProperty("authorizationId")]
        public string AuthorizationId { get; set; }

        [JsonProperty("orderCode")]
        public string OrderCode { get; set; }

        [JsonProperty("shortOrderCode")]
        public string ShortOrderCode { get; set; }

        /// <summary>
        /// Nullable long, so large reference numbers fit and an absent one stays null.
        /// </summary>
        [JsonProperty("referenceNumber")]
        public long? ReferenceNumber { get; set; }

        [JsonProperty("retrievalReferenceNumber")]
        public long? RetrievalReferenceNumber { get; set; }

        [JsonProperty("panEntryMode")]
        public string PanEntryMode { get; set; }

        [JsonProperty("applicationLabel")]
        public string ApplicationLabel { get; set; }

        [JsonProperty("primaryAccountNumberMasked")]
        public string PrimaryAccountNumberMasked { get; set; }

        [JsonProperty("verificationMethod")]
        public string VerificationMethod { get; set; }

        [JsonProperty("transactionDateTime")]
        public string TransactionDateTime { get; set; }

        /// <summary>
        /// Both abort flags stay null unless the reply includes them. They give no answer on their
        /// own for replies that were not about an abort.
        /// </summary>
        [JsonProperty("abortOperation")]
        public bool? AbortOperation { get; set; }

        [JsonProperty("abortSuccess")]
        public bool? AbortSuccess { get; set; }
    }
}

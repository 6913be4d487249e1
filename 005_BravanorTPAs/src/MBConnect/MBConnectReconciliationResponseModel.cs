/*
 * Declares the JSON shapes of reconciliation totals, mapped by Newtonsoft.Json through the
 * JsonProperty names. Most items pair a payment name with a transaction count, a total amount and,
 * in some cases, a currency. Those counts and amounts are doubles, while FinancialTotalItem uses
 * ints.
 */
using Newtonsoft.Json;

namespace Bravanor.TPAs.MBConnect
{
     /// <summary>
     /// Has the same four JSON properties as DebitTotalItem, DebitReversalTotalItem and
     /// MerchantTotals. A server-side change to that shape has to be mirrored in each class.
     /// </summary>
     public class CreditReverseTotalItem
    {
        [JsonProperty("paymentName")]
        public string? PaymentName { get; set; }

        [JsonProperty("nrTotalTransactions")]
        public double NrTotalTransactions { get; set; }

        [JsonProperty("totalPaymentAmount")]
        public double TotalPaymentAmount { get; set; }

        [JsonProperty("totalPaymentsCurrency")]
        public string? TotalPaymentsCurrency { get; set; }
    }

     /// <summary>
     /// Used as the element type of RefundData.AdditionalContentData. Every property is kept as the
     /// raw string the server sends.
     /// </summary>
     public class AdditionalContent
    {
        [JsonProperty("content")]
        public string? Content { get; set; }

        [JsonProperty("contentFormat")]
        public string? ContentFormat { get; set; }

        [JsonProperty("contentType")]
        public string? ContentType { get; set; }

        [JsonProperty("contentDestinationType")]
        public string? ContentDestinationType { get; set; }
    }

     public class DebitTotalItem
    {
        [JsonProperty("paymentName")]
        public string? PaymentName { get; set; }

        [JsonProperty("nrTotalTransactions")]
        public double NrTotalTransactions { get; set; }

        [JsonProperty("totalPaymentAmount")]
        public double TotalPaymentAmount { get; set; }

        [JsonProperty("totalPaymentsCurrency")]
        public string? TotalPaymentsCurrency { get; set; }
    }

     /// <summary>
     /// Unlike the other items, this one uses whole-number fields and adds a commission total, so
     /// fractional values have no place in it.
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
        public string? PaymentName { get; set; }

        [JsonProperty("nrTotalTransactions")]
        public double NrTotalTransactions { get; set; }

        [JsonProperty("totalPaymentAmount")]
        public double TotalPaymentAmount { get; set; }

        [JsonProperty("totalPaymentsCurrency")]
        public string? TotalPaymentsCurrency { get; set; }
    }

     /// <summary>
     /// Has no currency property. With Newtonsoft's default settings, a currency field present in
     /// the JSON is ignored.
     /// </summary>
     public class OperationTotalItem
    {
        [JsonProperty("paymentName")]
        public string? PaymentName { get; set; }

        [JsonProperty("nrTotalTransactions")]
        public double NrTotalTransactions { get; set; }

        [JsonProperty("totalPaymentAmount")]
        public double TotalPaymentAmount { get; set; }
    }

     /// <summary>
     /// These strings are declared non-nullable, yet they stay null when the JSON omits them.
     /// </summary>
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
}

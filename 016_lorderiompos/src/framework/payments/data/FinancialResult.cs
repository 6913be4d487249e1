/*
 * Financial part of a PaymentResult: entry mode, a generated transaction, and a recipient
 * transaction that copies its amount and description when a recipient id is given; PaymentResult
 * sets the signature flag to false.
 */
using System.Runtime.Serialization;

namespace lorderio.mpos.framework.payments.data
{
    [DataContract]
    public class FinancialResult
    {
        [DataMember(IsRequired = true)]
        public PaymentEntryMode entryMode { get; set; }

        [DataMember(IsRequired = false)]
        public ReceiptData receiptData { get; set; }

        [DataMember(IsRequired = true)]
        public PaymentTransaction tx { get; set; }

        [DataMember(IsRequired = false)]
        public PaymentTransaction recipientTx { get; set; }

        [DataMember(IsRequired = true)]
        public bool handwrittenSignatureRequired { get; set; }
    }
}

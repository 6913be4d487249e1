/*
 * QR code payload: the current transaction is required, and the original is linked only for QR
 * code refunds built through createLinked.
 */
using System.Runtime.Serialization;
using lorderio.mpos.framework.helpers.modifiers;

namespace lorderio.mpos.framework.payments.data
{
    [DataContract]
    public class QRCodeInfo
    {
        [DataMember(IsRequired = true)]
        public PaymentTransaction appTx { get; set; }
        [DataMember(IsRequired = false)]
        public PaymentTransactionLinked oriTx { get; set; }
    }
}

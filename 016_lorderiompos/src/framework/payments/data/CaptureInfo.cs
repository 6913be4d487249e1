/*
 * Capture payload: a required application transaction plus an optional link to the original
 * transaction; PaymentInfo fills both for PT_CAPTURE.
 */
using System.Runtime.Serialization;
using lorderio.mpos.framework.helpers.modifiers;

namespace lorderio.mpos.framework.payments.data
{
    [DataContract]
    public class CaptureInfo
    {
        [DataMember(IsRequired = true)]
        public PaymentTransaction appTx { get; set; }

        [DataMember(IsRequired = false)]
        public PaymentTransactionLinked oriTx { get; set; }
    }
}

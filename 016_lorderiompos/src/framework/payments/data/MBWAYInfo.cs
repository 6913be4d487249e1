/*
 * MB WAY payload: the current transaction and the alias token are required, and the original
 * transaction is linked for refunds and reversals.
 */
using System.Runtime.Serialization;
using lorderio.mpos.framework.helpers.modifiers;

namespace lorderio.mpos.framework.payments.data
{
    [DataContract]
    public class MBWAYInfo
    {
        [DataMember(IsRequired = true)]
        public PaymentTransaction appTx { get; set; }

        [DataMember(IsRequired = true)]
        public Token token { get; set; }

        [DataMember(IsRequired = false)]
        public PaymentTransactionLinked oriTx { get; set; }
    }
}

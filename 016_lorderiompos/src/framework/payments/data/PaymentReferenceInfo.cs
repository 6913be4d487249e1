/*
 * Payment-reference payload: besides the transaction pair it carries the amount range, the
 * validity window as date strings and the entity. These extras are public fields, not properties,
 * and only a new reference fills them; a cancellation leaves them at 0 and null.
 */
using System;
using System.Runtime.Serialization;
using lorderio.mpos.framework.helpers.modifiers;

namespace lorderio.mpos.framework.payments.data
{
    [DataContract]
    public class PaymentReferenceInfo
    {
        [DataMember(IsRequired = true)]
        public PaymentTransaction appTx { get; set; }

        [DataMember(IsRequired = false)]
        public PaymentTransactionLinked oriTx { get; set; }

        [DataMember(IsRequired = false)]
        public Double minimumAmount;

        [DataMember(IsRequired = false)]
        public Double maximumAmount;

        [DataMember(IsRequired = false)]
        public String initialDateTime;

        [DataMember(IsRequired = false)]
        public String limitDateTime;

        [DataMember(IsRequired = false)]
        public String paymentEntity;
    }
}

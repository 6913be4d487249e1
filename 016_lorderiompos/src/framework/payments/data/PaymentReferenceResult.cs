/*
 * Reference data returned in a PaymentResult: requester and payment entity, the reference, its
 * validity window as strings and the amount range. Every member is optional, so members missing
 * from the JSON deserialize to null strings and zero amounts.
 */
using System;
using System.Runtime.Serialization;


namespace lorderio.mpos.framework.payments.data
{
    [DataContract]
    public class PaymentReferenceResult
    {
        [DataMember(IsRequired = false)]
        public String paymentEntityRequester { get; set; }

        [DataMember(IsRequired = false)]
        public String paymentReference { get; set; }

        [DataMember(IsRequired = false)]
        public String paymentEntity { get; set; }

        [DataMember(IsRequired = false)]
        public String paymentInitialDatetime { get; set; }

        [DataMember(IsRequired = false)]
        public String paymentLimitDatetime { get; set; }

        [DataMember(IsRequired = false)]
        public double paymentMinAmount { get; set; }

        [DataMember(IsRequired = false)]
        public double paymentMaxAmount { get; set; }
    }
}

/*
 * Points to the original transaction an operation relates to: its type, id and date string, plus
 * the recipient-side id. The member name recepientId is also the JSON key, because no Name is set.
 */
using System;
using System.Runtime.Serialization;
using lorderio.mpos.framework.helpers.modifiers;

namespace lorderio.mpos.framework.payments.data
{
    [DataContract]
    public class PaymentTransactionLinked
    {
        [DataMember(IsRequired = true)]
        public PaymentType type { get; set; }
        [DataMember(IsRequired = true)]
        public String id { get; set; }

        [DataMember(IsRequired = true)]
        public String dateTime { get; set; }

        [DataMember(IsRequired = false)]
        public String recepientId { get; set; }
    }
}

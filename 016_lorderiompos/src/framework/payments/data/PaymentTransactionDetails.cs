/*
 * Amount and optional description of a transaction; amount is a Double, so cent values such as 0.1
 * are not held exactly.
 */
using System;
using System.Runtime.Serialization;

namespace lorderio.mpos.framework.payments.data
{
    [DataContract]
    public class PaymentTransactionDetails
    {
        [DataMember(IsRequired = true)]
        public Double amount { get; set; }

        [DataMember(IsRequired = false)]
        public String description { get; set; }
    }
}

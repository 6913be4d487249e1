/*
 * A transaction reference: id and date string are required, amount and description optional;
 * PaymentInfo and PaymentResult fill the date through DateTimeHelper.
 */
using System;
using System.Runtime.Serialization;

namespace lorderio.mpos.framework.payments.data
{
    [DataContract]
    public class PaymentTransaction
    {
        [DataMember(IsRequired = true)]
        public String id { get; set; }

        [DataMember(IsRequired = true)]
        public String dateTime { get; set; }

        [DataMember(IsRequired = false)]
        public PaymentTransactionDetails details { get; set; }
    }
}

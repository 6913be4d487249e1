/*
 * Identifies by id and date string the transaction whose status is asked for; the status-inquiry
 * builder in PaymentInfo never sets recepientId.
 */
using System;
using System.Runtime.Serialization;
using lorderio.mpos.framework.helpers.modifiers;

namespace lorderio.mpos.framework.payments.data
{
    [DataContract]
    public class StatusInquiryInfo
    {
        [DataMember(IsRequired = true)]
        public String id { get; set; }
        [DataMember(IsRequired = true)]
        public String dateTime { get; set; }
        [DataMember(IsRequired = false)]
        public String recepientId { get; set; }
    }
}

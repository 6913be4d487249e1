/*
 * Reconciliation reply carried in PaymentResult: id and date string are required, and recipient
 * id, merchant account and items are optional, so items is null rather than empty when the JSON
 * omits it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using lorderio.mpos.framework.helpers.modifiers;

namespace lorderio.mpos.framework.payments.data
{
    [DataContract]
    public class ReconciliationResult
    {
        [DataMember(IsRequired = true)]
        public string id { get; set; }
        [DataMember(IsRequired = true)]
        public string dateTime { get; set; }
        [DataMember(IsRequired = false)]
        public string recipientId { get; set; }
        [DataMember(IsRequired = false)]
        public MerchantAccount merchantAccount { get; set; }
        [DataMember(IsRequired = false)]
        public List<ReconciliationItem> items { get; set; }
    }
}

/*
 * Reconciliation request body: the caller's id, the current time as a date string, and the
 * merchant account, which becomes an empty NONE account when the caller passes null.
 */
using System;
using System.Net.Http;
using System.Runtime.Serialization;
using lorderio.mpos.framework.helpers.modifiers;

namespace lorderio.mpos.framework.payments.data
{
    [DataContract]
    public class ReconciliationInfo
    {
        [DataMember(IsRequired = true)]
        public String id { get; set; }
        [DataMember(IsRequired = true)]
        public String dateTime { get; set; }
        [DataMember(IsRequired = true)]
        public MerchantAccount merchantAccount { get; set; }
    }
}

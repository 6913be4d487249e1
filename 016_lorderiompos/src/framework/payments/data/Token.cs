/*
 * Alias and its type for an MB WAY payment, both required; PaymentInfo copies them from its alias
 * arguments.
 */
using System;
using System.Runtime.Serialization;

namespace lorderio.mpos.framework.payments.data
{
    [DataContract]
    public class Token
    {
        [DataMember(IsRequired = true)]
        public String id { get; set; }

        [DataMember(IsRequired = true)]
        public TokenType type { get; set; }
    }
}

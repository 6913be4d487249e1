/*
 * Merchant and terminal ids with the auth id and key, in a data contract whose members are all
 * required; the private constructor leaves create as the only way to build one in code.
 */
using System;
using System.Runtime.Serialization;
using lorderio.mpos.framework.helpers.modifiers;

namespace lorderio.mpos.framework.payments.data
{
    [DataContract]
    public class PaymentCredentials
    {
        [DataMember(IsRequired = true)]
        public Int32 merchantId { get; set; }

        [DataMember(IsRequired = true)]
        public Int32 terminalId { get; set; }

        [DataMember(IsRequired = true)]
        public string merchantAuthId { get; set; }

        [DataMember(IsRequired = true)]
        public string merchantAuthKey { get; set; }

        private PaymentCredentials() { }

        /// <summary>
        /// Copies the four arguments as given without checking them, so null or empty strings pass
        /// straight through.
        /// </summary>
        public static PaymentCredentials create(int merchantId, int terminalId, string merchantAuthId, string merchantAuthKey)
        {
            return new PaymentCredentials()
            {
                merchantId = merchantId,
                terminalId = terminalId,
                merchantAuthId = merchantAuthId,
                merchantAuthKey = merchantAuthKey
            };
        }
    }
}

/*
 * Account number plus its type, created only through the static factories because the constructor
 * is private; buildNone gives an empty number with NONE, which PaymentInfo uses when a
 * reconciliation gets no account.
 */
using System.Runtime.Serialization;
using System.Net.NetworkInformation;

namespace lorderio.mpos.framework.payments.data
{
    [DataContract]
    public class MerchantAccount
    {
        [DataMember(IsRequired = true)]
        public string number { get; set; }

        [DataMember(IsRequired = true)]
        public AccountNumberType type { get; set; }

        /// <summary>
        /// Private so code must go through build; deserialization does not need this constructor.
        /// </summary>
        private MerchantAccount() { }

        static private MerchantAccount build(string number, AccountNumberType type)
        {
            return new MerchantAccount()
            {
                number = number,
                type = type
            };
        }
        static public MerchantAccount buildNone()
        {
            return build("", AccountNumberType.NONE);
        }
        static public MerchantAccount buildBBAN(string bban)
        {
            return build(bban, AccountNumberType.BBAN);
        }
        static public MerchantAccount buildIBAN(string iban)
        {
            return build(iban, AccountNumberType.IBAN);
        }
    }
}

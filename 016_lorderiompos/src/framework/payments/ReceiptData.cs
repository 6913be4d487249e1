using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using lorderio.mpos.framework.modifiers;

namespace lorderio.mpos.framework.payments
{
    /// <summary>
    /// Receipt fields from the payment result; every member is optional and may be null.
    /// </summary>
    public class ReceiptData
    {     

        [DataMember(IsRequired = false)]
        public CardReceiptData cardData { get; set; }

        // customized to the provider
        [DataMember(IsRequired = false)]
        public String acquirerText { get; set; }

        // issuer name
       [DataMember(IsRequired = false)]
        public String issuerName { get; set; }

        [DataMember(IsRequired = false)]
        public String financialProductDescShort { get; set; }

        [DataMember(IsRequired = false)]
        public String financialProductDescMedium { get; set; }

        [DataMember(IsRequired = false)]
        public String financialProductDescLong { get; set; }

        [DataMember(IsRequired = false)]
        public String authId { get; set; }

        // discount fee, if any (already discounted)
        [DataMember(IsRequired = false)]
        public String discountFee { get; set; }

        // client fee, if any
        [DataMember(IsRequired = false)]
        public String clientFee { get; set; }

        // client fee currency, NOT ISO format, just any string to show what it is a '% of value'
        [DataMember(IsRequired = false)]
        public String clientFeeCurrency { get; set; }
    }
}

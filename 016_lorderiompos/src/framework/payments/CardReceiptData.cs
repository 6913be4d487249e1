/*
 * Four optional string fields describe the card used, each a DataMember with IsRequired false, so
 * any of them may be absent after deserialization.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using lorderio.mpos.framework.modifiers;

namespace lorderio.mpos.framework.payments
{
    public class CardReceiptData
    {     

        [DataMember(IsRequired = false)]
        public String cardholderName;

        [DataMember(IsRequired = false)]
        public String appId;

        [DataMember(IsRequired = false)]
        public String appLabel;

        // PAN
        [DataMember(IsRequired = false)]
        public String maskedPAN;    
    }
}

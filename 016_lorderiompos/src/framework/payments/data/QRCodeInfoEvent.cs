using System;
using System.Runtime.Serialization;

namespace lorderio.mpos.framework.payments.data
{
    /// <summary>
    /// The property has no DataMember, so DataContractJsonSerializer leaves it out of the JSON.
    /// </summary>
    [DataContract]
    public class QRCodeInfoEvent
    {
        public String QRCodeValue { get; set; }
    }
}

using System;
using System.Runtime.Serialization;

namespace lorderio.mpos.framework.payments.data
{
    /// <summary>
    /// Deserialised from the QRCODE_INFO event JSON.
    /// </summary>
    [DataContract]
    public class QRCodeInfoEvent
    {
        [DataMember]
        public String QRCodeValue { get; set; }
    }
}

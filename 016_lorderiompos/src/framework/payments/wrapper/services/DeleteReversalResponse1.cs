/*
 * Deserialized in CallbackHandler, which passes only resultStatus to the listener. As a plain int,
 * resultStatus keeps values outside the private enum's 0 and 1.
 */
using System.Xml.Serialization;
using System.Runtime.Serialization.Json;
using lorderio.mpos.framework.modifiers;

namespace lorderio.mpos.framework.payments.wrapper.services
{
    public class DeleteReversalResponse1
    {     
        private enum DeleteResultEnum : int
        {
            OK                           = 0,
            NOK                          = 1          
        }
        public int resultStatus { set; get; }
    }
}

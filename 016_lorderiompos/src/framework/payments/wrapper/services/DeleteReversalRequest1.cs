/*
 * deleteReversal serializes this to build the message passed to processMessageType, carrying one
 * transaction id.
 */
using System.Xml.Serialization;
using System.Runtime.Serialization.Json;
using lorderio.mpos.framework.modifiers;

namespace lorderio.mpos.framework.payments.wrapper.services
{
    public class DeleteReversalRequest1
    {
        public string txId { set; get; }
    }
}

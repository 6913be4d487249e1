/*
 * Deserialized in CallbackHandler for a reversals response, which passes only reversalinfo to the
 * listener. Each ReversalInfo pairs a FinancialResult with an internal transaction id.
 */
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using lorderio.mpos.framework.modifiers;
using System.Collections.Generic;
using lorderio.mpos.framework.payments.data;

namespace lorderio.mpos.framework.payments.wrapper.services
{
    public class GetReversalsResponse1
    {    
        [DataMember(IsRequired = false)]
        public List<ReversalInfo> reversalinfo { get; set; }


        public int totalReversals { get; set; }
    }





    public class ReversalInfo
    {
        
        public FinancialResult financialResult { get; set; }

        public string internalTxId { get; set; }
    }







}

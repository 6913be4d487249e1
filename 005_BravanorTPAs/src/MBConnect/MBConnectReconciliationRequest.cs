/*
 * The reconciliation body carries only the IBAN, written under the lowercase iban key.
 */
using Newtonsoft.Json;

namespace Bravanor.TPAs.MBConnect
{
    public class MBConnectReconciliationRequest
    {
        [JsonProperty("iban")]
        public string? IBAN { get; set; } // 1
    }
}

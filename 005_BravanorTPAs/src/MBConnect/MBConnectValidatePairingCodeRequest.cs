/*
 * Pairing body that sends the code as a JSON number under the snake_case pairing_code key.
 */
using Newtonsoft.Json;

namespace Bravanor.TPAs.MBConnect
{
    public class MBConnectValidatePairingCodeRequest
    {
        [JsonProperty("pairing_code")]
        public int PairingCode { get; set; } // 1
    }
}

/*
 * Carries the merchant and terminal identity and the auth id and key as one JSON body. Both ids
 * are ints, so an unset id is written as 0.
 */
using Newtonsoft.Json;

namespace Bravanor.TPAs.MBConnect
{
    public class MBConnectCredentialsRequest
    {
        [JsonProperty("merchantId")]
        public int MerchantId { get; set; } // 1

        [JsonProperty("terminalId")]
        public int TerminalId { get; set; } // 2

        [JsonProperty("merchantAuthId")]
        public string? MerchantAuthId { get; set; } // 3

        [JsonProperty("merchantAuthKey")]
        public string? MerchantAuthKey { get; set; } // 4
    }
}

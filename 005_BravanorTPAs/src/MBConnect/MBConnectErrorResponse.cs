/*
 * Maps an error JSON body with the keys source, message and mb_connect_message onto three string
 * properties through Newtonsoft.Json attributes.
 */
using Newtonsoft.Json;

namespace Bravanor.TPAs.MBConnect
{
    public class MBConnectErrorResponse
    {
        [JsonProperty("source")]
        public string Source { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("mb_connect_message")]
        public string MBConnectMessage { get; set; }
    }
}

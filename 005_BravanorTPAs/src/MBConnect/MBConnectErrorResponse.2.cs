/*
 * Newtonsoft fills these three strings from an error reply, including the snake_case
 * mb_connect_message key. Any key absent from the JSON leaves its property null.
 */
using Newtonsoft.Json;

namespace Bravanor.TPAs.MBConnect
{
    public class MBConnectErrorResponse
    {
        [JsonProperty("source")]
        public string? Source { get; set; } // 1

        [JsonProperty("message")]
        public string? Message { get; set; } // 2

        [JsonProperty("mb_connect_message")]
        public string? MBConnectMessage { get; set; } // 3
    }
}

/*
 * Carries token and refreshToken from the token service's JSON reply; ExpirationTime and Uid are
 * set after parsing and decide whether the cached token is reused.
 */
using System.Text.Json.Serialization;

namespace ZalvoTo
{
    /// <summary>
    /// Firebase token wrapper class
    /// </summary>
    public class TokenResponse
    {
        [JsonPropertyName("token")]
        public string Token { get; set; } = "";
        [JsonPropertyName("refreshToken")]
        public string RefreshToken { get; set; } = "";
        public DateTime ExpirationTime { get; set; } = DateTime.UtcNow.AddMinutes(50);
        public string Uid { get; set; } = "";
    }
}

/*
 * Holds a customer id string, defaulting to empty, and renders itself as JSON through ToString.
 */
using System.Text.Json;

namespace ZalvoTo
{
    /// <summary>
    /// Restaurant link message
    /// </summary>
    public class PosLinkMessage
    {
        public string customerId { get; set; } = "";
        public override string ToString()
        {
            return JsonSerializer.Serialize(this);
        }
    }
}

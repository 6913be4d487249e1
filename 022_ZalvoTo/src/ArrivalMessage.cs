/*
 * Carries one reservation read from a Firebase Arrivals entry; ToString returns its JSON form.
 */
using System.Text.Json;

namespace ZalvoTo
{
    /// <summary>
    /// Reservation message
    /// </summary>
    public class ArrivalMessage
    {
        public string payload { get; set; } = "";

        public override string ToString()
        {
            return JsonSerializer.Serialize(this);
        }
    }
}

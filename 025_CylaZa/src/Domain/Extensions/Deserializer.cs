/*
 * Parses JSON into the requested type using camelCase names, so keys must be camelCase, such as
 * qtyX binding to QtyX; JSON null yields null.
 */
using System.Text.Json;

namespace CylaZa.Domain.Extensions;

public class Deserializer
{
    public static T? FromJson<T>(string json)
    {
        return JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            DictionaryKeyPolicy = JsonNamingPolicy.CamelCase
        });
    }
}

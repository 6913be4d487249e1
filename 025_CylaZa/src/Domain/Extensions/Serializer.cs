/*
 * Writes any object as JSON with camelCase property and dictionary keys, the same naming that
 * Deserializer reads back.
 */
using System;
using System.Text.Json;

namespace CylaZa.Domain.Extensions;

public class Serializer
{
    public static string ToJson(Object obj)
    {
        return JsonSerializer.Serialize(obj, new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            DictionaryKeyPolicy = JsonNamingPolicy.CamelCase
        });
    }
}

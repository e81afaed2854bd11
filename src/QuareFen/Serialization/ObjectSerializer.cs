/*
 * Converts values to and from JSON through System.Text.Json, using type metadata the caller passes
 * in, such as a source-generated context's JsonTypeInfo.
 */
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace QuareFen.Serialization;

public static class ObjectSerializer
{
    public static string SerializeToJson<T>(T value, JsonTypeInfo<T> jsonTypeInfo)
    {
        return JsonSerializer.Serialize(value, jsonTypeInfo);
    }

    public static T DeserializeFromJson<T>(string json, JsonTypeInfo<T> jsonTypeInfo)
    {
        return JsonSerializer.Deserialize(json, jsonTypeInfo)!;
    }
}

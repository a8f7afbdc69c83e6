using System.Text.Json;

using Serilog;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.Json;

namespace Dratavo.Connect.Common;

/// <summary>
/// Contains methods for serializing given object to JSON.
/// </summary>
/// <typeparam name="T">Serialized type.</typeparam>
public static class MessageSerializer<T>
{
    private static readonly ILogger Log = new LazyLogger(System.Reflection.MethodInfo.GetCurrentMethod()!.DeclaringType!);
    private static readonly JsonSerializerOptions JsonSerializerOptions;

    public static string SerializeToJson(T o)
    {
        try
        {
            // Serializes by the runtime type rather than T, so subclass members are included. A
            // null value throws NullReferenceException, which is not caught here.
            return JsonSerializer.Serialize(o!, o!.GetType(), JsonSerializerOptions);
        }
        catch (JsonException ex)
        {
            Log.Warning(ex, "Json Serialization");
            // A JSON failure gives an empty string, which DeserializeFromJson maps to default. So
            // Clone of an unserializable value returns default.
            return string.Empty;
        }
    }

    public static T DeserializeFromJson(string json)
    {
        try
        {
            return string.IsNullOrWhiteSpace(json) ? default : JsonSerializer.Deserialize<T>(json, JsonSerializerOptions);
        }
        catch (JsonException ex)
        {
            Log.Warning(ex, "Json Serialization");
            return default;
        }
    }

    public static T Clone(T original)
    {
        return DeserializeFromJson(SerializeToJson(original));
    }

    static MessageSerializer()
    {
        JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;
    }
}

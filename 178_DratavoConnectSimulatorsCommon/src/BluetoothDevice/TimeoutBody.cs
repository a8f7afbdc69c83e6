using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.BluetoothDevice;

/// <summary>
/// Time to wait for operation.
/// </summary>
public class TimeoutBody
{
    /// <summary>
    /// Response queue.
    /// </summary>
    [JsonPropertyName("queue")]
    public int? Queue { get; set; }
    /// <summary>
    /// Returns null when the JSON text is the literal null. Malformed JSON throws JsonException.
    /// </summary>
    public static TimeoutBody FromJson(string data) => JsonSerializer.Deserialize<TimeoutBody>(data, SerializerSettings.Settings);
    /// <summary>
    /// Uses the same shared SerializerSettings as FromJson, so a round trip keeps the same naming
    /// and options.
    /// </summary>
    public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
}

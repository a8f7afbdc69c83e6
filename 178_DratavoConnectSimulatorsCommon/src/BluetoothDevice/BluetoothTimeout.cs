/*
 * Wraps a TimeoutBody under the JSON key timeout and converts it to and from text using the shared
 * SerializerSettings.Settings options.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.BluetoothDevice
{
    public class BluetoothTimeout
    {
        [JsonPropertyName("timeout")] public TimeoutBody TimeoutBody { get; set; }

        public static BluetoothTimeout FromJson(string data) => JsonSerializer.Deserialize<BluetoothTimeout>(data, SerializerSettings.Settings);

        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}

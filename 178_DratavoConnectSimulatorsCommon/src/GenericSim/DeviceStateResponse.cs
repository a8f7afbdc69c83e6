/*
 * Wraps a Device in a Response subtype that converts to and from JSON using the shared serializer
 * options. FromJson returns null when the text is the JSON literal null and throws a JsonException
 * on malformed input.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.GenericSim
{
    public class DeviceStateResponse : Response
    {
        [JsonPropertyName("Device")]
        public Device? device { get; set; }

        public static DeviceStateResponse? FromJson(string data)
        {
            return System.Text.Json.JsonSerializer.Deserialize<DeviceStateResponse>(data, SerializerSettings.Settings);
        }

        public string ToJson()
        {
            return System.Text.Json.JsonSerializer.Serialize(this, SerializerSettings.Settings);
        }
    }
}

using System.Text.Json;
using System.Text.Json.Serialization;
using Dratavo.IoT.Simulators.Common;

namespace Dratavo.IoT.Simulators.GenericThermal.Models.Bodies
{
    /// <summary>
    /// Timeout body, used when issueType is "timeout"
    /// </summary>
    public class TimeoutBody
    {
        /// <summary>
        /// How long does it take before the simulator responds (or does not respond, if not specified)
        /// </summary>
        [JsonPropertyName("Timeout")]
        public int? Timeout { get; set; }

        /// <summary>
        /// Deserialize from json
        /// </summary>
        /// <param name="data">json</param>
        /// <returns>TimeoutBody</returns>
        public static TimeoutBody FromJson(string data) => JsonSerializer.Deserialize<TimeoutBody>(data, SerializerSettings.Settings);

        /// <summary>
        /// Serialize to json
        /// </summary>
        /// <returns>json</returns>
        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}

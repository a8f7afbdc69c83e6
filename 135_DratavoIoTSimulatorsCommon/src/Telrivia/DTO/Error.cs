/*
 * Holds an error id and message. It reads and writes them as the JSON names ErrorId and
 * ErrorMessage, using the shared SerializerSettings.Settings options.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.Telrivia.DTO
{
    public class Error
    {
        [JsonPropertyName("ErrorId")]
        public ErrorId? errorId { get; set; }

        [JsonPropertyName("ErrorMessage")]
        public string? errorMessage { get; set; }

        /// <summary>
        /// Returns whatever JsonSerializer.Deserialize yields, which is null for the JSON literal
        /// null.
        /// </summary>
        public static Error FromJson(string data) => JsonSerializer.Deserialize<Error>(data, SerializerSettings.Settings);
        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}

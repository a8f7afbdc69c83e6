using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.GenericSim
{
    public partial class Error
    {
        /// <summary>
        /// Both fields are nullable and may be missing from incoming JSON.
        /// </summary>
        [JsonPropertyName("ErrorId")]
        public ErrorId? errorId { get; set; }

        [JsonPropertyName("ErrorMessage")]
        public string? errorMessage { get; set; }
    }

    public partial class Error
    {
        /// <summary>
        /// Returns null for a JSON null input; malformed JSON throws from the serializer.
        /// </summary>
        public static Error? FromJson(string data)
        {
            return System.Text.Json.JsonSerializer.Deserialize<Error>(data, SerializerSettings.Settings);
        }

        public string ToJson()
        {
            return System.Text.Json.JsonSerializer.Serialize(this, SerializerSettings.Settings);
        }
    }
}

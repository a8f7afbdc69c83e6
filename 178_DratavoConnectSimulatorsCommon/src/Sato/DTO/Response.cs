using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.Sato.DTO
{
    /// <summary>
    /// API response; success is a string here, not a bool.
    /// </summary>
    public class Response
    {
        [JsonPropertyName("success")]
        public string? success { get; set; }

        /// <summary>
        /// The JSON key is "err_message" even though it holds a full Error object rather than text.
        /// </summary>
        [JsonPropertyName("err_message")]
        public Error? error { get; set; }
    }
}

/*
 * Error code and title pair, defaulting to code zero with the title "No error".
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.Sato
{

    public class Errors
    {
        [JsonPropertyName("errorCode")]
        public int ErrorCode { get; set; }

        [JsonPropertyName("errorTitle")]
        public string ErrorTitle { get; set; } = "No error";
    }
}

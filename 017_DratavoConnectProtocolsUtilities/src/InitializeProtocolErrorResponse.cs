/*
 * Reports a failed protocol initialization as JSON. It pairs an error text with a flag for whether
 * the PA definitions were processed successfully, and serializes with the shared default options.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Dratavo.Connect.Common.Json;

namespace Dratavo.Connect.Protocols.Utilities.PACommon
{
    public class InitializeProtocolErrorResponse
    {
        private static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;

        [JsonConstructor]
        public InitializeProtocolErrorResponse() { }

        public InitializeProtocolErrorResponse(string errorInfo, bool paDefinitionProcessingSuccess)
        {
            ErrorInfo = errorInfo;
            PADefinitionProcessingSuccess = paDefinitionProcessingSuccess;
        }

        /// <summary>
        /// The explicit names keep the JSON keys exactly as written, whatever naming policy the
        /// default options carry.
        /// </summary>
        [JsonPropertyName("PADefinitionProcessingSuccess")]
        public bool PADefinitionProcessingSuccess { get; set; }

        [JsonPropertyName("ErrorInfo")]
        public string ErrorInfo { get; set; }

        public string Serialize()
        {
            return JsonSerializer.Serialize(this, JsonSerializerOptions);
        }
    }
}

/*
 * Error reply for protocol initialization, carrying error text and whether definition processing
 * succeeded, written to JSON with default settings.
 */
using Newtonsoft.Json;

namespace Dratavo.IoT.Protocols.Utilities.PACommon
{
    public class InitializeProtocolErrorResponse
    {
        [JsonConstructor]
        public InitializeProtocolErrorResponse()
        {
        }

        /// <summary>
        /// The flag is set separately from the error text, so a reply can report processing success
        /// and still carry error text.
        /// </summary>
        public InitializeProtocolErrorResponse(string errorInfo, bool paDefinitionProcessingSuccess)
        {
            ErrorInfo = errorInfo;
            PADefinitionProcessingSuccess = paDefinitionProcessingSuccess;
        }

        [JsonProperty("PADefinitionProcessingSuccess")]
        public bool PADefinitionProcessingSuccess { get; set; }

        [JsonProperty("ErrorInfo")]
        public string ErrorInfo { get; set; }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}

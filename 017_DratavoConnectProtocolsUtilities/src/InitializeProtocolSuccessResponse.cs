/*
 * Reports a successful protocol initialization as JSON, with a message and the API instance
 * addresses that could not be reached. It serializes with the shared default options.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Dratavo.Connect.Common.Json;

namespace Dratavo.Connect.Protocols.Utilities.PACommon
{
    public class InitializeProtocolSuccessResponse
    {
        private static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;

        [JsonConstructor]
        public InitializeProtocolSuccessResponse() { }

        public InitializeProtocolSuccessResponse(string msg, IList<string> unreachableApiInstanceAddresses)
        {
            Message = msg;
            // The list is stored as passed rather than copied, so a null argument replaces the
            // default empty list.
            UnreachableApiInstanceAddresses = unreachableApiInstanceAddresses;
        }

        [JsonPropertyName("Message")]
        public string Message { get; set; }

        [JsonPropertyName("UnreachableApiInstanceAddresses")]
        public IList<string> UnreachableApiInstanceAddresses { get; set; } = new List<string>();

        public string Serialize()
        {
            return JsonSerializer.Serialize(this, JsonSerializerOptions);
        }
    }
}

/*
 * Success reply for protocol initialization, carrying a message and the unreachable API instance
 * addresses, serialized to JSON with nulls left out.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dratavo.IoT.Protocols.Utilities.PACommon
{
    public class InitializeProtocolSuccessResponse
    {
        /// <summary>
        /// With NullValueHandling.Ignore, a null Message or a null address list is dropped from the
        /// JSON rather than written as null.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSerializerSettingsNullIgnore = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore
        };

        [JsonProperty("UnreachableApiInstanceAddresses")]
        public IList<string> UnreachableApiInstanceAddresses { get; set; } = new List<string>();

        [JsonConstructor]
        public InitializeProtocolSuccessResponse()
        {
        }

        public InitializeProtocolSuccessResponse(string msg, IList<string> unreachableApiInstanceAddresses)
        {
            Message = msg;
            // Replaces the default empty list with the given reference, so passing null gives a
            // null list that Serialize then omits.
            UnreachableApiInstanceAddresses = unreachableApiInstanceAddresses;
        }

        [JsonProperty("Message")]
        public string Message { get; set; }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this, JsonSerializerSettingsNullIgnore);
        }
    }
}

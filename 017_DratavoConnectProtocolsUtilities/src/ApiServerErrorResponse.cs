/*
 * Wraps one error text as a JSON object with an ErrorInfo property and turns it into a string
 * using the shared default serializer options.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Dratavo.Connect.Common.Json;

namespace Dratavo.Connect.Protocols.Utilities.PACommon
{
    public class ApiServerErrorResponse
    {
        private static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;

        /// <summary>
        /// The parameterless constructor is the one the deserializer uses, and it then fills
        /// ErrorInfo through its setter.
        /// </summary>
        [JsonConstructor]
        public ApiServerErrorResponse()
        {
        }

        public ApiServerErrorResponse(string errorInfo)
        {
            ErrorInfo = errorInfo;
        }

        [JsonPropertyName("ErrorInfo")]
        public string ErrorInfo { get; set; }

        public string Serialize()
        {
            return JsonSerializer.Serialize(this, JsonSerializerOptions);
        }
    }
}

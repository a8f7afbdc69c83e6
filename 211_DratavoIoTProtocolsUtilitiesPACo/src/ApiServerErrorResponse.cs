/*
 * Wraps one error text that serializes to JSON as an ErrorInfo property with default Json.NET
 * settings, so a null text is written as null.
 */
using Newtonsoft.Json;

namespace Dratavo.IoT.Protocols.Utilities.PACommon
{
    public class ApiServerErrorResponse
    {
        /// <summary>
        /// Json.NET uses this empty constructor when reading, then fills ErrorInfo through its
        /// setter.
        /// </summary>
        [JsonConstructor]
        public ApiServerErrorResponse()
        {
        }

        public ApiServerErrorResponse(string errorInfo)
        {
            ErrorInfo = errorInfo;
        }

        [JsonProperty("ErrorInfo")]
        public string ErrorInfo { get; set; }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}

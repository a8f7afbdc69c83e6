using Dratavo.XTSocket.Common.Error;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dratavo.XTSocket.Ipc.Models
{
    /// <summary>
    /// Provides extension methods for converting collections of <see cref="XTSResponse"/> into different JSON output formats.
    /// </summary>
    public static class XTSResponseExtensions
    {
        /// <summary>
        /// Converts a dictionary of responses to a JSON object with separate sections for values and errors,
        /// preserving the distinction between successful and failed responses.
        /// </summary>
        /// <param name="response">The dictionary of <see cref="XTSResponse"/> objects to convert.</param>
        /// <returns>
        /// A <see cref="JObject"/> with two top-level keys: "values" containing successful responses
        /// keyed by their API key, and "errors" containing error information keyed by their API key.
        /// </returns>
        public static JObject ToJSON(this Dictionary<string, XTSResponse> response)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            Dictionary<string, XTSException> errors = new Dictionary<string, XTSException>();
            foreach (KeyValuePair<string, XTSResponse> keyValue in response)
            {
                // Success is judged by status alone, not by whether error is null.
                if (XTSStatusMethods.Is(keyValue.Value.status, XTSStatus.Success))
                {
                    // The value string is parsed so it nests as real JSON instead of a quoted
                    // string.
                    values[keyValue.Key] = JsonConvert.DeserializeObject(keyValue.Value.value);
                }
                else
                {
                    // A failed response without an error object still gets its key here, with
                    // null.
                    errors[keyValue.Key] = keyValue.Value.error;
                }
            }
            // Each key lands in exactly one section, e.g. {"values":{"a":1},"errors":{"b":{...}}}.
            // Empty input gives {"values":{},"errors":{}}.
            return JObject.FromObject(new
            {
                values,
                errors
            });
        }

        /// <summary>
        /// Converts a dictionary of responses to a flat JSON object containing only values, discarding any error information.
        /// Responses with a non-successful status will be represented as null.
        /// </summary>
        /// <param name="response">The dictionary of <see cref="XTSResponse"/> objects to convert.</param>
        /// <returns>
        /// A <see cref="JObject"/> where each key corresponds to a request key and the value is the
        /// deserialized return value on success, or null on failure.
        /// </returns>
        public static JObject ToValueJSON(this Dictionary<string, XTSResponse> response)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            foreach (KeyValuePair<string, XTSResponse> keyValue in response)
            {
                if (XTSStatusMethods.Is(keyValue.Value.status, XTSStatus.Success))
                {
                    values[keyValue.Key] = JsonConvert.DeserializeObject(keyValue.Value.value);
                }
                else
                {
                    // Every key is kept, so a failure looks the same as a success whose value is
                    // null.
                    values[keyValue.Key] = null;
                }
            }
            return JObject.FromObject(values);
        }

        /// <summary>
        /// Converts a dictionary of responses to a flat JSON object containing only error information, discarding any successful return values.
        /// Responses with a successful status will be represented as null.
        /// </summary>
        /// <param name="response">The dictionary of <see cref="XTSResponse"/> objects to convert.</param>
        /// <returns>
        /// A <see cref="JObject"/> where each key corresponds to a request key and the value is the
        /// <see cref="XTSException"/> on failure, or null on success.
        /// </returns>
        public static JObject ToErrorJSON(this Dictionary<string, XTSResponse> response)
        {
            Dictionary<string, XTSException> errors = new Dictionary<string, XTSException>();
            foreach (KeyValuePair<string, XTSResponse> keyValue in response)
            {
                if (XTSStatusMethods.Is(keyValue.Value.status, XTSStatus.Success))
                {
                    // Every key is kept, mirroring ToValueJSON; null here means success.
                    errors[keyValue.Key] = null;
                }
                else
                {
                    errors[keyValue.Key] = keyValue.Value.error;
                }
            }
            // Dictionary keys become property names; empty input gives {}.
            return JObject.FromObject(errors);
        }
    }
}

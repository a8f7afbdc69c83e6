using Dratavo.XTSocket.Common.Error;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dratavo.XTSocket.Ipc.Models
{
    /// <summary>
    /// Represents the response returned by a producer after handling a <see cref="Request"/>.
    /// Contains the JSON-serialized result, an optional error, and a status code.
    /// </summary>
    public class XTSResponse
    {
        /// <summary>
        /// The error that occurred during request handling, or null if the request succeeded.
        /// </summary>
        public readonly XTSException error;

        /// <summary>
        /// The API method key this response corresponds to.
        /// </summary>
        public readonly string key;

        /// <summary>
        /// The JSON-serialized return value of the invoked producer method.
        /// </summary>
        public readonly string value;

        /// <summary>
        /// The status code indicating the outcome of the request.
        /// Equals 1 on success, or the status code from <see cref="error"/> on failure.
        /// </summary>
        public readonly long status;

        /// <summary>
        /// Initializes a new instance of <see cref="XTSResponse"/> with the specified key, value, and optional error.
        /// The status code is automatically derived from the error, or defaults to 1 (success) if no error is present.
        /// </summary>
        /// <param name="key">The API method key this response corresponds to.</param>
        /// <param name="value">The JSON-serialized return value of the invoked producer method.</param>
        /// <param name="error">The exception that occurred during request handling, or null on success.</param>
        [JsonConstructor]
        public XTSResponse(string key, string value, XTSException error = null)
        {
            this.key = key;
            this.value = value;
            this.error = error;
            // Status is always recomputed from error, so a status in incoming JSON is ignored on
            // deserialization. No error gives 1.
            status = error != null ? error.Status : 1L;
        }

        /// <summary>
        /// Deserializes the <see cref="value"/> field and returns the result as a typed object.
        /// </summary>
        /// <returns>The deserialized return value, or null if <see cref="value"/> is null.</returns>
        public object GetValue()
        {
            // Null is mapped to the JSON literal null, so the result is null instead of a null
            // argument reaching the parser.
            object o = JsonConvert.DeserializeObject(value ?? "null");
            // Newtonsoft reads whole numbers as long. Values in int range are narrowed, e.g. "42"
            // gives int 42, while "3000000000" stays long. Objects and arrays come back as JToken
            // types.
            if (o is long number && number <= int.MaxValue && number >= int.MinValue)
            {
                return (int) number;
            }
            return o;
        }

        /// <summary>
        /// Serializes this <see cref="XTSResponse"/> to a JSON string.
        /// </summary>
        /// <returns>A JSON string representation of this response.</returns>
        public string ToJSON()
        {
            // Writes all four public fields, including status and error.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Deserializes a JSON string into an <see cref="XTSResponse"/>.
        /// </summary>
        /// <param name="json">The JSON string to deserialize.</param>
        /// <returns>The deserialized <see cref="XTSResponse"/> instance.</returns>
        public static XTSResponse FromJSON(string json)
        {
            return JsonConvert.DeserializeObject<XTSResponse>(json);
        }
    }
}

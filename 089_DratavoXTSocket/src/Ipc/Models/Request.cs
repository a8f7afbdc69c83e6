using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dratavo.XTSocket.Ipc.Models
{
    /// <summary>
    /// Represents an RPC request to be sent from a consumer to a producer.
    /// The <see cref="key"/> identifies the target method in the producer's API,
    /// and <see cref="inputs"/> carries its parameters as a JSON object.
    /// </summary>
    public class Request
    {
        /// <summary>
        /// The API method key to invoke on the producer.
        /// </summary>
        public readonly string key;

        /// <summary>
        /// A JSON object whose fields map parameter names to their values.
        /// Defaults to an empty object if null is supplied.
        /// </summary>
        public readonly JObject inputs;

        /// <summary>
        /// Initializes a new instance of <see cref="Request"/> with the specified key and inputs.
        /// </summary>
        /// <param name="key">The API method key to invoke on the producer.</param>
        /// <param name="inputs">A JSON object of parameter name-value pairs.</param>
        [JsonConstructor]
        public Request(string key, JObject inputs = null)
        {
            // The key is not checked, so null or unknown keys pass through to the producer.
            this.key = key;
            // Null becomes an empty object, so the JSON always carries an object, e.g.
            // {"key":"k","inputs":{}}.
            this.inputs = inputs ?? new JObject();
        }

        /// <summary>
        /// Serializes this <see cref="Request"/> to a JSON string.
        /// </summary>
        /// <returns>A JSON string representation of this request.</returns>
        public string ToJSON()
        {
            // Newtonsoft writes the public readonly fields key and inputs.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Deserializes a JSON string into a <see cref="Request"/>.
        /// </summary>
        /// <param name="json">The JSON string to deserialize.</param>
        /// <returns>The deserialized <see cref="Request"/> instance.</returns>
        public static Request FromJSON(string json)
        {
            // Goes through the JsonConstructor, matching properties by parameter name; a missing
            // "inputs" yields an empty object.
            return JsonConvert.DeserializeObject<Request>(json);
        }
    }
}

/*
 * JSON model of one keyed request and its input object. The constructor replaces null inputs with
 * an empty JObject, so inputs is never null after construction or deserialization.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dratavo.XTSocket.Ipc.models
{
    public class Request
    {
        public readonly string key;
        public readonly JObject inputs;

        [JsonConstructor]
        public Request(string key, JObject? inputs = null)
        {
            this.key = key;
            this.inputs = inputs ?? new JObject();
        }

        public string ToJSON()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static Request? FromJSON(string json)
        {
            return JsonConvert.DeserializeObject<Request>(json);
        }
    }
}

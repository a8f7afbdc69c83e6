using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dratavo.IoT.Protocols.Stacks.Lwm2m
{
    public class GenericMessage
    {
        public GenericMessage(string id)
        {
            MessageID = id;
        }

        [JsonProperty("dpid")]
        public string DeviceType { get; set; }

        [JsonProperty("mid")]
        public string MessageID { get; set; }

        [JsonProperty(PropertyName = "trid")]
        public uint TransactionId { get; set; }

        [JsonProperty(PropertyName = "body")]
        private Body Bd { get; set; }

        public static GenericMessage Deserialize(string json)
        {
            return JsonConvert.DeserializeObject<GenericMessage>(json);
        }

        public JToken GetResource()
        {
            return Bd.Resource;
        }

        public JToken GetToken(string key)
        {
            if (Bd == null || Bd.AdditionalData == null)
            {
                return null;
            }
            JToken jToken;
            if (!Bd.AdditionalData.TryGetValue(key, out jToken))
            {
                jToken = null;
            }
            return jToken;
        }

        public string Serialize()
        {
            var setting = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
            };
            return JsonConvert.SerializeObject(this, Formatting.None, setting);
        }

        public void SetNewDevices(JToken devices)
        {
            if (Bd == null)
            {
                Bd = new Body();
            }
            Bd.Devices = devices;
        }

        public void SetResource(JToken res)
        {
            if (Bd == null)
            {
                Bd = new Body();
            }
            Bd.Resource = res;
        }

        private class Body
        {
            [JsonExtensionData]
            public IDictionary<string, JToken> AdditionalData { get; set; }

            public string Destination { get; set; }

            public JToken Devices { get; set; }

            public JToken Resource { get; set; }
        }
    }
}

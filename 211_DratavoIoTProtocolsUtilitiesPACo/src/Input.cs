/*
 * Models a JSON message envelope whose short property names map to id fields and a body holding
 * devices, a resource and any other keys as additional data. SetToken routes known property names
 * to their fields, the name Resource to the body's resource, and every other name into additional
 * data, parsing text that looks like a JSON object or array. GetJsonToken mirrors this for reading
 * and resolves unknown names through GetToken as a dotted path into the additional data. The body
 * and its dictionary are created on first write.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dratavo.IoT.Protocols.Utilities.PACommon
{
    public class Input : IParserDataObject
    {
        public Input(string id)
        {
            MessageId = id;
        }

        [JsonProperty("mid")]
        public string MessageId { get; set; }

        [JsonProperty("did")]
        public string DeviceId { get; set; }

        [JsonProperty("dpid")]
        public string DeviceType { get; set; }

        [JsonProperty("trid")]
        public uint TransactionId { get; set; }

        [JsonProperty("pid")]
        public string ApiId { get; set; }

        [JsonProperty("rid")]
        public string ApiInstanceId { get; set; }

        [JsonProperty(PropertyName = "body")]
        public Body Payload { get; set; }

        public static Input Deserialize(string json)
        {
            return JsonConvert.DeserializeObject<Input>(json);
        }

        public override string ToString()
        {
            return $"{nameof(Input)} trid:{TransactionId} mid:{MessageId} did:{DeviceId} pid:{ApiId} rid:{ApiInstanceId}";
        }

        public void SetNewDevices(JToken devices)
        {

            if (Payload == null)
            {
                Payload = new Body();
            }

            Payload.Devices = devices;
        }

        public JToken GetToken(string key)
        {
            if (Payload?.AdditionalData == null)
            {
                return null;
            }

            // A key such as a.b.c looks up a in the additional data, then walks b and c as child
            // tokens of that value.
            var keys = key.Split('.');
            if (keys.Any())
            {
                key = keys[0];
            }

            // A missing first key leaves value null, and the null-conditional walk below then
            // keeps returning null.
            Payload.AdditionalData.TryGetValue(key, out var value);

            if (keys.Any() && keys.Length >= 2)
            {
                foreach (var subKey in keys.Skip(1))
                {
                    value = value?.SelectToken(subKey);
                }
            }

            return value;
        }

        public void SetResource(JToken res)
        {
            // A null resource is ignored, so any existing resource is kept.
            if (res == null)
            {
                return;
            }

            if (Payload == null)
            {
                Payload = new Body();
            }

            Payload.Resource = res;
        }

        public bool SetToken(string key, string value)
        {
            // Null or empty key or value returns false; otherwise the value is stored and true is
            // returned unless conversion or parsing throws.
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(key))
            {
                return false;
            }

            // Text wrapped in braces or brackets is parsed as JSON, e.g. [1,2] becomes an array;
            // anything else is stored as a string token, and malformed text such as {oops} makes
            // JToken.Parse throw.
            var isValue = value.StartsWith("{") && value.EndsWith("}") ||
                          value.StartsWith("[") && value.EndsWith("]");

            switch (key)
            {
                case nameof(DeviceId):
                    DeviceId = value;
                    break;
                case nameof(ApiId):
                    ApiId = value;
                    break;
                case nameof(ApiInstanceId):
                    ApiInstanceId = value;
                    break;
                case nameof(DeviceType):
                    DeviceType = value;
                    break;
                case nameof(MessageId):
                    MessageId = value;
                    break;
                case nameof(TransactionId):
                    // Convert.ToUInt32 throws on text that is not a number in the uint range, e.g.
                    // -1 or 4294967296.
                    TransactionId = Convert.ToUInt32(value);
                    break;
                case "Resource":
                    SetResource(isValue ? JToken.Parse(value) : value);
                    break;
                default:
                    AddToken(key, isValue ? JToken.Parse(value) : value);
                    break;
            }
            return true;
        }

        public JToken GetResource()
        {
            return Payload?.Resource;
        }
        
        public IDictionary<string, JToken> GetAdditionalData()
        {
            return Payload?.AdditionalData;
        }

        public string Serialize()
        {
            // Null values are left out, so unset ids and an absent body do not appear, and
            // additional data is written back as ordinary keys inside body.
            return JsonConvert.SerializeObject(this, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }

        public JToken GetJsonToken(string name)
        {
            JToken token;
            switch (name)
            {
                case nameof(DeviceId):
                    token = DeviceId;
                    break;
                case nameof(ApiId):
                    token = ApiId;
                    break;
                case nameof(ApiInstanceId):
                    token = ApiInstanceId;
                    break;
                case "Resource":
                    token = GetResource();
                    break;
                case nameof(DeviceType):
                    token = DeviceType;
                    break;
                case nameof(MessageId):
                    token = MessageId;
                    break;
                case nameof(TransactionId):
                    token = TransactionId;
                    break;
                default:
                    // Every other name, including Devices, is treated as a dotted path into the
                    // additional data.
                    token = GetToken(name);
                    break;
            }
            return token;
        }

        public string GetXmlToken(string name)
        {
            // This type only answers JSON lookups; XML access always throws.
            throw new NotSupportedException();
        }

        private void AddToken(string key, JToken value)
        {
            if (string.IsNullOrEmpty(key) || value == null) return;
            if (Payload == null)
            {
                Payload = new Body();
            }

            if (Payload.AdditionalData == null)
            {
                // Created on first write when no dictionary exists yet.
                Payload.AdditionalData = new ConcurrentDictionary<string, JToken>();
            }

            // Index assignment replaces an entry with the same key instead of throwing.
            Payload.AdditionalData[key] = value;
        }

        public class Body
        {
            public JToken Devices { get; set; }
            public JToken Resource { get; set; }
            /// <summary>
            /// On read, any body property other than Devices and Resource is collected here; on
            /// write, these entries are emitted as sibling properties.
            /// </summary>
            [JsonExtensionData]
            public IDictionary<string, JToken> AdditionalData { get; set; }
        }
    }
}

/*
 * Models a JSON message with short-keyed header fields and a body in which Devices and Resource
 * sit beside arbitrary extra properties. Deserialize builds it and can turn the numeric leaves of
 * the resource into strings. Serialize writes it back and leaves out nulls. The IParserDataObject
 * methods give access by name: known header names map to properties, "Resource" maps to the body
 * resource, and any other name reads or writes the body's extra data, creating the body and its
 * dictionary on first write. ToString gives a short log line.
 */
namespace Dratavo.IoT.Protocols.Utilities.PADefinitions
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;

    public partial class Input : IParserDataObject
    {
        /// <summary>
        /// Used by Serialize so that null properties, such as an unset body or transaction list,
        /// are left out of the output instead of being written as null.
        /// </summary>
        private static JsonSerializerSettings jsonSerializerSettingsNullIgnore = new JsonSerializerSettings
            { NullValueHandling = NullValueHandling.Ignore };

        public class Body
        {
            /// <summary>
            /// Collects every body property other than Devices and Resource on read and writes them
            /// back as plain body properties on write. AddToken creates it when it is still null.
            /// </summary>
            [JsonExtensionData]
            public IDictionary<string, JToken> AdditionalData { get; set; }

            public JToken Devices { get; set; }

            public JToken Resource { get; set; }
        }

        public Input(string id)
        {
            MessageId = id;
        }

        [JsonProperty("mid")] public string MessageId { get; set; }

        [JsonProperty("did")] public string DeviceId { get; set; }

        [JsonProperty("dpid")] public string DeviceType { get; set; }

        [JsonProperty("trid")] public List<UInt32> TransactionId { get; set; }

        [JsonProperty("pid")] public string ApiId { get; set; }

        [JsonProperty("rid")] public string ApiInstanceId { get; set; }

        [JsonProperty("uet")] public long UnixTransactionExpiryTime { get; set; }

        [JsonProperty(PropertyName = "body")] public Body Bd { get; set; }

        [JsonIgnore] public string[] DeviceIds { get; set; }

        public static Input Deserialize(string json,  bool wrapResourceNumbersWithQuotes = false)
        {
            Input input = JsonConvert.DeserializeObject<Input>(json);
            // The resource is checked first because WrapResourceNumbersWithQuotes walks it without
            // a null check. Input itself is null when the JSON text is the literal null.
            if (wrapResourceNumbersWithQuotes)
            {
                if (input?.GetResource() != null)
                {
                    WrapResourceNumbersWithQuotes(input);
                }
            }

            return input;
        }

        /// <summary>
        /// The leaves are collected with ToList before any replacement, because replacing tokens
        /// while the lazy walk is running would change the tree it is reading. Example:
        /// {"t":21,"n":[1,"x"]} becomes {"t":"21","n":["1","x"]}. A resource that is itself a
        /// single number has no children and is left unchanged.
        /// </summary>
        private static void WrapResourceNumbersWithQuotes(Input input)
        {
            GetAllLeafValuesIterative(input.GetResource())
                .Where(t => t.Type == JTokenType.Integer || t.Type == JTokenType.Float)
                .ToList().ForEach(n =>
                {
                    n.Replace(n.ToString());
                });
        }

        /// <summary>
        /// Depth-first walk with an explicit stack instead of recursion. It starts from the
        /// children of obj, so obj itself is never yielded. A token without values counts as a
        /// leaf: a plain value, or an empty object or array, and the caller's type filter drops the
        /// latter two.
        /// </summary>
        private static IEnumerable<JToken> GetAllLeafValuesIterative(JToken obj)
        {
            var toSearch = new Stack<JToken>(obj.Children());

            while (toSearch.Count > 0)
            {
                var inspected = toSearch.Pop();
                if (!inspected.HasValues)
                    yield return inspected;

                foreach (var child in inspected)
                    toSearch.Push(child);
            }
        }

        /// <summary>
        /// Example: TransactionId [7,9], DeviceId "d1,d2", MessageId "m" and null API ids give
        /// "Input trid:7, ... mid:m did:d1, ... pid: rid:".
        /// </summary>
        public override string ToString()
        {
            const string number = "Input";

            string trid = SummarizeTransactionIds();
            string did = SummarizeDeviceIds();

            return $"{number} trid:{trid} mid:{MessageId} did:{did} pid:{ApiId} rid:{ApiInstanceId}";
        }

        private string SummarizeTransactionIds()
        {
            if (TransactionId == null || TransactionId.Count == 0)
            {
                return "<none>";
            }

            UInt32 first = TransactionId[0];

            if (TransactionId.Count == 1)
            {
                return first.ToString();
            }
            else
            {
                return $"{first}, ...";
            }
        }

        /// <summary>
        /// DeviceId may hold a comma-separated list, and only the text before the first comma is
        /// shown.
        /// </summary>
        private string SummarizeDeviceIds()
        {
            if (string.IsNullOrWhiteSpace(DeviceId))
            {
                return "<none>";
            }

            int comma = DeviceId.IndexOf(',');

            if (comma != -1)
            {
                return $"{DeviceId.Substring(0, comma)}, ...";
            }
            else
            {
                return DeviceId;
            }
        }

        #region Whole Token Manipulation

        /// <summary>
        /// Creates the body when it is missing; a null devices argument clears the existing
        /// devices.
        /// </summary>
        public void SetNewDevices(JToken devices)
        {
            if (Bd == null)
            {
                Bd = new Body();
            }

            Bd.Devices = devices;
        }

        /// <summary>
        /// Dotted keys act as a simple path. The first segment picks an entry from the extra data,
        /// and SelectToken applies each further segment in turn. Example: "cfg.mode" reads
        /// AdditionalData["cfg"] and then SelectToken("mode"). A missing entry or segment yields
        /// null.
        /// </summary>
        public JToken GetToken(string key)
        {
            if (Bd?.AdditionalData == null)
            {
                return null;
            }

            // json path support kind of
            string[] tem = key.Split('.');
            if (tem.Any())
            {
                key = tem[0];
            }

            // TryGetValue leaves val null when the key is absent, and the rest of the method
            // passes that null through.
            Bd.AdditionalData.TryGetValue(key, out var val);
            if (!tem.Any() || tem.Length < 2)
            {
                return val;
            }

            // The ?. operator stops the walk once a segment has come back null.
            foreach (var t in tem.Skip(1))
            {
                val = val?.SelectToken(t);
            }

            return val ?? null;
        }

        #endregion Whole Token Manipulation

        public void SetResource(JToken res)
        {
            if (res == null)
            {
                return;
            }

            if (Bd == null)
            {
                Bd = new Body();
            }

            Bd.Resource = res;
        }

        /// <summary>
        /// An empty key or value is rejected with false. Every other case returns true, including
        /// unknown keys, which are stored in the body's extra data.
        /// </summary>
        public bool SetToken(string key, string value)
        {
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(key))
            {
                return false;
            }

            // Only text wrapped in matching braces or brackets is parsed as JSON. Anything else,
            // such as "42" or "true", is kept as a JSON string. Text that passes this check but is
            // not valid JSON makes JToken.Parse throw.
            bool isjson = (value.StartsWith("{") && value.EndsWith("}")) || (value.StartsWith("[") && value.EndsWith("]"));

            switch (key)
            {
                case "DeviceId":
                    DeviceId = value;
                    return true;
                case "ApiId":
                    ApiId = value;
                    return true;
                case "ApiInstanceId":
                    ApiInstanceId = value;
                    return true;
                case "DeviceType":
                    DeviceType = value;
                    return true;
                case "MessageId":
                    MessageId = value;
                    return true;
                case "TransactionId":
                    // Replaces the whole list with a single id. Convert.ToUInt32 throws on text
                    // that is not a number in range, such as "-1" or "abc".
                    TransactionId = new List<UInt32> { Convert.ToUInt32(value) };
                    return true;

                case "Resource":
                    SetResource(isjson ? JToken.Parse(value) : value);
                    return true;

                default:
                    AddToken(key, isjson ? JToken.Parse(value) : value);
                    return true;
            }
        }

        public JToken GetResource()
        {
            return Bd?.Resource;
        }

        public IDictionary<string, JToken> GetAdditionalData()
        {
            return Bd?.AdditionalData;
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this, Formatting.None, jsonSerializerSettingsNullIgnore);
        }

        /// <summary>
        /// Header names come back as string tokens and "Resource" returns the body resource. Any
        /// other name falls through to GetToken, so dotted paths work here too.
        /// </summary>
        public JToken GetJsonToken(string name)
        {
            JToken returnToken;
            switch (name)
            {
                case "DeviceId":
                    returnToken = DeviceId;
                    break;
                case "ApiId":
                    returnToken = ApiId;
                    break;
                case "ApiInstanceId":
                    returnToken = ApiInstanceId;
                    break;
                case "Resource":
                    returnToken = GetResource();
                    break;
                case "DeviceType":
                    returnToken = DeviceType;
                    break;
                case "MessageId":
                    returnToken = MessageId;
                    break;
                case "TransactionId":
                    // The whole list is returned as a JSON array, for example [7,9].
                    returnToken = JToken.FromObject(TransactionId);
                    break;
                default:
                    returnToken = GetToken(name);
                    break;
            }

            return returnToken;
        }

        #region private methods

        /// <summary>
        /// A null value or empty key is ignored. Writing to an existing key overwrites it, so the
        /// last value wins.
        /// </summary>
        private void AddToken(string key, JToken value)
        {
            if (string.IsNullOrEmpty(key) || value == null)
            {
                return;
            }

            if (Bd == null)
            {
                Bd = new Body();
            }

            if (Bd.AdditionalData == null)
            {
                Bd.AdditionalData = new ConcurrentDictionary<string, JToken>();
            }

            Bd.AdditionalData[key] = value;
        }

        #endregion private methods
    }
}

/*
 * Holds initialization data as a string-keyed bag of JSON nodes, which round-trips through JSON as
 * a single Contents object. Values go in through AddOrUpdateItem, which converts them to nodes.
 * They come out through the typed getters, which deserialize the node on every read with the
 * shared options. A list item may also hold strings that are each JSON documents of their own.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Dratavo.Connect.Common.Json;

namespace Dratavo.Connect.Protocols.Utilities.PACommon
{
    public class InitializeProtocolMessage
    {
        private static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;

        [JsonPropertyName("Contents")]
        [JsonInclude]
        public Dictionary<string, JsonNode> Contents { get; private set; } = new Dictionary<string, JsonNode>();

        public bool TryGetItemAs<TValue>(string key, out TValue value)
        {
            value = default;

            if (!Contents.TryGetValue(key, out var jsonNode))
            {
                return false;
            }

            value = jsonNode.Deserialize<TValue>(JsonSerializerOptions);

            // A present key whose value deserializes to null still gives false. A value type is
            // never null, so an int item holding 0 gives true.
            return value != null;
        }

        public TValue GetItemAs<TValue>(string key)
        {
            TryGetItemAs(key, out TValue value);
            return value;
        }

        public List<TValue> GetAndDeserializeListOfSerializedItemsAs<TValue>(string key)
        {
            if (!TryGetItemAs<List<string>>(key, out var serializedListItems))
            {
                return null;
            }

            if (serializedListItems == null)
            {
                return null;
            }

            // Each element is a string holding its own JSON, which is parsed separately into
            // TValue.
            return serializedListItems.Select(v => JsonSerializer.Deserialize<TValue>(v, JsonSerializerOptions)).ToList();
        }

        public void AddOrUpdateItem(string key, object value)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return;
            }

            // An existing JsonNode is stored as it is, and any other value is converted to a node
            // first. An existing key is overwritten.
            Contents[key] = value as JsonNode ?? JsonSerializer.SerializeToNode(value, JsonSerializerOptions);
        }

        public string Serialize()
        {
            return JsonSerializer.Serialize(this, JsonSerializerOptions);
        }

        public override string ToString()
        {
            return "InitializeProtocolMessage contains: " + string.Join(", ", Contents.Keys);
        }
    }
}

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.IoT.Protocols.Utilities.PACommon
{
    /// <summary>
    /// Holds arbitrary keyed JSON values, so differently typed items can travel in one message and
    /// be converted only when read.
    /// </summary>
    public class InitializeProtocolMessage
    {
        /// <summary>
        /// Private, but the JsonProperty attribute still makes Json.NET write and read it as
        /// "Contents".
        /// </summary>
        [JsonProperty("Contents")]
        private Dictionary<string, JToken> Contents { get; } = new Dictionary<string, JToken>();

        /// <summary>
        /// Attempts to convert contents to target object type
        /// </summary>
        /// <typeparam name="TValue">Target type</typeparam>
        /// <param name="key">Key identifying contents</param>
        /// <param name="value">Output object for successful conversion, null otherwise</param>
        /// <returns>True if successfully converted target value, false otherwise</returns>
        public bool TryGetItemAs<TValue>(string key, out TValue value)
        {
            value = default;
            if (!Contents.TryGetValue(key, out var token))
            {
                return false;
            }

            // Conversion failures from ToObject propagate as exceptions; they are not turned into
            // a false result.
            value = token.ToObject<TValue>();
            // A key holding a JSON null counts as absent. For a value type such as int,
            // default(int) is never null, so this returns true even when the value is 0.
            return value != null;
        }

        public TValue GetItemAs<TValue>(string key)
        {
            // The success flag is dropped, so a missing key and a null stored value both come back
            // as default(TValue).
            TryGetItemAs<TValue>(key, out var value);
            return value;
        }

        /// <summary>
        /// Tries to retrieve contents list, deserializes items from string, enumerates and adds values to an output list
        /// </summary>
        /// <remarks>
        /// This method allows lists objects that Newtonsoft fails to properly deserialize into their in-memory state. 
        /// By serializing each object in the list separately from its parent's object (when sending to the TE),
        /// we prevent the parent object from encapsulating the requested type objects. 
        /// </remarks>
        /// <typeparam name="TValue">Type of object in the list</typeparam>
        /// <param name="key">Key of list item</param>
        /// <returns>List of objects from serialized strings, null otherwise</returns>
        public List<TValue> GetAndDeserializeListOfSerializedItemsAs<TValue>(string key)
        {
            // Expects the item to be a list of JSON strings, each holding one separately
            // serialized object.
            if (!TryGetItemAs<List<string>>(key, out var serializedItemList)) return null;
            if (serializedItemList == null) return null;

            // retrieve objects: deserialize and convert
            var itemList = serializedItemList.Select(JsonConvert.DeserializeObject<TValue>);
            if (itemList == null) return null;

            // convert the enumerable of objects into a list
            return itemList.ToList();
        }

        public void AddOrUpdateItem(string key, object value)
        {
            if (string.IsNullOrWhiteSpace(key)) return;

            // A value that is already a JToken is stored as is; anything else is converted first.
            // A null value makes FromObject throw. The same key overwrites the previous entry.
            Contents[key] = (value as JToken) ?? JToken.FromObject(value);
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public override string ToString()
        {
            // Lists keys only, so values, which may be large, are kept out of logs.
            return $"{nameof(InitializeProtocolMessage)} contains: {string.Join(", ", Contents.Keys)}";
        }
    }
}

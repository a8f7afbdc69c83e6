/*
 * Reads and writes JSON values addressed by slash-separated paths, and strips empty members from
 * JSON trees. Every path segment except the last must name a nested object, and the last must name
 * a value node. RemoveEmptyChildren returns a new tree built from deep clones and leaves its input
 * unchanged.
 */
using System.Reflection;
using System.Text.Json.Nodes;
using Serilog;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.Logging;

namespace Dratavo.IoT.TransactionEngine.Transactions
{
    public static class JsonHelper
    {
        private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Path "a/b" on {"a":{"b":5}} walks into a and finds 5, which is not a string, so value is
        /// its JSON text 5; on {"a":{"b":"x"}} value is x, without quotes. A missing or non-object
        /// segment, or a last member holding an object, array or null, returns false with value
        /// null.
        /// </summary>
        public static bool TryGetTokenValue(string path, JsonObject token, out string value)
        {
            value = null;
            if (string.IsNullOrEmpty(path))
            {
                Log.Error("Invalid path");
                return false;
            }

            var splits = path.Split('/');

            for (var i = 0; i < splits.Length - 1; i++)
            {
                token = token?[splits[i]] as JsonObject;
                if (token == null)
                {
                    Log.Error("Failed to find token id:{Split} in path:{Path}", splits[i], path);
                    return false;
                }
            }

            if (token[splits[^1]] is not JsonValue values)
            {
                Log.Error("Failed to find token id:{Split} in path:{Path}", splits[^1], path);
                return false;
            }

            value = values.TryGetValue<string>(out var text) ? text : values.ToJsonString();
            return true;
        }

        /// <summary>
        /// Uses the same walk as TryGetTokenValue but only replaces an existing value node. A
        /// missing last member, or one holding an object, array or null, is not created, and false
        /// is returned. The new value is always stored as a JSON string, so writing 5 over a number
        /// leaves the text "5".
        /// </summary>
        public static bool TryAssignTokenValue(string path, JsonObject token, string value)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            var splits = path.Split('/');

            for (var i = 0; i < splits.Length - 1; i++)
            {
                token = token?[splits[i]] as JsonObject;
                if (token == null)
                {
                    Log.Warning("Failed to find token id:{Split} in path:{Path}", splits[i], path);
                    return false;
                }
            }

            if (token[splits[^1]] is not JsonValue)
            {
                Log.Warning("Failed to find token id:{Split} in path:{Path}", splits[^1], path);
                return false;
            }

            token[splits[^1]] = JsonValue.Create(value);
            return true;
        }

        /// <summary>
        /// {"a":null,"b":[],"c":{"d":{}},"e":1} becomes {"e":1}: a is null, b is empty, and c
        /// becomes empty once its empty child d is dropped. Arrays are filtered the same way, and
        /// any other node is returned as it is.
        /// </summary>
        public static JsonNode RemoveEmptyChildren(JsonNode token)
        {
            if (token is JsonObject tokenAsObject)
            {
                var jsonObject = new JsonObject();
                foreach (var (key, value) in tokenAsObject)
                {
                    var child = value?.DeepClone();
                    if (!child.IsNull())
                    {
                        child = RemoveEmptyChildren(child);
                    }

                    if (!IsEmpty(child))
                    {
                        jsonObject.Add(key, child);
                    }
                }

                return jsonObject;
            }

            if (token is JsonArray)
            {
                var jsonArray = new JsonArray();
                foreach (var clone in token.GetChildren().Select(child => child.DeepClone()))
                {
                    var deepClone = clone;
                    if (!deepClone.IsNull())
                    {
                        deepClone = RemoveEmptyChildren(deepClone);
                    }

                    if (!IsEmpty(deepClone))
                    {
                        jsonArray.Add(deepClone);
                    }
                }

                return jsonArray;
            }

            return token;
        }

        private static bool IsEmpty(JsonNode token)
        {
            return token.IsNull() ||
                   token is JsonArray jsonArray && jsonArray.IsNullOrEmpty() ||
                   token is JsonObject jsonObject && jsonObject.Count() == 0;
        }
    }
}

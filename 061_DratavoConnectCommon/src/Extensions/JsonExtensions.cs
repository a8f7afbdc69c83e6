using System.Text.Json;
using System.Text.Json.Nodes;
using Dratavo.Connect.Common.Json;
using BlushingPenguin.JsonPath;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Common.Extensions
{
    /// <summary>
    /// Extensions for JsonNode (analogous to JToken)
    /// </summary>
    public static class JsonExtensions
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(typeof(JsonExtensions));
        private static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;

        private const string JsonPathSymbol = ".";                                      // This will be the Path Symbol to be used for splitting and searching value

        /// <summary>
        ///     Determines whether the JSON value is a number and attempts to retrieve it as a `double`.
        /// </summary>
        /// <param name="value">The JSON value to check.</param>
        /// <param name="number">When this method returns, contains the number as a `double` if the value is a number; otherwise, 0.</param>
        /// <returns>
        ///     <c>true</c> if the value is a number that can be converted to `double`; otherwise, <c>false</c>.
        /// </returns>
        public static bool TryGetNumber(this JsonValue value, out double number)
        {
            var result = value.GetNumber();
            if (result.HasValue)
            {
                number = result.Value;
                return true;
            }

            number = 0;
            return false;
        }

        /// <summary>
        ///     Tries to get the numeric value regardless of type 
        /// </summary>
        /// <param name="value">The JSON value to check.</param>
        /// <returns>System.Nullable`1.
        /// A Nullable struct representing the number.
        /// The response corresponds to attempt to convert it to a double-precision floating-point number.</returns>
        public static double? GetNumber(this JsonValue value)
        {
            // A value parsed from JSON text wraps a JsonElement; any non-number kind (string,
            // bool, null) yields null rather than being coerced.
            if (value.TryGetValue(out JsonElement jsonElement))
            {
                if (jsonElement.ValueKind != JsonValueKind.Number)
                {
                    return null;
                }

                return jsonElement.GetDouble();
            }

            // Integer types are tried before float and double so whole-number values keep their
            // exact long form before widening to double.
            if (value.GetInteger() is { } integerValue)
            {
                return integerValue;
            }

            if (value.TryGetValue(out float floatNumber))
            {
                return floatNumber;
            }

            if (value.TryGetValue(out double doubleNumber))
            {
                return doubleNumber;
            }

            if (value.TryGetValue(out decimal decimalNumber))
            {
                return (double)decimalNumber;
            }

            return null;
        }

        /// <summary>
        ///     Tries to get the integer value regardless of type
        /// </summary>
        /// <param name="value">The JSON value to check.</param>
        /// <returns>System.Nullable`1.
        /// A Nullable struct representing the integer.
        /// The response corresponds to attempt to convert it to an integer.</returns>
        public static long? GetInteger(this JsonValue value)
        {
            if (value.TryGetValue(out JsonElement jsonElement))
            {
                if (jsonElement.ValueKind != JsonValueKind.Number)
                {
                    return null;
                }

                // GetDecimal keeps full precision, so 3.0 passes the whole-number check and
                // becomes 3, while 3.5 returns null; a number beyond decimal's range throws here.
                var decimalNumber = jsonElement.GetDecimal();
                if (decimalNumber == Math.Floor(decimalNumber))
                {
                    return (long)decimalNumber;
                }

                return null;
            }

            if (value.TryGetValue(out byte byteNumber))
            {
                return byteNumber;
            }

            if (value.TryGetValue(out short shortNumber))
            {
                return shortNumber;
            }

            if (value.TryGetValue(out ushort ushortNumber))
            {
                return ushortNumber;
            }

            if (value.TryGetValue(out int intNumber))
            {
                return intNumber;
            }

            if (value.TryGetValue(out uint uintNumber))
            {
                return uintNumber;
            }

            if (value.TryGetValue(out long longNumber))
            {
                return longNumber;
            }

            // A ulong above long.MaxValue wraps to a negative value in this cast.
            if (value.TryGetValue(out ulong ulongNumber))
            {
                return (long)ulongNumber;
            }

            return null;
        }

        /// <summary>
        /// Retrieves a property value from a JSON node based on a property key.
        /// </summary>
        /// <param name="jn">The JSON node to retrieve the property value from</param>
        /// <param name="propertyKey">The key of the property to retrieve</param>
        /// <param name="jsonNode">The JSON node representing the property value (if found)</param>
        /// <returns>True if the property is found; otherwise false</returns>
        public static bool TryGetPropertyValue(this JsonNode jn, string propertyKey, out JsonNode jsonNode)
        {
            jsonNode = null;
            // Non-object nodes, including arrays and values, always report false with a null out
            // value.
            return jn is JsonObject jo && jo.TryGetPropertyValue(propertyKey, out jsonNode);
        }

        /// <summary>
        /// Retrieves a property value from a JSON node based on a property key.
        /// </summary>
        /// <param name="jn">The JSON node to retrieve the property value from</param>
        /// <param name="propertyKey">The key of the property to retrieve</param>
        /// <returns>The JSON node representing the property value (if found); otherwise null</returns>
        public static JsonNode GetPropertyValue(this JsonNode jn, string propertyKey)
        {
            JsonNode jsonNode = null;
            if (jn is JsonObject jo)
            {
                jo.TryGetPropertyValue(propertyKey, out jsonNode);
            }
            return jsonNode;
        }

        /// <summary>
        /// Retrieves the value of a property inside a JsonNode based on a given path.
        /// </summary>
        /// <param name="element">The JsonNode to retrieve the property value from.</param>
        /// <param name="path">The path to the property, using dot notation (e.g. "property1.property2").</param>
        /// <returns>
        /// The JsonNode representing the value of the property, or null if the property is not found.
        /// </returns>
        public static JsonNode GetPropertyValueByPath(this JsonNode element, string path)
        {
            // Each dot-separated segment must name an object property; an array or value met
            // before the last segment ends the walk with null.
            var segments = path.Split('.');

            foreach (var segment in segments)
            {
                if (!element.TryGetPropertyValue(segment, out var childElement))
                {
                    return null;
                }

                element = childElement;
            }

            return element;
        }

        /// <summary>
        /// Retrieves the value of a JSON node and deserializes it into the specified type.
        /// </summary>
        /// <param name="jn">The JSON node to retrieve the value from</param>
        /// <typeparam name="T">The type to deserialize the value into</typeparam>
        /// <param name="options"></param>
        /// <returns>The deserialized value of type T, or default(T) if the input is null or an error occurs during deserialization</returns>
        /// <exception cref="System.Text.Json.JsonException">Thrown when the JSON node cannot be deserialized into the specified type</exception>
        public static T GetValueOrDefault<T>(this JsonNode jn, JsonSerializerOptions options = null)
        {
            if (jn == null)
            {
                return default;
            }
            if (jn is JsonValue jnv)
            {
                // A JsonValue that does not hold a T returns default rather than throwing; only
                // objects and arrays go through the serializer.
                if (!jnv.TryGetValue(out T value))
                {
                    return default;
                }
                return value;
            }
            return jn.Deserialize<T>(options);
        }

        /// <summary>
        /// Retrieves the value of a property in a JSON node and deserializes it into the specified type.
        /// </summary>
        /// <param name="jn">The JSON node to retrieve the value from</param>
        /// <param name="propertyKey">The key of the property to retrieve</param>
        /// <typeparam name="T">The type to deserialize the value into</typeparam>
        /// <param name="options">Custom Json Serialization options to use (optional). If null, use default options</param>
        /// <returns>The deserialized value of type T, or default(T) if the input is null or does not contain the key or the propertyKey is null or an error occurs during deserialization</returns>
        /// <exception cref="System.Text.Json.JsonException">Thrown when the property value cannot be deserialized into the specified type</exception>
        public static T GetValueOrDefault<T>(this JsonNode jn, string propertyKey, JsonSerializerOptions options = null)
        {
            if (jn == null || !jn.TryGetPropertyValue(propertyKey, out var propertyNode) || propertyNode == null)
            {
                return default;
            }

            if (propertyNode is JsonValue propertyValue)
            {
                if (!propertyValue.TryGetValue(out T value))
                {
                    return default;
                }
                return value;
            }

            return propertyNode.Deserialize<T>(options);
        }

        /// <summary>
        /// Retrieve item as JSONValue based on path from <paramref name="rootNode"/>
        /// </summary>
        /// <param name="rootNode">The root node from which to find <see cref="JsonValue"/></param>
        /// <param name="path">JSON path</param>
        /// <returns>
        /// Returns new <see cref="JsonValue"/> containing empty string, 
        /// else if path is invalid returns null
        /// </returns>
        public static JsonValue GetOrCreateJsonValueFromPath(this JsonNode rootNode, string path)
        {
            // An existing non-value node at the path is logged and gives null, so containers are
            // never overwritten by this method.
            var existingValue = rootNode.SelectToken(path);

            if (existingValue != null)
            {
                if (existingValue is JsonValue value)
                {
                    return value;
                }
                Log.Warn($"Existing json node at path {path} is not a JsonValue");
                return null;
            }

            // Creation is only possible under an object root; an array or value root returns null.
            if (rootNode is JsonObject jo)
            {
                return jo.CreateJsonValueFromPath(path);
            }
            return null;
        }

        /// <summary>
        /// Checks if a <see cref="JsonNode"/> is null.
        /// </summary>
        /// <param name="jn">The JSON Node to check for if it's null.</param>
        /// <returns>True if the JSON Node is null or is a JsonValue containing a JSON value of JsonValueKind of Null; otherwise False.</returns>
        public static bool IsNull(this JsonNode jn)
        {

            // A node built from parsed JSON null holds a JsonElement of kind Null, so both a C#
            // null and that case count as null.
            return jn is null || jn is JsonValue jv && jv.TryGetValue(out JsonElement element) && element.ValueKind is JsonValueKind.Null;
        }

        /// <summary>
        /// Parses the text as JSON; invalid JSON gives a failed result carrying the parse exception
        /// instead of throwing.
        /// </summary>
        public static Result<JsonNode> TryParseNode(this string json)
        {
            try
            {
                return Result<JsonNode>.Success(JsonNode.Parse(json));
            }
            catch (JsonException e)
            {
                return Result<JsonNode>.Failure(e);
            }
        }

        /// <summary>
        /// Method to find all JsonNodeValue and its parent containing in given <see cref="JsonValue"/>
        /// </summary>
        /// <param name="obj">The <see cref="JsonNode"/> to get JSON VALUES from.</param>
        /// <returns>The all Json values and its <see cref="JsonNode"/> Parents.</returns>
        public static IEnumerable<JsonValueEntry> GetAllValues(this JsonNode obj)
        {
            if (obj is null)
            {
                yield break;
            }
            if (obj is JsonValue value)
            {
                yield return new JsonValueEntry(value, null);
                yield break;
            }

            // An explicit stack replaces recursion so deep trees cannot overflow the call stack;
            // children come out in stack order, not document order.
            Stack<JsonNode> toSearch = new();

            toSearch.Push(obj);

            while (toSearch.Count > 0)
            {
                JsonNode node = toSearch.Pop();
                if (node is JsonArray ja)
                {
                    for (int i = 0; i < ja.Count; i++)
                    {
                        var child = ja[i];
                        if (child is null)
                        {
                            // Null children are still reported, with their parent and slot, so
                            // callers can tell an explicit JSON null from an absent key.
                            yield return new JsonValueEntry(null, ja, ArrayIndex: i);
                        }
                        else if (child is not JsonValue childValue)
                        {
                            toSearch.Push(child);
                        }
                        else
                        {
                            yield return new JsonValueEntry(childValue, ja, ArrayIndex: i);
                        }
                    }
                }
                else if (node is JsonObject jo)
                {
                    // The properties are copied first so the caller may edit the object while
                    // enumerating the results without invalidating the iteration.
                    foreach (var pair in jo.ToList())
                    {
                        if (pair.Value is null)
                        {
                            yield return new JsonValueEntry(null, jo, PropertyName: pair.Key);
                        }
                        else if (pair.Value is not JsonValue propertyValue)
                        {
                            toSearch.Push(pair.Value);
                        }
                        else
                        {
                            yield return new JsonValueEntry(propertyValue, jo, PropertyName: pair.Key);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get all children nodes based on parent node.
        /// </summary>
        /// <param name="parent">The <see cref="JsonNode"/> to get parent.</param>
        public static IEnumerable<JsonNode> GetChildren(this JsonNode parent)
        {
            if (parent is null)
            {
                return null;
            }

            if (parent is JsonArray ja)
            {
                return ja;
            }

            if (parent is JsonObject jo)
            {
                // Property names are dropped; only the values are returned, and null values are
                // included.
                return jo.Select(x => x.Value);
            }

            return null;
        }

        /// <summary>
        /// Removes a <see cref="JsonNode"/> from its parent.
        /// </summary>
        /// <param name="child">The node to remove from its parent.</param>
        public static void Remove(this JsonNode child)
        {
            if (child is null)
            {
                return;
            }

            JsonNode parent = child.Parent;
            if (parent is JsonArray jsonArray)
            {
                // JsonArray.Remove matches the first element equal to the child, which for a node
                // is its own reference.
                jsonArray.Remove(child);
            }
            else if (parent is JsonObject jsonObject)
            {
                string? propertyName = jsonObject.GetPropertyNameFromChildNode(child);
                if (propertyName is not null)
                {
                    jsonObject.Remove(propertyName);
                }
            }
        }

        /// <summary>
        /// Evaluates a sub-expression and returns a list with elements matching the expression.
        /// </summary>
        /// <param name="node">The <see cref="JsonNode"/> to evaluate the given expression.</param>
        /// <param name="expression">The sub-expression to evaluate.</param>
        public static List<JsonNode> GetMatchingTokens(this JsonNode node, string expression)
        {
            return node.SelectTokens(expression)
                    .Where(jt => !jt.IsNull())
                    .ToList();
        }

        // Helper method to get the property name of the child within a JsonObject.
        private static string? GetPropertyNameFromChildNode(this JsonObject jo, JsonNode child)
        {
            foreach (var kvp in jo)
            {
                if (ReferenceEquals(kvp.Value, child))
                {
                    return kvp.Key;
                }
            }
            return null;
        }

        /// <summary>
        /// Merges the specified <paramref name="node"/> into the current JsonObject.
        /// </summary>
        /// <param name="jo">The JsonObject to merge into.</param>
        /// <param name="node">The JsonObject to merge from.</param>
        public static void Merge(this JsonObject jo, JsonObject node)
        {
            if (jo == null)
            {
                return;
            }

            if (node == null)
            {
                return;
            }

            foreach (var childNode in node)
            {
                // Add throws on a key already present in the target; each child is copied so the
                // source keeps its own nodes.
                jo.Add(childNode.Key, childNode.Value?.DeepClone());
            }
        }

        /// <summary>
        /// Replaces the current JsonNode with a new JsonNode.
        /// </summary>
        /// <param name="child">The child JsonNode to be replaced.</param>
        /// <param name="node">The new JsonNode to replace the current JsonNode.</param>
        public static void Replace(this JsonNode child, JsonNode node)
        {
            if (child is null || node is null)
            {
                return;
            }

            var parent = child.Parent;
            if (parent is JsonArray ja)
            {
                // IndexOf gives -1 if the child is absent, and the indexer then throws.
                var index = ja.IndexOf(child);
                ja[index] = node;
            }

            if (parent is JsonObject jo)
            {
                var matchingProperties = jo
                    .Where(kvp => ReferenceEquals(kvp.Value, child))
                    .Select(kvp => kvp.Key)
                    .ToList();

                foreach (var key in matchingProperties)
                {
                    // Every key holding this same reference is replaced, though a node can
                    // normally have only one parent slot.
                    jo[key] = node;
                }

                // The check runs after the loop, so it only fires when nothing matched and no
                // change was made.
                if (matchingProperties is null || matchingProperties.Count == 0)
                {
                    throw new ArgumentException("The child node was not found in the parent");
                }
            }
        }

        /// <summary>
        /// Creates a deep clone of a JSON node.
        /// This method creates a new JSON node object that is an exact duplicate of the input node,
        /// including all nested objects and arrays.
        /// </summary>
        /// <param name="token">The JSON node to clone.</param>
        /// <returns>A deep clone of the input JSON node.</returns>
        public static JsonNode DeepClone(this JsonNode token)
        {
            if (token == null)
            {
                return null;
            }

            if (token is JsonObject jToken)
            {
                var result = new JsonObject();
                foreach (var keyValueToken in jToken)
                {
                    // Each level recurses, so nesting depth is bounded by the call stack.
                    var clone = keyValueToken.Value.DeepClone();
                    result.Add(keyValueToken.Key, clone);
                }

                return result;
            }

            if (token is JsonArray)
            {
                var result = new JsonArray();
                var arrayJToken = token.GetChildren();
                foreach (var arrayToken in arrayJToken)
                {
                    var clone = arrayToken.DeepClone();
                    result.Add(clone);
                }

                return result;
            }

            // Values round-trip through their JSON text, giving a detached node that wraps a
            // JsonElement rather than the original CLR value.
            return JsonNode.Parse(token.AsValue().ToJsonString()).AsValue();
        }

        /// <summary>
        /// Creates a JSON value object from a JSON path by navigating through the nested objects and creating new JSON nodes if necessary.
        /// </summary>
        /// <param name="rootNode">The root JSON object to navigate</param>
        /// <param name="path">The path to the target JSON value, separated by '.'</param>
        /// <returns>The JSON value object at the specified path, or null if the path is invalid</returns>
        private static JsonValue CreateJsonValueFromPath(this JsonObject rootNode, string path)
        {
            // Empty and whitespace-only segments are dropped, so "a..b" and " a . b " both walk a
            // then b.
            var propertyPathSegments = path.Split(JsonPathSymbol, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

            JsonObject currentNode = rootNode;
            JsonValue jsonValue = null;

            for (int i = 0; i < propertyPathSegments.Length; i++)
            {
                var segment = propertyPathSegments[i];

                // An existing JsonValue at an intermediate segment falls to the else branch, where
                // Add throws because the key already exists.
                if (currentNode[segment] is JsonObject jo)
                {
                    currentNode = jo;
                }
                else if (currentNode[segment] is JsonArray ja)
                {
                    Log.Error($"Existing node {ja.GetPath()} is an array");
                    throw new ArgumentException($"Invalid path: path cannot contain JsonArray");
                }
                else
                {
                    // this is the last element of the path, we need to create the value
                    if (i == propertyPathSegments.Length - 1)
                    {
                        // New leaves start as an empty string, and jsonValue stays null if every
                        // segment already existed as an object.
                        jsonValue = JsonValue.Create(string.Empty);
                        if (currentNode[segment] is null)
                        {
                            currentNode[segment] = jsonValue;
                        }
                        else
                        {
                            currentNode.Add(segment, jsonValue);
                        }
                    }
                    else
                    {
                        // otherwise it needs to contain another json object. If not yet set, create the intermediate element
                        var jO = new JsonObject();
                        if (currentNode[segment] is null)
                        {
                            currentNode[segment] = jO;
                        }
                        else
                        {
                            currentNode.Add(segment, jO);
                        }
                        currentNode = jO;
                    }
                }
            }

            return jsonValue;
        }

        /// <summary>
        /// A value and its parent.
        /// </summary>
        public record struct JsonValueEntry(JsonValue Value, JsonNode Parent,
            string? PropertyName = null, int? ArrayIndex = null)
        {
            /// <summary>
            /// Determines if the parent is a <see cref="JsonObject"/> containing a property
            /// for this <see cref="Value"/>
            /// </summary>
            /// <param name="parentObject"></param>
            /// <returns></returns>
            public bool ParentIsObject(out JsonObject? parentObject)
            {
                parentObject = null;
                // A value entry from an object always carries PropertyName, so the name doubles as
                // the marker for object parents.
                if (this.PropertyName is not null && this.Parent is JsonObject jo)
                {
                    parentObject = jo;
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Determines if the parent is a <see cref="JsonArray"/> containing the
            /// array element of this <see cref="Value"/> 
            /// </summary>
            /// <param name="parentArray"></param>
            /// <returns></returns>
            public bool ParentIsArray(out JsonArray? parentArray)
            {
                parentArray = null;
                if (this.ArrayIndex is not null && this.Parent is JsonArray ja)
                {
                    parentArray = ja;
                    return true;
                }

                return false;
            }
        }
    }
}

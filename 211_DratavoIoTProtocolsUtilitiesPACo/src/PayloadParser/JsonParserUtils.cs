using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using log4net;
using Dratavo.IoT.Protocols.Utilities.PADefinitions;

namespace Dratavo.IoT.Protocols.Utilities.PACommon.PayloadParser
{
    public static class JsonParserUtils
    {
        #region Private Fields

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Internal Properties

        public const string Settings = "Settings";
        public const string Value = "VALUE";
        public const string Property = "PROPERTY";
        public const string Parent = "PARENT";

        #endregion

        #region Methods

        public static JToken GetJsonToken(string data)
        {
            return JToken.Parse(data);
        }

        public static InitializeProtocolMessage DeserializeInitializeProtocolMessage(Input msg)
        {
            return DeserializeInitializeProtocolMessage(msg.GetResource());
        }
        
        /// <summary>
        /// This method assumes the resource contains a InitializeProtocolMessageContentsJson property (which must be a JSON-serialized string) which encodes the initial protocol message configuration, or a prefixed object string
        /// given to use in a JSON help generator.
        /// </summary>
        public static InitializeProtocolMessage DeserializeInitializeProtocolMessage(JToken resource)
        {
            return DeserializePrefixedJsonObjectString<InitializeProtocolMessage>(resource?.SelectToken("InitializeProtocolMessageContentsJson")?.ToString());
        }

        /// <summary>
        /// Handles an JSON-array of JSON-serialized things, or an array or things.  MUST HAVE A JSON ARRAY TO DESERIALIZE ONCE
        /// THE TOP-LEVEL SERIALIZATION PREFIX IS RECOGNIZED AND REMOVED.
        /// </summary>
        public static List<T> DeserializePrefixedJsonArrayString<T>(string prefixedJsonArray, bool arrayElementsAreSerialized)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(prefixedJsonArray))
                {
                    Log.Debug("No JSON array provided to deserialize");
                    // Null, empty or whitespace input returns null rather than an empty list, so
                    // callers must check for null.
                    return null;
                }

                // If "ARRAY:" is absent IndexOf gives -1, and -1 + 6 skips the first five
                // characters of the input. An unprefixed array only parses if it begins with five
                // characters that can be dropped.
                var hashIdx = prefixedJsonArray.IndexOf("ARRAY:", StringComparison.OrdinalIgnoreCase);

                // The prefix match ignores case but takes the first hit only. Anything before the
                // prefix is thrown away along with it.
                var jsonArray = prefixedJsonArray.Substring(hashIdx + "ARRAY:".Length);

                // When elements are serialized, the outer array is read as strings and each string
                // is deserialized on its own into T.
                var result = arrayElementsAreSerialized
                    ? JsonConvert.DeserializeObject<List<string>>(jsonArray)?.Select(JsonConvert.DeserializeObject<T>).ToList()
                    : JsonConvert.DeserializeObject<List<T>>(jsonArray);

                return result;
            }
            catch (Exception e)
            {
                Log.Error("Failed to deserialize JSON array string: " + e.Message);
                // Any parse failure is logged and returns null, so the caller sees the same result
                // as for empty input.
                return null;
            }
        }

        /// <summary>
        /// Handles a regular JSON serialized object, or an object with a prefix given to use in a JSON help generator.
        /// MUST HAVE A JSON OBJECT TO DESERIALIZE ONCE THE TOP-LEVEL SERIALIZATION PREFIX IS RECOGNIZED AND REMOVED.
        /// </summary>
        public static T DeserializePrefixedJsonObjectString<T>(string prefixedJsonObject)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(prefixedJsonObject))
                {
                    Log.Debug("No JSON object provided to deserialize");
                    return default(T);
                }

                // Unlike the array prefix, with no "OBJECT:" the index is -1 and the whole string
                // is parsed as is.
                var hashIdx = prefixedJsonObject.IndexOf("OBJECT:", StringComparison.OrdinalIgnoreCase);

                var jsonObject = hashIdx < 0 ? prefixedJsonObject : prefixedJsonObject.Substring(hashIdx + "OBJECT:".Length);

                var result = JsonConvert.DeserializeObject<T>(jsonObject);

                return result;
            }
            catch (Exception e)
            {
                Log.Error("Failed to deserialize JSON object string: " + e.Message);
                // Failures and empty input both return default(T), which is null for reference
                // types.
                return default(T);
            }
        }

        /// <summary>
        /// Fills "(key)" tokens in the template with values resolved from payloadParams. Missing
        /// values become JSON nulls, and those are then stripped according to payloadHandlingFlag.
        /// A null or empty template gives null, unless the flag forces the cleanup pass, which then
        /// fails to parse and returns its input.
        /// </summary>
        public static string GetPayload(List<IParserDataObject> objects, Dictionary<string, string> payloadParams, string payloadTemplate, PayloadHandlingFlag payloadHandlingFlag, bool isRestComponent, bool ignoreDeviceIdAndTransactionId = false)
        {
            StringBuilder payloadTemplateBuilder = null;
            var isTokenFoundToBeMissingInPayloadParams = false;

            if (!string.IsNullOrEmpty(payloadTemplate))
            {
                payloadTemplateBuilder = new StringBuilder(payloadTemplate);

                if (payloadParams != null && payloadParams.Any())
                {
                    foreach (var item in payloadParams)
                    {
                        // The value is resolved before the deviceId/tid skip, so a skipped key
                        // still runs its lookup and logging.
                        var argumentValue = GetParameter(item.Value, objects, isRestComponent);

                        if (ignoreDeviceIdAndTransactionId && (item.Key.Equals("deviceId") || item.Key.Equals("tid")))
                        {
                            continue;
                        }

                        //If the parameter value is considered missing and missing parameters may be ignored, oblige, by finding associated tokens and turning
                        //them to NULLs.
                        if ((payloadHandlingFlag == PayloadHandlingFlag.IgnoreMissingFields && argumentValue == null) ||
                            (payloadHandlingFlag == PayloadHandlingFlag.IgnoreMissingNullAndEmptyFields && string.IsNullOrEmpty(argumentValue)))
                        {
                            isTokenFoundToBeMissingInPayloadParams = true;

                            //We need to find whether the token has some quotes around it in the template, and fix those to preserve JSON format.
                            payloadTemplateBuilder.Replace("\"'(" + item.Key + ")'\"", "null");     //Looking for the item wrapped in pair of single AND double quotes.
                            // The quoted forms must be replaced before the bare "(key)" form.
                            // Otherwise the bare replacement would leave stray quotes, such as
                            // "\"null\"", around the null.
                            payloadTemplateBuilder.Replace("\"(" + item.Key + ")\"", "null");       //Looking for the item wrapped in double-quotes.
                            payloadTemplateBuilder.Replace("'(" + item.Key + ")'", "null");         //Looking for the item wrapped in single quotes.
                            payloadTemplateBuilder.Replace("(" + item.Key + ")", "null");           //Looking for the item with no quotes.

                            continue;
                        }

                        // A present value is inserted raw without JSON escaping, so string values
                        // rely on quotes already in the template.
                        payloadTemplateBuilder.Replace("(" + item.Key + ")", argumentValue);
                    }
                }
            }

            var payloadText = payloadTemplateBuilder?.ToString();

            //If we encountered any payload parameter tokens that were considered missing, we will need to remove low-level null values depending on the configured payloadHandlingFlag.
            return isTokenFoundToBeMissingInPayloadParams || payloadHandlingFlag == PayloadHandlingFlag.IgnoreMissingNullAndEmptyFields ? RemoveNullOrEmptyValueTokensFromJson(payloadText, payloadHandlingFlag) : payloadText;
        }

        public static IParserDataObject GetDataObject(string name, List<IParserDataObject> objects)
        {
            // The first segment of a dotted name is matched exactly against the runtime type name
            // of each object. The first match wins.
            if (objects == null || !objects.Any() || string.IsNullOrEmpty(name)) return null;

            IParserDataObject parserDataObject = null;
            string dataObjectName = name;
            if (name.Contains('.'))
            {
                dataObjectName = name.Split('.')[0];
            }

            foreach (var obj in objects)
            {
                if (obj.GetType().Name.Equals(dataObjectName))
                {
                    parserDataObject = obj;
                    break;
                }
            }

            return parserDataObject;
        }

        /// <summary>
        /// Resolves one parameter definition. Text in "{...}" is filled from data objects first.
        /// Text without '$' is returned as is. "$BASE64(x)" encodes x. Other text is treated as a
        /// JSON path, optionally prefixed "Object.path::" to pick the source node.
        /// </summary>
        public static string GetParameter(string text, List<IParserDataObject> objects, bool isRestComponent, JToken node = null)
        {
            var expression = text;

            //curly brackets may be found in definitions, where the value is extracted from the plugin factory
            if (text.Contains("{"))
            {
                expression = AssignVariables(text, objects, isRestComponent);

                if (expression == null) { return null; }
            }

            //no $ symbols means it is a normal string and not a json expression.
            if (!text.Contains("$"))
            {
                return expression;
            }

            if (expression.Contains("$BASE64"))
            {
                expression = expression.Replace("$BASE64", string.Empty);

                // Takes the text between the first '(' and ')'. For "$BASE64(ab)" the encoded
                // value is "YWI=" and the result is "YWI=". An expression with no parentheses
                // throws IndexOutOfRange.
                var valueToEncode = expression.Split(new char[] { '(', ')' })[1];

                var encodedValue = Convert.ToBase64String(Encoding.UTF8.GetBytes(valueToEncode));

                return expression.Replace("(" + valueToEncode + ")", encodedValue);
            }

            if (node == null && !objects.Any())
            {
                Log.Error("bad request, no source objects found for expression " + text + ". ");
                return null;
            }

            //node is null so we need to see if one can be assigned (node can already be assigned in the case where the expression references a nested
            //definition, for example when resolving the payload template within the responseTokens definition).
            if (node == null)
            {
                var segments = expression.Split(new[] { "::" }, StringSplitOptions.None);

                // Split always returns at least one element, so this branch never runs. Without
                // "::", segments[0] is the whole expression.
                if (segments.Any() == false)
                {
                    Log.Error("bad request, expression " + text + " is not settings the node to be used");
                    return null;
                }

                //if the expression is in the form protocolness::red.green.*.blue, we are able to narrow down on the correct node to use
                //by traversing the definitions in protocol ness.  "red" will always be the top-level definition to traverse first and will
                //find the appropriate node within the protocol-ness factory.
                node = GetToken(objects, segments[0]);
                expression = expression.Replace(segments[0] + "::", string.Empty);
            }

            if (node != null)
            {
                expression = HandleJsonPathExpression(expression, node);
            }
            else
            {
                Log.Error("Can't find json source for " + expression);
                expression = null;
            }

            return expression;
        }

        /// <summary>
        /// Returns the tokens selected by a "$..." path. A trailing ".VALUE" or ".PROPERTY" is cut
        /// off and handed back in specialHandling for the caller to apply.
        /// </summary>
        public static IEnumerable<JToken> GetTokens(string text, string alternateText, JToken node, out string specialHandling)
        {
            specialHandling = null;
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            //curly brackets are not allowed for a value like $.fields.  These values are always expected to be hard coded.  Curly
            //brackets refer to plugin factory constants, which won't be correct in this context.
            if (text.Contains("{") || !text.Contains("$"))
            {
                Log.Error($"Bad request {text} for responseToken {node}");
                return null;
            }

            var dollarIndex = text.IndexOf("$", StringComparison.Ordinal);
            var expression = text.Substring(dollarIndex);
            string keyword = null;

            if (expression.Contains(Value))
            {
                // Contains looks for "VALUE", but the cut looks for ".VALUE". If the word appears
                // without a leading dot, IndexOf gives -1 and Substring throws.
                keyword = expression.Substring(expression.IndexOf(".VALUE", StringComparison.Ordinal));
            }
            else if (expression.Contains(Property))
            {
                keyword = expression.Substring(expression.IndexOf(".PROPERTY", StringComparison.Ordinal));
            }

            if (keyword != null)
            {
                expression = expression.Replace(keyword, string.Empty);
            }

            specialHandling = keyword;

            //first try the selector, if it returns nothing try using the alternate text.  useful when the collection's xpath/jsonpath 
            //differs from the direct selectors used for individual items in the collection.
            return node.SelectTokens(expression).Any() ? node.SelectTokens(expression) : node.SelectTokens(alternateText);
        }

        /// <summary>
        /// This method extracts text that is inside curly brackets, for example (hello {jsonNode.fields.identity.sn} world).
        /// The string inside the curly brackets is then treated as an expression that should refer to an item in a given object.  For example
        /// jsonNode.fields.identity.sn is an expression and jsonNode should be one of the objects, that the item will be extracted from.  The found
        /// item will then replace the expression inside the brackets, leaving the expression only containing replaced values and text:
        /// 
        /// (hello {jsonNode.fields.identity.sn} world)
        /// 
        /// becomes:
        /// 
        /// (hello 12345 world)
        /// 
        /// </summary>
        private static string AssignVariables(string expression, List<IParserDataObject> objects, bool isRestComponent)
        {
            // Null objects leave the braces untouched. GetParameter then carries on with the
            // unexpanded text.
            if (objects == null) return expression;

            //expression contains curly brackets and therefore contains sections that need to be converted to values.
            if (expression.Contains("{"))
            {
                //Pull out all instances of text within curly brackets, must skip the first item as it will either be empty or contain text before the first instance 
                //of curly brackets
                var bracketExpressions = expression.Split(new[] { '{', '}' }).Skip(1);

                foreach (var property in bracketExpressions)
                {
                    // Each lookup uses the name before a dot as a type name. Segments with no dot
                    // or an unknown type return null and are left in place.
                    var value = GetProperty(objects, property, isRestComponent);

                    if (value != null)
                    {
                        expression = expression.Replace("{" + property + "}", value);
                    }
                    else if (string.IsNullOrEmpty(property) == false)   //empty {} not present probably means the value will be supplied in an alternate method (eg. a maker class).
                    {
                        Log.Debug("Can't get a value of " + property);
                    }
                }
            }

            return expression;
        }

        /// <summary>
        /// Attempts to look up a property (given in path form) by searching for the first IParserDataObject in the specified list that
        /// matches the name of the path's first element or of the path itself.  If a match is found, the path is pared down to lose
        /// the matched path element, only leaving the portion of the path that refers to the given object's properties.
        /// </summary>
        /// <param name="objects">Objects to examine.</param>
        /// <param name="path">Path to property.</param>
        /// <param name="isRestComponent">if set to <c>true</c> [is rest component].</param>
        /// <returns></returns>
        private static string GetProperty(List<IParserDataObject> objects, string path, bool isRestComponent)
        {
            IParserDataObject parserDataObject = null;
            var splitPath = path.Split('.');
            if (!splitPath.Any()) { return null; }
            foreach (var obj in objects)
            {
                if (obj.GetType().Name.Equals(splitPath[0]))
                {
                    parserDataObject = obj;
                    break;
                }
            }

            if (parserDataObject == null) { return null; }

            // Requires a dot after the type name. A bare type name returns null.
            if (splitPath.Length < 2) { return null; }
            var newPath = path.Substring(splitPath[0].Length + 1);

            var jsonProperty = parserDataObject.GetJsonToken(newPath);

            if (isRestComponent == false)
            {
                return jsonProperty?.ToString();
            }

            //we only want to do this rich json to rest-serialization for rest handlers as otherwise we don't know what specific handler
            //will be interested in this payload.
            if (jsonProperty != null && (jsonProperty.Type != JTokenType.Object || jsonProperty.Type != JTokenType.Array))
            {
                return jsonProperty.ToString();
            }

            // The reflection fallback walks CLR property names after the type name, so the path
            // must match C# property names exactly.
            var value = GetPropertyValue(parserDataObject, path);

            var dictionaryValue = value?.ToString();

            return dictionaryValue;
        }

        private static object GetPropertyValue(object instance, string path)
        {
            var paths = path.Split('.');

            var type = instance.GetType();

            //we skip the first path because that will be the dataObject and we already have an instance of that
            foreach (var p in paths.Skip(1))
            {
                var info = type.GetProperty(p);

                if (info != null)
                {
                    // A null intermediate value throws on the next GetValue call, because the loop
                    // does not stop on null.
                    instance = info.GetValue(instance, null);

                    type = info.PropertyType;
                }
                else
                {
                    Log.Error("Properties path is not correct");
                    return null;
                }
            }

            return instance;
        }

        /// <summary>
        /// Replaces the "$..." part of text with the selected value. Optional suffixes change the
        /// result. ".PARENT" moves up the tree. ".PROPERTY" yields the first property name.
        /// ".VALUE" yields the first property value. Any other dotted segment after them is applied
        /// as a further selector.
        /// </summary>
        private static string HandleJsonPathExpression(string text, JToken node)
        {
            if (text.Contains("{"))
            {
                Log.Error("Invalid argument " + text.Substring(text.IndexOf("{", StringComparison.InvariantCulture)));
                return null;
            }

            //if it doesn't contain a $ it isn't related to the jsonNode and no work needs to happen
            if (!text.Contains("$")) return text;


            var dollarIndex = text.IndexOf("$", StringComparison.InvariantCulture);
            var expression = text.Substring(dollarIndex);
            string keyword = null;

            // PARENT is checked first, so a path with both PARENT and VALUE keeps ".PARENT.VALUE"
            // as the suffix and processes both in order.
            if (expression.Contains(Parent))
            {
                keyword = expression.Substring(expression.IndexOf(".PARENT", StringComparison.InvariantCulture));
            }
            else if (expression.Contains(Value))
            {
                keyword = expression.Substring(expression.IndexOf(".VALUE", StringComparison.InvariantCulture));
            }
            else if (expression.Contains(Property))
            {
                keyword = expression.Substring(expression.IndexOf(".PROPERTY", StringComparison.InvariantCulture));
            }

            if (keyword != null)
            {
                expression = expression.Replace(keyword, string.Empty);
            }

            var token = node.SelectToken(expression);

            if (token != null)
            {
                if (keyword != null)
                {
                    string expr = null;

                    // Splitting the suffix on '.' yields an empty first element. SelectToken("")
                    // returns the token itself, so that element does nothing.
                    var tokens = keyword.Split('.');

                    foreach (var tok in tokens)
                    {
                        if (tok.Equals(Parent)) //parent
                        {
                            token = token.Parent;
                        }
                        else if (tok.Equals(Property) && token.Type == JTokenType.Object) //property
                        {
                            var properties = ((JObject)token).Properties();

                            expr = properties.First().Name;

                            if (properties.Count() > 1)
                            {
                                Log.Debug($"multiple property values in {properties} ignored");
                            }

                            break;
                        }
                        //The selectToken method for VALUE keyword will select an appropriate value based on the parent
                        else if (tok.Equals(Value))
                        {
                            // A property token is read through its containing object. The cast
                            // throws unless that is a JObject, and First throws on an empty object.
                            var properties = ((JObject)(token is JProperty ? token.Parent : token)).Properties();

                            expr = properties.First().Value.ToString();

                            if (properties.Count() > 1)
                            {
                                Log.Debug($"multiple property values in {properties} ignored");
                            }

                            break;
                        }
                        else //selector
                        {
                            token = token.SelectToken(tok);
                        }
                    }

                    text = text.Replace(expression, string.Empty);
                    // The path is removed and the suffix is replaced by the result. For
                    // "id=$.a.VALUE" with a = {"x":5}, the text becomes "id=5".
                    text = text.Replace(keyword, expr ?? token.ToString());
                }
                else
                {
                    // Booleans are lowercased because JToken.ToString gives "True"/"False", which
                    // is not valid JSON.
                    text = text.Replace(expression, token.Type == JTokenType.Boolean ? token.ToString().ToLowerInvariant() : token.ToString());
                }
            }
            else
            {
                Log.Error($"Can't process query {expression}");
                return null;
            }

            return text;
        }

        private static JToken GetToken(List<IParserDataObject> objects, string path)
        {

            var splitPath = path.Split('.');
            if (!splitPath.Any()) { return null; }

            // Resolves the data object by the name before the dot and reads the token named by the
            // second segment. Any further segments are ignored.
            return GetDataObject(path, objects)?.GetJsonToken(splitPath[1]);
        }

        //walk through the json, find null value nodes and remove them
        //its easier to  walk this tree without flagging the framework for an update, which could lead to issues
        //so rip and replace
        //https://stackoverflow.com/questions/1447716/remove-null-properties-from-a-json-file-where-this-file-gets-loaded-into-a-net-j
        private static string RemoveNullOrEmptyValueTokensFromJson(string json, PayloadHandlingFlag payloadHandlingFlag)
        {
            try
            {
                // Load the json string into a JToken
                var token = JToken.Parse(json);

                // Loop through the descendants (child tokens) of the specified type to find all objects with no value (i.e. empty properties)
                // adding them to a list.
                var objectsWithNullValuesToRemove = GetNullOrEmptyValueTokenPathsFromToken(token, payloadHandlingFlag).Select(valueTokenPath => token.SelectToken(valueTokenPath)).ToList();

                foreach (var valueToken in objectsWithNullValuesToRemove)
                {
                    // If we are in danger of orphaning the entire token, indicate to the caller it should use the empty string as the payload.
                    if (valueToken == valueToken.Root)
                    {
                        return string.Empty;
                    }

                    // If the object being removed is an array, we parent token may be an array,
                    // in this case we want to remove the object from the array rather than the array container itself.
                    if (valueToken.Parent.Type == JTokenType.Array)
                    {
                        // An array element is removed on its own. Removing its parent would delete
                        // the whole array.
                        valueToken.Remove();
                    }
                    else
                    {
                        // Remove the associated property (since it has no value)
                        valueToken.Parent.Remove();
                    }
                }

                // The result is compact JSON. Removing members can leave empty objects or arrays,
                // and those are kept.
                return token.ToString(Formatting.None);
            }
            catch (Exception exception)
            {
                Log.Error("Error removing null-value tokens from JSON: " + exception.Message, exception);
            }

            return json;
        }

        /// <summary>
        /// Gets the paths of the tokens which contain no values.
        /// </summary>
        private static IEnumerable<string> GetNullOrEmptyValueTokenPathsFromToken(JToken token, PayloadHandlingFlag payloadHandlingFlag)
        {
            var results = new List<string>();
            if (token.HasValues)
            {
                foreach (var child in token.Children()) results.AddRange(GetNullOrEmptyValueTokenPathsFromToken(child, payloadHandlingFlag));
            }

            if (token is JValue value)
            {
                // Null values always qualify. Empty strings qualify only under
                // IgnoreMissingNullAndEmptyFields. The invariant culture keeps number and date
                // text independent of the host locale.
                if (value.Type == JTokenType.Null || payloadHandlingFlag == PayloadHandlingFlag.IgnoreMissingNullAndEmptyFields && string.IsNullOrEmpty(value.ToString(CultureInfo.InvariantCulture)))
                {
                    results.Add(token.Path);
                }
            }

            return results;
        }

        #endregion
    }
}

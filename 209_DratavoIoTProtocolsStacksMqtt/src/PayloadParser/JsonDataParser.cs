using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using log4net;
using Dratavo.IoT.Protocols.Stacks.Mqtt.Definitions;
using Newtonsoft.Json.Linq;
using System;
using Dratavo.IoT.Protocols.Utilities.PACommon;

namespace Dratavo.IoT.Protocols.Stacks.Mqtt.PayloadParser
{
    /// <summary>
    ///     Message controller
    ///     the data parser takes a message with identified dat spec and formats it
    /// </summary>
    public class JsonDataParser : StructuredDataParser
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private const string Value = "VALUE";
        private const string Property = "PROPERTY";
        private const string Parent = "PARENT";

        /// <summary>
        /// get an object ot type name from a list of objects
        /// </summary>
        /// <param name="name">name of the object type to be retrieve eg "settings", "input" case insensitive</param>
        /// <param name="objects">list of objects, nullable</param>
        /// <returns></returns>
        public static IParserDataObject GetDataObject(string name, List<IParserDataObject> objects)
        {
            if (objects == null || !objects.Any() || string.IsNullOrEmpty(name))
            {
                return null;
            }

            IParserDataObject result = null;
            string test = name;
            if (name.Contains("."))
            {
                test = name.Split('.')[0];
            }

            foreach (var obj in objects)
            {
                // The part before the first dot is compared case-sensitively with the runtime
                // class name, so "Settings.a.b" looks for a class named Settings. The first match
                // wins.
                if (obj.GetType().Name.Equals(test))
                {
                    result = obj;
                    break;
                }
            }

            return result;
        }


        /// <summary>
        /// a json tokenized payload
        /// </summary>
        /// <param name="data">the json structure</param>
        /// <returns>Tokens for the given json payload</returns>
        public override JToken GetJsonToken(string data)
        {
            // Invalid JSON throws from JToken.Parse; nothing is caught here.
            return JToken.Parse(data);
        }

        /// <summary>
        /// A class defining a Device
        /// </summary>
        public class Device
        {
            /// <summary>
            /// constructor
            /// </summary>
            /// <param name="deviceId">device id</param>
            /// <param name="deviceType">device type</param>
            public Device(string deviceId, string deviceType)
            {
                // Values are set only here or by subclasses, and they serialize under the names
                // "id" and "type".
                Id = deviceId;
                Type = deviceType;
            }

            /// <summary>
            /// The device id
            /// </summary>
            [Newtonsoft.Json.JsonProperty("id")]
            public string Id { get; protected set; }

            /// <summary>
            /// The device type
            /// </summary>
            [Newtonsoft.Json.JsonProperty("type")]
            public string Type { get; protected set; }
        }

        /// <summary>
        /// returns the payload for a given objects set and the message definitions for an outgoing message (publish).
        /// </summary>
        /// <param name="objects">a list of objects with settings and input data</param>
        /// <param name="msgDefs">the definition of the payload to be generated</param>
        /// <returns></returns>
        public override string GetPayload(List<IParserDataObject> objects, PublishDefinition msgDefs)
        {
            var builder = default(StringBuilder);
            var shouldRemoveNullOrEmptyTokens = false;
            var payloadHandlingFlag = msgDefs.PayloadHandlingFlag;
            if (!string.IsNullOrEmpty(msgDefs.PayloadTemplate))
            {
                builder = new StringBuilder(msgDefs.PayloadTemplate);
                if (msgDefs.PayloadParams != null && msgDefs.PayloadParams.Any())
                {
                    foreach (var param in msgDefs.PayloadParams)
                    {
                        var paramValue = GetParameter(param.Value, objects);
                        if ((payloadHandlingFlag == PayloadHandlingFlag.IgnoreMissingFields && paramValue == null) ||
                            (payloadHandlingFlag == PayloadHandlingFlag.IgnoreMissingNullAndEmptyFields && string.IsNullOrEmpty(paramValue)))
                        {
                            shouldRemoveNullOrEmptyTokens = true;
                            // Quoted forms are replaced before the bare form so the surrounding
                            // quotes are consumed and the field becomes a JSON null, not the
                            // string "null". With a missing x, {"a":"(x)"} turns into {"a":null}.
                            // Running the bare replace first would leave {"a":"null"}, which the
                            // cleanup does not remove.
                            builder.Replace("\"'(" + param.Key + ")'\"", "null");
                            builder.Replace("\"(" + param.Key + ")\"", "null");
                            builder.Replace("'(" + param.Key + ")'", "null");
                            builder.Replace("(" + param.Key + ")", "null");
                        }
                        else
                        {
                            // Only the bare placeholder is replaced, so quotes written around it
                            // in the template stay and wrap the value.
                            builder.Replace("(" + param.Key + ")", paramValue);
                        }
                    }
                }
            }

            var payloadJsonStr = builder?.ToString();
            // With IgnoreMissingNullAndEmptyFields the cleanup always runs, since the template
            // itself may hold null or empty literals. With IgnoreMissingFields it runs only if
            // some parameter was nulled. A missing template leaves the result null.
            if (!shouldRemoveNullOrEmptyTokens && payloadHandlingFlag != PayloadHandlingFlag.IgnoreMissingNullAndEmptyFields)
            {
                return payloadJsonStr;
            }

            return RemoveNullOrEmptyValueTokensFromJson(payloadJsonStr, msgDefs.PayloadHandlingFlag);
        }

        /// <summary>
        /// deserializes a topic from a template and given parameters
        /// </summary>
        /// <param name="objects">a list to get the parameters from, nullable</param>
        /// <param name="topicTemplate">the topic template </param>
        /// <param name="topicParams">the parameters</param>
        /// <returns></returns>
        public override string GetTopic(List<IParserDataObject> objects, string topicTemplate, Dictionary<string, string> topicParams)
        {
            var builder = new StringBuilder(topicTemplate);
            if (topicParams != null)
            {
                foreach (var entry in topicParams)
                {
                    // A null parameter value removes the placeholder, because
                    // StringBuilder.Replace treats a null replacement as empty.
                    builder.Replace("{" + entry.Key + "}", GetParameter(entry.Value, objects));
                }
            }
            // The host prefix is added after substitution, so every topic gets it when the id is
            // set. Host id "h1" with template "dev/{n}" and n = 42 gives "h1/dev/42".
            var hostId = PAObject.Instance.ConnectInstanceId;
            if (!string.IsNullOrWhiteSpace(hostId))
            {
                builder.Insert(0, hostId + "/");
            }
            return builder.ToString();
        }

        /// <summary>
        /// returns the modified list of objects with ETLparams is occuring together with device id and device type
        /// it can only be called for a notify message- no ETL is supported in case of validateresult 
        /// </summary>
        /// <param name="response">the disk buffer to be getting parsed</param>
        /// <param name="msgDefs">the notifty message defintion / comand defintion as per json</param>
        /// <param name="objects">a list with source and destination data</param>
        /// <param name="assignedObjects">the list of assigned objects, if any</param>
        /// <param name="devices">a json object holding a list of devices, if any devices are returned </param>
        /// <returns>the response state</returns>
        public override ResponseState Parse(string response, NotifyDefinition msgDefs, List<IParserDataObject> objects, out List<IParserDataObject> assignedObjects
            , out JToken devices)
        {
            devices = null;
            assignedObjects = null;
            if (string.IsNullOrEmpty(response))
            {
                return new ResponseState { ErrorMsg = "Empty response", IsError = true };
            }

            JToken jToken;
            try
            {
                // Any parse exception becomes an error state carrying the exception message;
                // nothing is thrown to the caller.
                jToken = JToken.Parse(response);
            }
            catch (Exception ex)
            {
                Log.Error("Not a valid json format " + response);
                return new ResponseState { ErrorMsg = ex.Message, IsError = true };
            }

            Log.Debug($"Start interpreting json for template {msgDefs.ResponseResult?.StateToken} with data {jToken} ");
            var response1 = GetResponseState(new ResponseInterpreter
            {
                Error = msgDefs.ResponseResult?.Error,
                Success = msgDefs.ResponseResult?.Success,
                StateTokenSuccessValue = msgDefs.ResponseResult?.StateTokenSuccessValue,
                StateToken = msgDefs.ResponseResult?.StateToken
            }, jToken);
            Log.Debug($"Is error {(response1?.IsError)}; for {msgDefs.Name}, {msgDefs.ResponseResult?.StateToken} {msgDefs.ResponseResult?.StateTokenSuccessValue}");
            if (response1 == null)
            {
                return new ResponseState { ErrorMsg = "Can't interpret the response", IsError = true };
            }

            if (!response1.IsError)
            {
                assignedObjects = ExtractData(jToken, msgDefs, objects);
            }

            // A configured ETL map that yields no object list marks an otherwise successful reply
            // as failed.
            if (!response1.IsError && (assignedObjects == null && (msgDefs.ETLParams != null)))
            {
                response1.IsError = true;
                response1.ErrorMsg = "Data extraction failed";
            }

            // Devices are extracted only when both the id and type paths are set; a null result
            // turns the reply into an error.
            if (!response1.IsError && !string.IsNullOrEmpty(msgDefs.DeviceIdPath) && !string.IsNullOrEmpty(msgDefs.DeviceTypePath))
            {
                Log.Debug("Device info extraction for " + msgDefs.DeviceIdPath + " and " + msgDefs.DeviceTypePath);
                devices = ExtractDevices(jToken, msgDefs);
                if (devices == null)
                {
                    response1.IsError = true;
                    response1.ErrorMsg = "Device info extraction failed";
                }
            }
            return response1;
        }


        /// <summary>
        /// get a token from a path string settings.XYZ, input.XYZ, where XYZ is the path 
        /// </summary>
        /// <param name="objects">The data objects</param>
        /// <param name="path">The source object together with the json path like settings.a.b.b.name</param>
        /// <returns></returns>
        private JToken GetToken(List<IParserDataObject> objects, string path)
        {
            var s = path.Split('.');
            if (!s.Any())
            {
                return null;
            }
            // Only the segment right after the object name is passed on, so "Settings.a.b" reads
            // the token "a".
            var o = GetDataObject(path, objects);
            return o?.GetJsonToken(s[1]);
        }

        /// <summary>
        /// decodes a text from a template by resolving template parameters and the Json path parameter into one flat string result
        /// </summary>
        /// <param name="text">the string to be generated</param>
        /// <param name="node">the json object tree to give the path</param>
        /// <param name="objects">substitute variables</param>
        /// <returns>a text entry</returns>
        private string GetParameter(string text, List<IParserDataObject> objects, JToken node = null)
        {
            var handleText = text;
            if (text.Contains("{"))
            {
                handleText = AssignVariables(text, objects);

                if (handleText == null)
                {
                    return null;
                }
            }

            // The check uses the original text, so a "$" that only arrives through a substituted
            // variable value is returned as plain text and never run as a query.
            if (!text.Contains("$"))
            {
                return handleText;
            }

            //Handle $BASE64 expression result
            if (handleText.Contains("$BASE64"))
            {
                // The marker is dropped and the text in the first pair of parentheses is encoded
                // as UTF-8 Base64, so "$BASE64(abc)" becomes "YWJj". No JSON query runs on this
                // result.
                handleText = handleText.Replace("$BASE64", string.Empty);

                //Get value inside brackets
                var value = handleText.Split(new char[] { '(', ')' })[1];
                string encodedBytes = Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
                return handleText.Replace("(" + value + ")", encodedBytes);
            }

            //No node is pre-supplied. Fetch source object to parse this parameter/expression text.
            if (node == null && !objects.Any())
            {
                Log.Error("bad request, no source objects found for expression " + text + ". ");
                return null;
            }

            if (node == null)
            {
                // The part before "::" names the source object path and the rest is the query. For
                // example, "Settings.a::$.x" reads $.x from the Settings token "a".
                var nodePathPair = handleText.Split(new[] { "::" }, StringSplitOptions.None);
                if (!nodePathPair.Any())
                {
                    Log.Error("bad request, expression " + text + " is not settings the node to be used");
                    return null;
                }

                node = GetToken(objects, nodePathPair[0]);
                handleText = handleText.Replace(nodePathPair[0] + "::", string.Empty);
            }

            if (node != null)
            {
                handleText = HandleJsonPathExpression(handleText, node);
            }
            else
            {
                Log.Error("Can't find json source for " + handleText);
                handleText = null;
            }

            return handleText;
        }

        /// <summary>
        /// Assign Variables technically only settings supported 
        /// </summary>
        /// <param name="expression">the expression to be used for replacement of all variables</param>
        /// <param name="objects">a list of objects with properties</param>
        /// <returns>a copy of the original modifie with all values</returns>
        private string AssignVariables(string expression, List<IParserDataObject> objects)
        {
            if (objects == null)
            {
                return expression;
            }

            if (expression.Contains("{"))
            {
                // Splitting on both braces yields the placeholder names and the literal text
                // between them, and every segment after the first is tried as a property path. For
                // "a{x}b{y}" that tries "x", "b", "y" and "". Placeholders that do not resolve
                // stay in the text.
                foreach (var match in expression.Split(new char[] { '{', '}' }).Skip(1))
                {
                    var value = GetProperty(objects, match);
                    if (value != null)
                    {
                        expression = expression.Replace("{" + match + "}", value);
                    }
                    else if (!string.IsNullOrEmpty(match))
                    {
                        Log.Debug("Can't get a value of " + match);
                    }
                }
            }

            return expression;
        }

        /// <summary>
        /// merges all elements of an array to once string
        /// </summary>
        /// <param name="token">the variable name</param>
        /// <param name="node">the tree </param>
        /// <returns></returns>
        private string CombineTokens(string token, JToken node)
        {
            var result = node.SelectTokens(token);
            if (result != null)
            {
                var sb = new StringBuilder();
                foreach (var item in result)
                {
                    // Matches are concatenated with no separator, so two string matches "a" and
                    // "b" give "ab". No match gives null, so an error query that matches nothing
                    // lets the success query decide.
                    sb.Append(item);
                }

                if (sb.Length > 0)
                {
                    return sb.ToString();
                }
            }

            return null;
        }

        /// <summary>
        /// extracts json infomration and assigns data to a list of objects
        /// </summary>
        /// <param name="node">The json token for the tree</param>
        /// <param name="msgDefs">the definition for the message</param>
        /// <param name="objects">the list of objects to be manipulated</param>
        /// <returns>an object list, with updated values, nullable</returns>
        private List<IParserDataObject> ExtractData(JToken node, NotifyDefinition msgDefs, List<IParserDataObject> objects)
        {
            if (msgDefs.ETLParams == null || !msgDefs.ETLParams.Any())
            {
                return null;
            }
            foreach (var etl in msgDefs.ETLParams)
            {
                // <destination object><etstination> : <source path>
                var keys = etl.Key.Split('.');
                if (keys.Any() == false)
                {
                    Log.Debug("invalid key value " + etl.Key);
                    continue;
                }

                //find the right object or create a new one
                var target = GetDataObject(keys[0], objects);
                // When the destination object is missing, a Settings or Input object is created
                // and added to the caller's list, so the returned list is the same instance as
                // objects.
                if (target == null)
                {
                    Log.Debug($"destination {etl} is not in the list of availbale objects, create new object");
                    if (keys[0].StartsWith(SETTINGS))
                    {
                        target = new Settings();
                    }
                    else
                    {
                        target = new Input(string.Empty);
                    }
                    objects.Add(target);
                }
                
                var source = GetParameter(etl.Value, objects, node);
                // Only the segment after the object name is the destination key. The value may be
                // null when the source expression cannot be resolved.
                target.SetToken(keys[1], source);
            }

            return objects;
        }

        /// <summary>
        /// extracts device information and returns a json string holding all device information
        /// </summary>
        /// <param name="node">the node to be processed</param>
        /// <param name="msgDefs">the message template with device id and device type queries</param>
        /// <returns>a json object holding an array of devices</returns>
        private JToken ExtractDevices(JToken node, NotifyDefinition msgDefs)
        {
            string s0;
            var tok = GetTokens(msgDefs.DeviceIdPath, node, out s0);
            if (tok == null)
            {
                Log.Error("Can't process queries " + msgDefs.DeviceIdPath);
                return null;
            }

            IEnumerable<JToken> tok1;
            var tokens = tok as JToken[] ?? tok.ToArray();
            string sl;
            if (msgDefs.DeviceTypePath.Contains("$"))
            {
                tok1 = GetTokens(msgDefs.DeviceTypePath, node, out sl);
                if (tok1 == null)
                {
                    Log.Error("Can't process queries " + msgDefs.DeviceTypePath);
                    return null;
                }
            }
            else
            {
                var list = new List<JToken>();
                // A type path without "$" is a literal type, repeated once per resulting id.
                foreach (var unused in GetResultList(tokens, s0))
                {
                    list.Add(msgDefs.DeviceTypePath);
                }
                sl = null;
                tok1 = list;
            }

            var types = tok1 as JToken[] ?? tok1.ToArray();
            if (tokens.Any() && types.Any())
            {
                var devices = new List<Device>();
                var idList = GetResultList(tokens, s0);
                var typeList = GetResultList(types, sl);
                // Ids and types are paired by position and the loop runs over the type count, so
                // the id list must be at least that long. With PROPERTY or VALUE, one object token
                // expands to several entries, so the counts follow the expanded lists, not the
                // token counts.
                for (var i1 = 0; i1 < typeList.Count; i1++)
                {
                    devices.Add(new Device(idList[i1], typeList[i1]));
                }

                // Null ids or types are left out of the JSON instead of being written as null.
                return Newtonsoft.Json.Linq.JArray.FromObject(devices
                    , new Newtonsoft.Json.JsonSerializer { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });
            }

            Log.Error("Empty result for queries " + msgDefs.DeviceIdPath + " or " + msgDefs.DeviceTypePath);
            return null;
        }


        /// <summary>
        /// gets a property from an object of the list
        /// </summary>
        /// <param name="objects">the list of objects</param>
        /// <param name="path">the path with the object as a starting element</param>
        /// <returns>string value or null if the property is not valid</returns>
        private string GetProperty(List<IParserDataObject> objects, string path)
        {
            // determine type;
            IParserDataObject o = null;
            var p = path.Split('.');
            if (!p.Any())
            {
                return null;
            }
            foreach (var t in objects)
            {
                if (t.GetType().Name.Equals(p[0]))
                {
                    o = t;
                    break;
                }
            }

            if (o == null)
            {
                return null;
            }
            // The remainder after the object name and its dot is the token path, so "Settings.a.b"
            // reads "a.b".
            var n = path.Substring(p[0].Length + 1);
            var token = o.GetJsonToken(n);
            return token?.ToString();
        }

        /// <summary>
        /// runs a flexi or fleunt path query
        /// query should be defined in the form "/jsonpath/VALUE", "jsonpath/PARENT/PARENT" for a relative path on the returned query value
        /// $VALUE or $PARENT will be the last path element that is removed and handled on the return result individually
        /// </summary>
        /// <param name="text">the expression to be resolved</param>
        /// <param name="node">the source of the json data</param>
        /// <returns>the string containing a valid query result, nullable</returns>
        private string HandleJsonPathExpression(string text, JToken node)
        {
            // A "{" still present means a variable was not resolved, so the expression is rejected
            // instead of being queried.
            if (text.Contains("{"))
            {
                Log.Error("Invalid argument " + text.Substring(text.IndexOf("{", StringComparison.InvariantCulture)));
                return null;
            }

            if (!text.Contains("$"))
            {
                return text;
            }

            // start handling the query path after "$"
            var position = text.IndexOf("$", StringComparison.InvariantCulture);
            var queryPath = text.Substring(position);
            string specialHandling = null;
            // Only one modifier kind is split off, checked in the order PARENT, VALUE, PROPERTY.
            // The suffix starts at its first occurrence, so "$.a.b.PARENT.VALUE" queries "$.a.b"
            // and then walks ".PARENT.VALUE" segment by segment.
            if (queryPath.Contains(Parent))
            {
                specialHandling = queryPath.Substring(queryPath.IndexOf(".PARENT", StringComparison.InvariantCulture));
            }
            else if (queryPath.Contains(Value))
            {
                specialHandling = queryPath.Substring(queryPath.IndexOf(".VALUE", StringComparison.InvariantCulture));
            }
            else if (queryPath.Contains(Property))
            {
                specialHandling = queryPath.Substring(queryPath.IndexOf(".PROPERTY", StringComparison.InvariantCulture));
            }

            // remove any modifier from the query path so that 
            // this is openstack query syntax, but the result handling is specific
            if (specialHandling != null)
            {
                queryPath = queryPath.Replace(specialHandling, string.Empty);
            }

            // get a unique result for the path
            var token = node.SelectToken(queryPath);
            if (token != null)
            {
                if (specialHandling != null)
                {
                    string specialText = null;
                    var s = specialHandling.Split('.');
                    // Segments are applied in order. PARENT moves up one level, PROPERTY and VALUE
                    // end the walk, and any other segment is applied as a relative path on the
                    // current token.
                    foreach (var t in s)
                    {
                        // case PARENT
                        if (t.Equals(Parent))
                        {
                            token = token.Parent;
                            continue;
                        }
                        // case Property
                        if (t.Equals(Property) && token.Type == JTokenType.Object)
                        {
                            var properties = ((JObject)token).Properties();
                            //there should be only one property
                            specialText = properties.First().Name;
                            if (properties.Count() <= 1)
                            {
                                break;
                            }
                            Log.Debug(string.Format("multiple property values in {0} ignored", properties));
                            break;
                        }
                        if (t.Equals(Value))
                        {
                            if (token.Type != JTokenType.Object)
                            {
                                break;
                            }
                            var properties = ((JObject)token).Properties();
                            //there should be only one property
                            specialText = properties.FirstOrDefault()?.Value.ToString();
                            if (properties.Count() <= 1)
                            {
                                break;
                            }
                            Log.Debug(string.Format("multiple property values in {0} ignored", properties));
                            break;
                        }
                        token = token.SelectToken(t);
                    } // end for each segment

                    // The query path is cut out and the modifier suffix is replaced by the result,
                    // so text before the "$" survives. Example: "id=$.a.VALUE" on {"a":{"k":"v"}}
                    // queries "$.a" and yields "id=v".
                    text = text.Replace(queryPath, string.Empty);
                    text = text.Replace(specialHandling, specialText ?? token.ToString());
                }
                else
                {
                    //this is openstack query syntax, but the result handling is specific
                    text = text.Replace(queryPath, token.Type == JTokenType.Boolean ? token.ToString().ToLowerInvariant() : token.ToString());
                }
            }
            else
            {
                Log.Error("Can't process query " + queryPath);
                return null;
            }
            return text;
        }

        private string RemoveNullOrEmptyValueTokensFromJson(string json, PayloadHandlingFlag payloadHandlingFlag)
        {
            try
            {
                var jsonToken = JToken.Parse(json);
                var nullOrEmptyTokensToRemove = 
                    from valueTokenPath in GetNullOrEmptyValueTokenPathsFromToken(jsonToken, payloadHandlingFlag) 
                    select jsonToken.SelectToken(valueTokenPath);
                // ToList resolves every path to its token before anything is removed. Resolving
                // lazily would break array paths: for [null,null] the paths are [0] and [1], and
                // after the first removal [1] no longer exists.
                foreach(var tokenToRemove in nullOrEmptyTokensToRemove.ToList())
                {
                    // If the whole payload is one null or empty value, nothing is left to send and
                    // an empty string is returned.
                    if (tokenToRemove == tokenToRemove.Root)
                        return string.Empty;

                    // Inside an array the value itself is dropped. Inside an object the parent
                    // JProperty is dropped, so the key goes with its value.
                    if (tokenToRemove.Parent.Type == JTokenType.Array)
                        tokenToRemove.Remove(); //to support the case where the actual value token is what needs removing
                    else
                        tokenToRemove.Parent.Remove();
                }

                // The result is re-serialized without indentation.
                return jsonToken.ToString(Newtonsoft.Json.Formatting.None);
            }
            catch (Exception ex)
            {
                // On any parse or removal error, the filled template is returned unchanged.
                Log.Error("Error removing null-value tokens from JSON: " + ex.Message, ex);
            }

            return json;
        }

        private IList<string> GetNullOrEmptyValueTokenPathsFromToken(JToken token, PayloadHandlingFlag payloadHandlingFlag)
        {
            var paths = new List<string>();
            // Children are visited first. Null values are always collected, but empty strings only
            // with IgnoreMissingNullAndEmptyFields. Empty objects and arrays are not JValue and
            // are kept.
            if (token.HasValues)
            {
                foreach (var t in token.Children())
                {
                    paths.AddRange(GetNullOrEmptyValueTokenPathsFromToken(t, payloadHandlingFlag));
                }
            }

            if (token is JValue jValue)
            {
                if (jValue.Type == JTokenType.Null ||
                    (payloadHandlingFlag == PayloadHandlingFlag.IgnoreMissingNullAndEmptyFields && string.IsNullOrEmpty(jValue.ToString(System.Globalization.CultureInfo.InvariantCulture))))
                    paths.Add(token.Path);
            }

            return paths;
        }

        private ResponseState GetResponseState(ResponseInterpreter template, JToken node)
        {
            // Precedence is the state token with its expected value, then the error query, then
            // the success query. If none applies, null is returned and Parse turns that into
            // "Can't interpret the response".
            if (!string.IsNullOrEmpty(template.StateTokenSuccessValue) && !string.IsNullOrEmpty(template.StateToken))
            {
                var token = node.SelectToken(template.StateToken);
                // Without a Success query, the state token's own text becomes the result.
                var success = string.IsNullOrEmpty(template.Success) ? token?.ToString() : CombineTokens(template.Success, node);
                if (token == null)
                {
                    Log.Debug("result token is not found , but success value is set");
                    return new ResponseState { ErrorMsg = "Result token " + template.StateToken + " is not found", IsError = true };
                }

                // The comparison is exact and case-sensitive against the token's ToString. A JSON
                // true prints as "True", so a success value of "true" would not match.
                if (!token.ToString().Equals(template.StateTokenSuccessValue))
                {
                    return new ResponseState { ErrorMsg = token.ToString(), IsError = true, JsonNode = node };
                }
                return new ResponseState { IsError = false, Result = success, JsonNode = node };
            }

            if (template.Error != null)
            {
                var error = CombineTokens(template.Error, node);
                if (error != null)
                {
                    return new ResponseState { ErrorMsg = error, IsError = true, JsonNode = node };
                }
            }

            if (!string.IsNullOrEmpty(template.Success))
            {
                var success = CombineTokens(template.Success, node);
                if (success != null)
                {
                    return new ResponseState { IsError = false, Result = success, JsonNode = node };
                }
            }

            Log.Error($"Can't resolve response : {node}");
            return null;
        }

        /// <summary>
        /// fetches a list of results
        /// </summary>
        /// <param name="tokens">the tokens</param>
        /// <param name="special">value, definition, property value, property</param>
        /// <returns></returns>
        private List<string> GetResultList(IEnumerable<JToken> tokens, string special)
        {
            var list = new List<string>();
            foreach (var token in tokens)
            {
                // With a modifier, an object token expands to all its property names (PROPERTY) or
                // all its property values (VALUE). Other tokens add their own text.
                if (token.Type == JTokenType.Object && !string.IsNullOrEmpty(special))
                {
                    var props = ((JObject)token).Properties();
                    if (special.Contains(Property))
                    {
                        list.AddRange(props.Select(prop => prop.Name));
                    }
                    else if (special.Contains(Value))
                    {
                        list.AddRange(props.Select(prop => prop.Value.ToString()));
                    }
                }
                else if (token.Type == JTokenType.Object && token.Type == JTokenType.Array)
                {
                    Log.Error($"Invalid data, {token} is not a primitive type");
                    return null;
                }
                else
                {
                    list.Add(token.ToString());
                }
            }

            return list;
        }

        /// <summary>
        /// returns a list of query results, in case ... is being supported, consolidate into one token
        /// </summary>
        /// <param name="text">the original query</param>
        /// <param name="node">the jsonobjecttree as source</param>
        /// <param name="specialHandling"> Value or Definition is required, Property or Property.Value, nullable</param>
        /// <returns></returns>
        private IEnumerable<JToken> GetTokens(string text, JToken node, out string specialHandling)
        {
            specialHandling = null;
            // Queries must contain "$" and no unresolved "{".
            if (text.Contains("{") || !text.Contains("$"))
            {
                Log.Error($"Bad request {text} for node {node}");
                return null;
            }

            // start handling the query path after "$"
            var position = text.IndexOf("$");
            var queryPath = text.Substring(position);
            string special = null;
            // VALUE is checked before PROPERTY, and PARENT is not handled here. The suffix is
            // split off the query and handed back for GetResultList.
            if (queryPath.Contains(Value))
            {
                special = queryPath.Substring(queryPath.IndexOf(".VALUE"));
            }
            else if (queryPath.Contains(Property))
            {
                special = queryPath.Substring(queryPath.IndexOf(".PROPERTY"));
            }

            if (special != null)
            {
                // remove any modifier from the query path so that 
                queryPath = queryPath.Replace(special, string.Empty);
            }

            specialHandling = special;
            return node.SelectTokens(queryPath);
        }
    }
}

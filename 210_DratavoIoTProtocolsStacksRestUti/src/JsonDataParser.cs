using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using log4net;
using Dratavo.IoT.Protocols.Utilities.Messages;
using Dratavo.IoT.Protocols.Utilities.PACommon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection;

namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities
{
    public class JsonDataParser : RestDataParser
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override ResponseState Parse(string response, ReqRespDefinition msgDefs, List<IParserDataObject> objects, out Settings assignedSettings, out List<DiscoveredDevice> devices)
        {
            devices = null;
            assignedSettings = null;
            if (string.IsNullOrEmpty(response))
            {
                return new ResponseState { ErrorMsg = "Empty response", IsError = true };
            }
            // Only spaces, CR and LF are trimmed, so a reply with leading tabs fails the bracket
            // check.
            response = response.Trim(new[] { ' ', '\n', '\r' });
            // This cheap bracket check rejects plain-text replies before parsing and puts the raw
            // text in the error message.
            if (!(response.StartsWith("{") && response.EndsWith("}")) && !(response.StartsWith("[") && response.EndsWith("]")))
            {
                return new ResponseState { ErrorMsg = $"Non Json response: {response}", IsError = true };
            }
            JToken responseToken;
            try
            {
                responseToken = JToken.Parse(response);
            }
            catch (Exception e)
            {
                Log.Debug("Not a valid json format " + response);
                return new ResponseState
                {
                    ErrorMsg = e.Message,
                    IsError = true
                };
            }

            // A missing Response or ParserInput gives an all-null template, which GetResponseState
            // reports as "Token not found".
            var state = GetResponseState(
                new ResponseTemplate
                {
                    Error = msgDefs.Response?.ParserInput?.Error,
                    Success = msgDefs.Response?.ParserInput?.Success,
                    SuccessValue = msgDefs.Response?.ParserInput?.SuccessValue,
                    ErrorValues = msgDefs.Response?.ParserInput?.ErrorValues,
                    ResultToken = msgDefs.Response?.ParserInput?.ResultToken
                },
                responseToken);
            if (!state.IsError)
            {
                assignedSettings = ExtractSettings(responseToken, msgDefs, objects);
            }

            // An ETLParams dictionary that is present but empty also ends up here, because
            // ExtractSettings returns null for it, so the call counts as failed.
            if (!state.IsError && assignedSettings == null && msgDefs.ETLParams != null)
            {
                state.IsError = true;
                state.ErrorMsg = "Data extraction failed";
            }

            // Devices are extracted only with an ID path plus either a type path or a default
            // type. Otherwise devices stays null.
            if (!state.IsError && !string.IsNullOrEmpty(msgDefs.DeviceIdPath))
            {
                if (!string.IsNullOrEmpty(msgDefs.DeviceTypePath) || !string.IsNullOrEmpty(msgDefs.DefaultDeviceType))
                {
                    devices = ExtractDevices(responseToken, msgDefs);
                }
            }

            return state;
        }


        public override string GetUrl(List<IParserDataObject> objects, ReqRespDefinition msgDefs)
        {
            var url = new StringBuilder(msgDefs.UrlTemplate);
            if (msgDefs.UrlParams != null)
            {
                foreach (var up in msgDefs.UrlParams)
                {
                    // When GetParameter returns null, StringBuilder.Replace treats it as empty, so
                    // the placeholder is removed from the URL.
                    url.Replace("{" + up.Key + "}", GetParameter(up.Value, objects));
                }
            }

            return url.ToString();
        }

        public override string GetPayload(List<IParserDataObject> objects, ReqRespDefinition msgDefs)
        {
            StringBuilder payload = null;
            bool missingKeysFound = false;
            var payloadHandlingFlag = msgDefs.PayloadHandlingFlag;

            if (!string.IsNullOrEmpty(msgDefs.PayloadTemplate))
            {
                payload = new StringBuilder(msgDefs.PayloadTemplate);
                if (msgDefs.PayloadParams != null && msgDefs.PayloadParams.Any())
                {
                    foreach (var up in msgDefs.PayloadParams)
                    {
                        var payloadParamValue = GetParameter(up.Value, objects);
                        if ((payloadHandlingFlag == PayloadHandlingFlag.IgnoreMissingFields && payloadParamValue == null) ||
                            (payloadHandlingFlag == PayloadHandlingFlag.IgnoreMissingNullAndEmptyFields && string.IsNullOrEmpty(payloadParamValue)))
                        {
                            missingKeysFound = true;

                            // Replace any null values due to ignoring missing fields, regardless of whether user used quotes
                            payload.Replace("\"'(" + up.Key + ")'\"", "null");
                            // The quoted forms are replaced before the bare "(key)" form because
                            // replacing the bare form first would leave the quotes around it and
                            // turn "(x)" into the string "null" rather than a JSON null.
                            payload.Replace("\"(" + up.Key + ")\"", "null");
                            payload.Replace("'(" + up.Key + ")'", "null");
                            payload.Replace("(" + up.Key + ")", "null");
                        }
                        else
                        {
                            payload.Replace("(" + up.Key + ")", payloadParamValue);
                        }
                    }
                }
            }

            string result = payload?.ToString();
            // With IgnoreMissingNullAndEmptyFields the payload is always reparsed, so empty
            // strings written literally in the template are stripped as well.
            if (!missingKeysFound && payloadHandlingFlag != PayloadHandlingFlag.IgnoreMissingNullAndEmptyFields)
            {
                return result;
            }

            // Additional check and replace if any null or empty value tokens and values are found
            return RemoveNullOrEmptyValueTokensFromJson(result, msgDefs.PayloadHandlingFlag);
        }

        public override List<Tuple<string, string>> GetHeaders(List<IParserDataObject> objects, ReqRespDefinition msgDefs)
        {
            // This returns null rather than an empty list when no header parameters are
            // configured. Both the header names and the values are resolved.
            List<Tuple<string, string>> result = null;
            if (msgDefs.HeaderParams != null && msgDefs.HeaderParams.Any())
            {
                result = new List<Tuple<string, string>>();
                foreach (var up in msgDefs.HeaderParams)
                {
                    string key = GetParameter(up.Key, objects);
                    string value = GetParameter(up.Value, objects);
                    result.Add(new Tuple<string, string>(key, value));
                }
            }

            return result;
        }

        public override JToken GetJsonToken(string data)
        {
            return JToken.Parse(data);
        }

        private static List<DiscoveredDevice> ExtractDevices(JToken node, ReqRespDefinition msgDefs)
        {
            var t1 = GetTokens(msgDefs.DeviceIdPath, node, out var specialHandling1)?.ToList() ?? new List<JToken>();
            var t2 = GetTokens(msgDefs.DeviceTypePath, node, out var specialHandling2)?.ToList() ?? new List<JToken>();
            var devids = GetResultList(t1, specialHandling1);
            if (t1.Count > 0 && t2.Count > 0)
            {
                var devtypes = GetResultList(t2, specialHandling2);
                if (devids.Count != devtypes.Count)
                {
                    Log.Error($"Queries {msgDefs.DeviceIdPath} and {msgDefs.DeviceTypePath} do not return an equal number of items");
                    return null;
                }
                // IDs and types are paired by position. For example, ids ["a","b"] and types
                // ["x","y"] give (a,x) and (b,y).
                return devtypes.Select((t, i) => new DiscoveredDevice(devids[i], t)).ToList();
            }

            // DefaultDeviceType is used only when the type path yields no tokens at all.
            if (t1.Count > 0 && !string.IsNullOrWhiteSpace(msgDefs.DefaultDeviceType))
            {
                return devids.Select(d => new DiscoveredDevice(d, msgDefs.DefaultDeviceType)).ToList();
            }

            Log.Error($"Can't process queries {msgDefs.DeviceIdPath} or {msgDefs.DeviceTypePath}");
            return null;
        }

        private static List<string> GetResultList(IEnumerable<JToken> tokens, string special)
        {
            var ret = new List<string>();

            foreach (var t in tokens)
            {
                // A ".PROPERTY" or ".VALUE" suffix flattens an object into its names or its
                // values. For example, {"d1":"t1","d2":"t2"} gives ["d1","d2"] or ["t1","t2"].
                if (t.Type == JTokenType.Object && !string.IsNullOrEmpty(special))
                {
                    var properties = ((JObject)t).Properties();
                    if (special.Contains("PROPERTY"))
                    {
                        ret.AddRange(properties.Select(prop => prop.Name));
                    }
                    else if (special.Contains("VALUE"))
                    {
                        ret.AddRange(properties.Select(prop => prop.Value.ToString()));
                    }
                }
                else
                {
                    if (
                        t.Type == JTokenType.Object && t.Type == JTokenType.Array)
                    {
                        Log.Error(string.Format("Invalid data, {0} is not a primitive type", t));
                        return null;
                    }

                    ret.Add(t.ToString());
                }
            }

            return ret;
        }

        private static IEnumerable<JToken> GetTokens(string text, JToken node, out string specialHandling)
        {
            specialHandling = null;
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            // Paths must start at a "$", and anything before the first "$" is dropped. For
            // example, "$.devices.PROPERTY" yields the path "$.devices" with the special suffix
            // ".PROPERTY".
            if (text.Contains("{") || !text.Contains("$"))
            {
                Log.Error(string.Format("Bad request {0} for responseToken {1}", text, node));
                return null;
            }

            int index = text.IndexOf("$", StringComparison.Ordinal);
            string jspath = text.Substring(index);
            string sp = null;
            if (jspath.Contains("VALUE"))
            {
                sp = jspath.Substring(jspath.IndexOf(".VALUE", StringComparison.Ordinal));
            }
            else if (jspath.Contains("PROPERTY"))
            {
                sp = jspath.Substring(jspath.IndexOf(".PROPERTY", StringComparison.Ordinal));
            }

            if (sp != null)
            {
                jspath = jspath.Replace(sp, string.Empty);
            }

            specialHandling = sp;
            return node.SelectTokens(jspath);
        }

        private static ResponseState GetResponseState(ResponseTemplate template, JToken responseToken)
        {
            try
            {
                if (!string.IsNullOrEmpty(template.ResultToken))
                {
                    var resultState = GetExpressionState(template.ResultToken, responseToken);
                    if (resultState.IsError)
                    {
                        Log.Debug("Result jsonPath " + template.ResultToken + " is not found.");
                        return resultState;
                    }

                    if (!string.IsNullOrEmpty(template.ErrorValues))
                    {
                        // attempt to find the individual error value 
                        var list = template.ErrorValues.Split(',').Select(x => x.Trim()).Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();
                        var state = SearchExpressionStateForErrorValues(resultState, list);
                        // When error values are set but SuccessValue is not, passing the
                        // error-value check is enough for success, and the Success and Error paths
                        // are never consulted.
                        if (state.IsError || string.IsNullOrEmpty(template.SuccessValue))
                        {
                            return state;
                        }
                    }

                    if (!string.IsNullOrEmpty(template.SuccessValue) && resultState.Result == template.SuccessValue && !string.IsNullOrEmpty(template.Success))
                    {
                        var successState = GetExpressionState(template.Success, responseToken);
                        if (!successState.IsError)
                        {
                            return successState;
                        }
                    }

                    if (!string.IsNullOrEmpty(template.Error))
                    {
                        // An error state is always IsError, so a non-empty Result is what tells
                        // "error token found" apart from "error token absent".
                        var errorState = GetExpressionState(template.Error, responseToken, true);
                        if (!string.IsNullOrEmpty(errorState.Result))
                        {
                            return errorState;
                        }
                    }
                }
                else
                {
                    // Without a result token the error path is checked first, so a reply that
                    // matches both the error and the success paths is treated as an error.
                    if (!string.IsNullOrEmpty(template.Error))
                    {
                        var errorState = GetExpressionState(template.Error, responseToken, true);
                        if (!string.IsNullOrEmpty(errorState.Result))
                        {
                            return errorState;
                        }
                    }

                    if (!string.IsNullOrEmpty(template.Success))
                    {
                        return GetExpressionState(template.Success, responseToken);
                    }
                }

                Log.Error($"Can't resolve response : {responseToken}");
                // This is reached when no configured path decided the outcome, for example when
                // the result differs from SuccessValue and no Error path is set.
                return new ResponseState
                {
                    IsError = true,
                    ErrorMsg = "Token not found"
                };
            }
            catch (Exception e)
            {
                Log.Error("Can't obtain a jsonPath from a response.", e);
                return new ResponseState
                {
                    ErrorMsg = "Response processing error.",
                    IsError = true
                };
            }
        }

        private static ResponseState GetExpressionState(string expression, JToken responseToken, bool isError = false)
        {
            var result = TokensToString(expression, responseToken);
            // An empty match counts the same as a missing token.
            if (string.IsNullOrEmpty(result))
            {
                Log.Debug("Token " + expression + " is not found in response");
                return new ResponseState
                {
                    ErrorMsg = "Unexpected response, Token " + expression + " is not found in the response.",
                    IsError = true
                };
            }

            if (isError)
            {
                return new ResponseState
                {
                    IsError = true,
                    Result = result,
                    ErrorMsg = result
                };
            }

            return new ResponseState
            {
                IsError = false,
                Result = result,
                JsonNode = responseToken
            };
        }

        /// <summary>
        /// Search the result state and returns an error state if there's a desired 
        /// token in the result state.
        /// </summary>
        /// <param name="state">Current response state.</param>
        /// <param name="errorValues">Array of error values find.</param>
        private static ResponseState SearchExpressionStateForErrorValues(ResponseState state, IEnumerable<string> errorValues)
        {
            var result = state.Result;
            foreach (var errorValue in errorValues)
            {
                // The check is an ordinal, case-sensitive substring test, and the first listed
                // value that matches wins. For example, "FAIL, DENIED" flags a result of
                // "ACCESS_DENIED".
                if (result.Contains(errorValue))
                {
                    return new ResponseState
                    {
                        ErrorMsg = "Error value \"" + errorValue + "\" found in the response.",
                        IsError = true,
                        Result = result
                    };
                }
            }

            return new ResponseState
            {
                IsError = false,
                Result = result,
                JsonNode = state.JsonNode
            };
        }


        private static string TokensToString(string jsonPath, JToken source)
        {
            var tokens = source.SelectTokens(jsonPath);

            if (tokens == null)
            {
                return null;
            }

            var builder = new StringBuilder();

            foreach (var token in tokens)
            {
                // Matches are joined with no separator, so the values "a" and "b" give "ab".
                // Object and array matches are appended in their indented text form.
                builder.Append(token);
            }

            if (builder.Length > 0)
            {
                return builder.ToString();
            }

            return null;
        }

        #region Helper methods

        private string GetParameter(string text, List<IParserDataObject> objects, JToken token = null)
        {
            // String literal
            string argument = text;

            // Check for any local variables
            if (text.Contains("{"))
            {
                argument = AssignVariables(text, objects);

                if (argument == null)
                {
                    return null;
                }
            }

            // If no jsonPath
            // At this point, we should be done
            if (!text.Contains("$"))
            {
                return argument;
            }

            // Explicit for base64
            if (argument.Contains("$BASE64"))
            {
                // The first parenthesised segment is encoded as UTF-8 Base64. For example, "Basic
                // $BASE64(user:pw)" gives "Basic dXNlcjpwdw==".
                argument = argument.Replace("$BASE64", string.Empty);
                string value = argument.Split(new[] { '(', ')' })[1];
                string encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
                return argument.Replace("(" + value + ")", encoded);
            }

            if (token == null && !(objects?.Any() == true))
            {
                Log.Error($"bad request, no source objects found for expression {text}. ");
                return null;
            }

            if (token == null)
            {
                // An expression such as "Message.Body::$.id" picks the object whose type name is
                // Message, calls its GetJsonToken("Body"), and then evaluates "$.id" on that
                // token.
                var args = argument.Split(new[] { "::" }, StringSplitOptions.None);

                if (!args.Any())
                {
                    Log.Error($"bad request, expression {text} is not settings the responseToken to be used");
                    return null;
                }

                // Find the jtoken root
                token = GetToken(objects, args[0]);
                argument = argument.Replace(args[0] + "::", string.Empty);
            }

            // Process the jsonPath (and almost equivalent strings e.g. $PARENT.PROPERTY )
            if (token != null)
            {
                argument = ApplySpecialHandling(argument, token);
            }
            else
            {
                Log.Error("Can't find json source for " + argument);
                argument = null;
            }

            return argument;
        }

        private Settings ExtractSettings(JToken node, ReqRespDefinition msgDefs, List<IParserDataObject> objects)
        {
            if (msgDefs.ETLParams == null || !msgDefs.ETLParams.Any())
            {
                // Nothing to do
                return null;
            }

            Settings result = null;
            // An existing Settings instance in objects is changed in place. If a later key is
            // invalid, the method returns null, but the keys set before it stay on that shared
            // object.
            foreach (var obj in objects)
            {
                if (obj.GetType().Name.Equals(SETTINGS))
                {
                    result = (Settings)obj;
                    break;
                }
            }

            if (result == null)
            {
                result = new Settings();
            }

            foreach (KeyValuePair<string, string> item in msgDefs.ETLParams)
            {
                if (!item.Key.Contains(SETTINGS))
                {
                    Log.Error($"Invalid destination {item}, ETL destinations should be inside Settings object.");
                    return null;
                }

                var keys = item.Key.Split('.');
                var value = GetParameter(item.Value, objects, node);
                // Only the second dot segment is used as the name, so "Settings.Token" sets
                // "Token". The value is resolved against the response node and may be null if the
                // path is not found.
                result.SetToken(keys[1], value);
            }

            return result;
        }

        private string ApplySpecialHandling(string text, JToken node)
        {
            if (text.Contains("{"))
            {
                Log.Error("Invalid argument " + text.Substring(text.IndexOf("{", StringComparison.InvariantCulture)));
                return null;
            }

            // If no jsonPath
            // At this point, we should be done
            if (!text.Contains("$"))
            {
                return text;
            }

            // Initial expression
            int index = text.IndexOf("$", StringComparison.InvariantCulture);
            string jsonPath = text.Substring(index);
            string sp = null;
            // PARENT is checked before VALUE and PROPERTY, so when both appear, the suffix starts
            // at ".PARENT".
            if (jsonPath.Contains("PARENT"))
            {
                sp = jsonPath.Substring(jsonPath.IndexOf(".PARENT", StringComparison.InvariantCulture));
            }
            else if (jsonPath.Contains("VALUE"))
            {
                sp = jsonPath.Substring(jsonPath.IndexOf(".VALUE", StringComparison.InvariantCulture));
            }
            else if (jsonPath.Contains("PROPERTY"))
            {
                sp = jsonPath.Substring(jsonPath.IndexOf(".PROPERTY", StringComparison.InvariantCulture));
            }

            if (sp != null)
            {
                jsonPath = jsonPath.Replace(sp, string.Empty);
            }

            // Variable initialization
            var atoken = node.SelectToken(jsonPath);
            if (atoken != null)
            {
                if (sp != null)
                {
                    string p = null;
                    foreach (var token in sp.Split('.'))
                    {
                        if (token.Equals("PARENT"))
                        {
                            atoken = atoken.Parent;
                        }
                        else if (token.Equals("PROPERTY") && atoken.Type == JTokenType.Object)
                        {
                            // Only the first property is used, and any others are logged and
                            // ignored.
                            var properties = ((JObject)atoken).Properties();
                            p = properties.First().Name;
                            if (properties.Count() > 1)
                            {
                                Log.Debug(String.Format("multiple property values in {0} ignored", properties));
                            }
                            break;
                        }
                        else if (token.Equals("VALUE"))
                        {
                            var properties = ((JObject)atoken).Properties();
                            p = properties.First().Value.ToString();
                            if (properties.Count() > 1)
                            {
                                Log.Debug(String.Format("multiple property values in {0} ignored", properties));
                            }
                            break;
                        }
                        else
                        {
                            atoken = atoken.SelectToken(token);
                        }
                    }

                    text = text.Replace(jsonPath, string.Empty);
                    // After the path is cut out, only the suffix is left, and it is replaced by
                    // the value. For example, "$.dev.PROPERTY" on {"dev":{"x1":5}} yields "x1".
                    text = text.Replace(sp, p ?? atoken.ToString());
                }
                else
                {
                    // Booleans are lowercased because JToken gives "True"/"False" while JSON and
                    // URLs expect "true"/"false". Any text before the "$" is kept, so "Bearer
                    // $.token" becomes "Bearer abc".
                    text = text.Replace(jsonPath, atoken.Type == JTokenType.Boolean ? atoken.ToString().ToLowerInvariant() : atoken.ToString());
                }
            }
            else
            {
                Log.Error("Can't process query " + jsonPath);
                return null;
            }

            return text;
        }

        private string AssignVariables(string expression, List<IParserDataObject> objects)
        {
            // With no objects, the placeholders stay in the text unchanged.
            if (objects == null)
            {
                return expression;
            }

            if (expression.Contains("{"))
            {
                // Splitting on braces and skipping the first piece also yields the literal text
                // between placeholders. For "/dev/{Device.Id}/x" that is "Device.Id" and "/x", and
                // pieces that resolve to nothing are left as they are.
                var childs = expression.Split(new[] { '{', '}' }).Skip(1);
                foreach (var tt in childs)
                {
                    string val = GetProperty(objects, tt);
                    if (val != null)
                    {
                        expression = expression.Replace("{" + tt + "}", val);
                    }
                    else if (!string.IsNullOrEmpty(tt))
                    {
                        Log.Debug("Can't get a value of " + tt);
                    }
                }
            }

            return expression;
        }

        private JToken GetToken(List<IParserDataObject> objects, string path)
        {
            IParserDataObject obj = null;
            // Initial expression
            var nodes = path.Split('.');
            if (!nodes.Any())
            {
                return null;
            }
            // Objects are matched by runtime type name without namespace, and the first match
            // wins.
            foreach (var msg in objects)
            {
                if (msg.GetType().Name.Equals(nodes[0]))
                {
                    obj = msg;
                    break;
                }
            }

            return obj?.GetJsonToken(nodes[1]);
        }

        private string GetProperty(List<IParserDataObject> objects, string path)
        {
            IParserDataObject obj = null;

            // Initial expression
            var nodes = path.Split('.');
            if (!nodes.Any())
            {
                return null;
            }
            foreach (var msg in objects)
            {
                if (msg.GetType().Name.Equals(nodes[0]))
                {
                    obj = msg;
                    break;
                }
            }

            if (obj != null)
            {
                // The JSON view of the object is tried first, and reflection over properties is
                // the fallback.
                var partialPath = path.Substring(nodes[0].Length + 1);
                var existing = obj.GetJsonToken(partialPath);
                if (existing != null && (existing.Type != JTokenType.Object || existing.Type != JTokenType.Array))
                {
                    return existing.ToString();
                }

                var result = GetPropertyValue(obj, path);

                return result?.ToString();
            }

            return null;
        }

        /// <summary>
        /// Returns an object inside an object using .
        /// </summary>
        /// <param name="path">Object path e.g. "A.B.C"</param>
        private object GetPropertyValue(object instance, string path)
        {
            var nodes = path.Split('.');
            var type = instance.GetType();
            // The first segment is the type name and is skipped. Each later segment must be a
            // public property, and the declared property type is used for the next step.
            foreach (var child in nodes.Skip(1))
            {
                var prop = type.GetProperty(child);
                if (prop != null)
                {
                    instance = prop.GetValue(instance);
                    type = prop.PropertyType;
                }
                else
                {
                    Log.Error("Properties path is not correct");
                    return null;
                }
            }

            return instance;
        }

        private string RemoveNullOrEmptyValueTokensFromJson(string json, PayloadHandlingFlag payloadHandlingFlag)
        {
            try
            {
                var jToken = Newtonsoft.Json.Linq.JToken.Parse(json);

                // All paths are turned into tokens with ToList before anything is removed.
                // Removing an array element shifts the later indices, so a path like [2] looked up
                // after a removal would point at the wrong element.
                foreach (var valueToken in GetNullOrEmptyValueTokenPathsFromToken(jToken, payloadHandlingFlag).Select(valueTokenPath => jToken.SelectToken(valueTokenPath)).ToList())
                {
                    if (valueToken == valueToken.Root)
                    {
                        // A payload that is itself null or empty becomes an empty string.
                        return string.Empty;
                    }
                    if (valueToken.Parent.Type == JTokenType.Array)
                    {
                        valueToken.Remove();
                    }
                    else
                    {
                        // The parent of an object's value is its JProperty, so the key is removed
                        // along with the value. Emptied containers stay, so {"a":{"b":null}}
                        // becomes {"a":{}}.
                        valueToken.Parent.Remove();
                    }
                }

                return jToken.ToString(Formatting.None);
            }
            catch (Exception e)
            {
                Log.Error("Error removing null-value tokens from JSON: " + e.Message, e);
            }

            // On any parse or removal failure, the payload is sent unchanged.
            return json;
        }

        private IList<string> GetNullOrEmptyValueTokenPathsFromToken(Newtonsoft.Json.Linq.JToken token, PayloadHandlingFlag payloadHandlingFlag)
        {
            var nullOrEmptyValueTokenK = new List<string>();

            if (token.HasValues)
            {
                foreach (var children in token.Children())
                {
                    nullOrEmptyValueTokenK.AddRange(GetNullOrEmptyValueTokenPathsFromToken(children, payloadHandlingFlag));
                }
            }

            if (token is Newtonsoft.Json.Linq.JValue jValue)
            {
                // Null values are always collected. Empty strings are collected only under
                // IgnoreMissingNullAndEmptyFields. Children are visited before their parent.
                if (jValue.Type == JTokenType.Null || (payloadHandlingFlag == PayloadHandlingFlag.IgnoreMissingNullAndEmptyFields && string.IsNullOrEmpty(jValue.ToString(CultureInfo.InvariantCulture))))
                {
                    nullOrEmptyValueTokenK.Add(token.Path);
                }
            }

            return nullOrEmptyValueTokenK;
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using log4net;
using Newtonsoft.Json.Linq;
using Dratavo.IoT.Protocols.Utilities.Messages;
using Dratavo.IoT.Protocols.Utilities.PACommon.PayloadParser;
using Dratavo.IoT.Protocols.Utilities.PADefinitions;


namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities
{
    /// <summary>
    /// Parses a JSON REST response into a success or error state, optional Settings values and
    /// optional discovered devices, all driven by one ReqRespDefinition.
    /// </summary>
    public class JsonDataParser
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ResponseState Parse(string response, ReqRespDefinition msgDefs, List<IParserDataObject> objects,
            out Settings assignedSettings, out List<DiscoveredDevice> devices)
        {
            // Outputs are cleared first so that every early return leaves both of them null.
            devices = null;
            assignedSettings = null;

            if (string.IsNullOrEmpty(response))
            {
                return new ResponseState { ErrorMsg = "Empty response", IsError = true };
            }

            response = response.Trim(' ', '\n', '\r');

            // Only text wrapped in matching braces or brackets gets to the parser. Mixed ends such
            // as "{...]" are rejected, and tabs are not trimmed. Plain-text or HTML bodies are
            // reported with their content rather than as a parser exception.
            if ((!response.StartsWith("{", StringComparison.Ordinal)
                 || !response.EndsWith("}", StringComparison.Ordinal))
                && (!response.StartsWith("[", StringComparison.Ordinal)
                 || !response.EndsWith("]", StringComparison.Ordinal)))
            {
                return new ResponseState { ErrorMsg = "Non Json response: " + response, IsError = true };
            }

            JToken responseToken;
            try
            {
                responseToken = JToken.Parse(response);
            }
            catch (Exception e)
            {
                Log.Debug("Not a valid json format " + response);
                return new ResponseState { ErrorMsg = e.Message, IsError = true };
            }
            var templateToken = new ResponseTemplate
            {
                Error = msgDefs.Response?.ParserInput?.Error,
                Success = msgDefs.Response?.ParserInput?.Success,
                SuccessValue = msgDefs.Response?.ParserInput?.SuccessValue,
                ErrorValues = msgDefs.Response?.ParserInput?.ErrorValues,
                ResultToken = msgDefs.Response?.ParserInput?.ResultToken,
            };
            var state = GetResponseState(templateToken, responseToken);

            if (!state.IsError)
            {
                assignedSettings = ExtractSettings(responseToken, msgDefs, objects);
            }

            // Configured ETL parameters that produce no settings count as a failed response. A
            // non-null but empty ETLParams also gives null settings and so ends up here.
            if (!state.IsError && assignedSettings == null && msgDefs.ETLParams != null)
            {
                state.IsError = true;
                state.ErrorMsg = "Data extraction failed";
            }

            // Devices are extracted only on success, and only when there is an id path plus either
            // a type path or a default type.
            if (!state.IsError && !string.IsNullOrEmpty(msgDefs.DeviceIdPath)
                && (!string.IsNullOrEmpty(msgDefs.DeviceTypePath)
                    || !string.IsNullOrEmpty(msgDefs.DefaultDeviceType)))
            {
                devices = ExtractDevices(responseToken, msgDefs);
            }

            return state;
        }

        public List<string> GetUrl(List<IParserDataObject> objects, ReqRespDefinition msgDefs)
        {
            var ret = new List<string>();

            var sb = new StringBuilder(msgDefs.UrlTemplate);
            if (msgDefs.UrlParams != null)
            {
                foreach (var kvp in msgDefs.UrlParams)
                {
                    // Replace substitutes every occurrence of "{key}", and parameters are resolved
                    // again for each template.
                    sb.Replace("{" + kvp.Key + '}'
                        , JsonParserUtils.GetParameter(kvp.Value, objects));
                }

                ret.Add(sb.ToString());
            }
            else if (!string.IsNullOrEmpty(msgDefs.UrlTemplate))
            {
                ret.Add(sb.ToString());
            }

            // Set templates are appended after the main URL, so the main URL, when present, is
            // always first.
            if (msgDefs.UrlTemplateSet == null)
            {
                return ret;
            }

            foreach (var urlTemplate in msgDefs.UrlTemplateSet)
            {
                sb = new StringBuilder(urlTemplate);
                if (msgDefs.UrlParams != null)
                {
                    foreach (var kvp in msgDefs.UrlParams)
                    {
                        sb.Replace("{" + kvp.Key + '}'
                            , JsonParserUtils.GetParameter(kvp.Value, objects));
                    }
                }

                ret.Add(sb.ToString());
            }

            return ret;
        }

        public List<Tuple<string, string>> GetHeaders(List<IParserDataObject> objects, ReqRespDefinition msgDefs)
        {
            // Returns null rather than an empty list when no header parameters are defined. Both
            // names and values are resolved as parameters.
            List<Tuple<string, string>> ret = null;

            if (msgDefs.HeaderParams != null && msgDefs.HeaderParams.Any())
            {
                ret = new List<Tuple<string, string>>();
                foreach (var kvp in msgDefs.HeaderParams)
                {
                    var key = JsonParserUtils.GetParameter(kvp.Key, objects);
                    var value = JsonParserUtils.GetParameter(kvp.Value, objects);
                    ret.Add(new Tuple<string, string>(key, value));
                }
            }
            return ret;
        }

        public JToken GetJsonToken(string data)
        {
            return JsonParserUtils.GetJsonToken(data);
        }

        private static List<DiscoveredDevice> ExtractDevices(JToken node, ReqRespDefinition msgDefs)
        {
            var idTokens = JsonParserUtils.GetTokens(msgDefs.DeviceIdPath, "", node, out var idSpecial)?.ToList()
                           ?? new List<JToken>();
            var typeTokens = JsonParserUtils.GetTokens(msgDefs.DeviceTypePath, msgDefs.FallbackDeviceTypePath, node,
                                 out var typeSpecial)?.ToList()
                             ?? new List<JToken>();

            // Any object or array id without a special marker makes the whole list null, so no
            // devices are returned.
            var devids = GetResultList(idTokens, idSpecial);
            if (devids == null)
            {
                return null;
            }

            //If there are Ids and Types data, return combined 
            if (idTokens.Count > 0 && typeTokens.Count > 0)
            {
                var devtypes = GetResultList(typeTokens, typeSpecial);
                if (devtypes == null)
                {
                    return null;
                }

                if (devids.Count != devtypes.Count)
                {
                    Log.Error("Queries " + msgDefs.DeviceIdPath + " and " + msgDefs.DeviceTypePath
                              + " do not return an equal number of items");
                    return null;
                }

                return devtypes.Select((t, i) => new DiscoveredDevice(devids[i], t)).ToList();
            }

            //If there is Id, but no type, use default deviceType from the spec, Applicable for simple devices
            if (idTokens.Count > 0 && !string.IsNullOrWhiteSpace(msgDefs.DefaultDeviceType))
            {
                return devids.Select(d => new DiscoveredDevice(d, msgDefs.DefaultDeviceType)).ToList();
            }
            Log.Error("Can't process queries " + msgDefs.DeviceIdPath + " or " + msgDefs.DeviceTypePath);
            return null;
        }

        private static List<string> GetResultList(IEnumerable<JToken> tokens, string special)
        {
            var sResult = new List<string>();

            foreach (var t in tokens)
            {
                if (t.Type == JTokenType.Object && !string.IsNullOrEmpty(special))
                {
                    var properties = ((JObject)t).Properties();

                    // PROPERTY is checked first, so a marker containing both words takes property
                    // names. A marker with neither word adds nothing for that object.
                    if (special.Contains("PROPERTY"))
                    {
                        sResult.AddRange(properties.Select(prop => prop.Name));
                    }
                    else if (special.Contains("VALUE"))
                    {
                        sResult.AddRange(properties.Select(prop => prop.Value.ToString()));
                    }
                }
                else if (t.Type == JTokenType.Object || t.Type == JTokenType.Array)
                {
                    Log.Error(string.Format("Invalid data, {0} is not a primitive type", t));
                    return null;
                }
                else
                {
                    sResult.Add(t.ToString());
                }
            }
            return sResult;
        }

        private static ResponseState GetResponseState(ResponseTemplate template, JToken responseToken)
        {
            try
            {
                if (!string.IsNullOrEmpty(template.ResultToken))
                {
                    var result = GetExpressionState(template.ResultToken, responseToken);
                    if (result.IsError)
                    {
                        Log.Debug("Result jsonPath " + template.ResultToken + " is not found.");
                        return result;
                    }

                    if (!string.IsNullOrEmpty(template.ErrorValues))
                    {
                        // Comma-separated list, trimmed and with blanks dropped, e.g. "ERR, FAIL
                        // ," gives ["ERR", "FAIL"].
                        var errorValues = template.ErrorValues
                            .Split(',')
                            .Select(x => x.Trim())
                            .Where(x => !string.IsNullOrWhiteSpace(x))
                            .ToArray();
                        var error = SearchExpressionStateForErrorValues(result, errorValues);
                        // Without a SuccessValue, the error-value check alone decides the outcome.
                        if (error.IsError || string.IsNullOrEmpty(template.SuccessValue))
                        {
                            return error;
                        }
                    }

                    // Compared as text. When the path matched several tokens, the result is the
                    // JSON text of the combined array.
                    if (!string.IsNullOrEmpty(template.SuccessValue) && result.Result?.ToString() == template.SuccessValue)
                    {
                        if (!string.IsNullOrEmpty(template.Success))
                        {
                            var successResult = GetExpressionState(template.Success, responseToken);

                            if (!successResult.IsError)
                            {
                                return successResult;
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(template.Error))
                    {
                        var errorResult = GetExpressionState(template.Error, responseToken, true);

                        // A missing error token also comes back as an error, but with a null
                        // Result. Only a found, non-empty error token is returned.
                        if (errorResult.Result != null && !string.IsNullOrEmpty(errorResult.ErrorMsg))
                        {
                            return errorResult;
                        }
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(template.Error))
                    {
                        var error = GetExpressionState(template.Error, responseToken, true);

                        if (error.Result != null && !string.IsNullOrEmpty(error.ErrorMsg))
                        {
                            return error;
                        }
                    }

                    if (!string.IsNullOrEmpty(template.Success))
                    {
                        return GetExpressionState(template.Success, responseToken);
                    }
                }

                // Reached when no configured path resolved to a usable state.
                Log.Error($"Can't resolve response : {responseToken}");
                return new ResponseState { IsError = true, ErrorMsg = "Token not found" };
            }
            catch (Exception e)
            {
                Log.Error("Can't obtain a jsonPath from a response.", e);
                return new ResponseState { ErrorMsg = "Response processing error.", IsError = true };
            }
        }

        private static ResponseState GetExpressionState(string expression, JToken responseToken, bool isError = false)
        {
            var token = CombineTokens(expression, responseToken);

            if (token == null)
            {
                Log.Debug("Token " + expression + " is not found in response");
                return new ResponseState
                {
                    ErrorMsg = "Unexpected response, Token " + expression + " is not found in the response.",
                    IsError = true
                };
            }

            // In error mode a found token is itself the error: its text becomes ErrorMsg and no
            // JsonNode is kept.
            return new ResponseState
            {
                IsError = isError,
                Result = token,
                JsonNode = isError ? null : responseToken,
                ErrorMsg = isError ? token.ToString() : null
            };
        }

        private static ResponseState SearchExpressionStateForErrorValues(ResponseState state, IList<string> errorValues)
        {
            var token = state.Result;
            IList<JToken> array = token as JArray;

            // An array result is checked element by element, otherwise the single token is
            // checked. Matching is exact and case-sensitive, and the first hit wins.
            foreach (var value in array ?? new[] { token })
            {
                var sValue = value?.ToString();
                if (!string.IsNullOrEmpty(sValue) && errorValues.Contains(sValue))
                {
                    return new ResponseState
                    {
                        ErrorMsg = $"Error value \"{sValue}\" found in the response.",
                        IsError = true,
                        Result = token
                    };
                }
            }

            return new ResponseState
            {
                IsError = false,
                Result = token,
                JsonNode = state.JsonNode,
            };
        }

        private static JToken CombineTokens(string token, JToken node)
        {
            var selectedTokens = node.SelectTokens(token).ToList();
            // Several matches are wrapped in a new JArray; one match is returned as it is, and no
            // match gives null.
            if (selectedTokens.Count > 1)
            {
                return JArray.FromObject(selectedTokens);
            }
            return selectedTokens.FirstOrDefault();
        }

        private Settings ExtractSettings(JToken node, ReqRespDefinition msgDefs, List<IParserDataObject> objects)
        {
            if (msgDefs.ETLParams == null || !msgDefs.ETLParams.Any())
            {
                return null;
            }
            Settings settings = null;
            //look for Settings
            foreach (var o in objects)
            {
                // Matches on the simple runtime type name, so the caller's Settings object is
                // filled in place. Values set before a later invalid key aborts the loop stay set.
                if (o.GetType().Name.Equals("Settings"))
                {
                    settings = (Settings)o;
                    break;
                }
            }

            if (settings == null)
            {
                settings = new Settings();
            }

            foreach (var kvp in msgDefs.ETLParams)
            {
                if (!kvp.Key.Contains("Settings"))
                {
                    Log.Error(string.Format("Invalid destination {0}, ETL destinations should be inside Settings object.", kvp));
                    return null;
                }

                // The segment after the first dot names the setting, e.g. "Settings.Interval"
                // gives "Interval".
                var keyParts = kvp.Key.Split('.');

                var val = JsonParserUtils.GetParameter(kvp.Value, objects, isCritical: true, jsonToken: node);
                settings.SetToken(keyParts[1], val);
            }

            return settings;
        }
    }
}

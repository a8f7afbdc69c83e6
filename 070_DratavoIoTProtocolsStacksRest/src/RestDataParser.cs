/*
 * Turns a raw REST response body into a ResponseState, and builds request headers and URL lists
 * from a ReqRespDefinition plus a list of parser objects. Parse checks the shape of the text and
 * parses it into a JToken. It then copies the definition's parser input into a ResponseTemplate
 * and passes it to GetResponseState, which evaluates JSONPath expressions through
 * GetExpressionState and CombineTokens. Only a non-error state lets Parse write ETL parameters
 * into the objects and extract discovered devices. GetHeaders and GetUrl resolve parameter values
 * from the same objects, and the static logger is the only shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Dratavo.IoT.NetStandardCommon.Logging;
using Dratavo.IoT.Protocols.Stacks.Base.JsonParser;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;
using Dratavo.IoT.Protocols.Stacks.Rest.Utilities;
using Dratavo.IoT.Protocols.Utilities.Messages;
using Dratavo.IoT.Protocols.Utilities.PACommon.PayloadParser;

namespace Dratavo.IoT.Protocols.Stacks.Rest
{
    public class RestDataParser
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType!);

        /// <summary>
        /// Returns the evaluated state. The devices list stays null unless the response succeeded
        /// and the definition gives both a device id path and a type source.
        /// </summary>
        public static ResponseState Parse(string response, ReqRespDefinition msgDefs, List<BaseParserObject> objects, out List<DiscoveredDevice> devices)
        {
            // An out parameter must be set on every return path, so it is set first to cover the
            // early error returns.
            devices = null;

            if (string.IsNullOrEmpty(response))
            {
                return new ResponseState { ErrorMsg = "Empty response", IsError = true };
            }

            // Only spaces, newlines and carriage returns are trimmed, so a body that starts with a
            // tab fails the shape check below.
            response = response.Trim(new[] { ' ', '\n', '\r' });
            // Cheap bracket check before parsing: "ok" matches neither {} nor [] and is rejected
            // with its full text, while "{x}" passes here but fails JToken.Parse.
            if (!response.StartsWith("{") || !response.EndsWith("}"))
            {
                if (!response.StartsWith("[") || !response.EndsWith("]"))
                {
                    return new ResponseState { ErrorMsg = $"Non Json response: {response}", IsError = true };
                }
            }

            JToken responseToken;
            try
            {
                responseToken = JToken.Parse(response);
            }
            catch (Exception ex)
            {
                Log.Debug($"Not a valid json format {response}");
                return new ResponseState { ErrorMsg = ex.Message, IsError = true };
            }

            // When Response or ParserInput is missing, every template field is null and
            // GetResponseState falls through to its "Token not found" error.
            var template = new ResponseTemplate
            {
                Error = msgDefs.Response?.ParserInput?.Error,
                Success = msgDefs.Response?.ParserInput?.Success,
                SuccessValue = msgDefs.Response?.ParserInput?.SuccessValue,
                ErrorValues = msgDefs.Response?.ParserInput?.ErrorValues,
                ResultToken = msgDefs.Response?.ParserInput?.ResultToken
            };

            var result = GetResponseState(template, responseToken);

            if (!result.IsError)
            {
                // ETL values are assigned only on success, so the objects are not mutated by an
                // error response.
                JsonParserUtilsNG.AssignEtlParameters(responseToken, msgDefs.ETLParams, objects);
            }

            if (!result.IsError && !string.IsNullOrEmpty(msgDefs.DeviceIdPath))
            {
                // An id path alone is not enough: a type path or a default type is required, and a
                // fallback type path on its own does not enable extraction.
                if (!string.IsNullOrEmpty(msgDefs.DeviceTypePath) || !string.IsNullOrEmpty(msgDefs.DefaultDeviceType))
                {
                    devices = JsonParserUtilsNG.ExtractDevices(responseToken, msgDefs.DeviceIdPath, msgDefs.DeviceTypePath, msgDefs.FallbackDeviceTypePath, msgDefs.DefaultDeviceType);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null rather than an empty list when the definition has no header parameters, so
        /// callers must handle null.
        /// </summary>
        public static List<Tuple<string, string>> GetHeaders(List<BaseParserObject> objects, ReqRespDefinition msgDefs)
        {
            List<Tuple<string, string>> result = null;
            if (msgDefs.HeaderParams != null && msgDefs.HeaderParams.Any())
            {
                result = new List<Tuple<string, string>>();
                foreach (var header in msgDefs.HeaderParams)
                {
                    // Key and value are each looked up as a parameter, and the literal text is
                    // used when the lookup yields null.
                    var headerKey = JsonParserUtilsNG.GetParameterValue(header.Key, objects, null) ?? header.Key;
                    var headerValue = JsonParserUtilsNG.GetParameterValue(header.Value, objects, null) ?? header.Value;
                    result.Add(new Tuple<string, string>(headerKey, headerValue));
                }
            }
            return result;
        }

        /// <summary>
        /// The endpoint from UrlTemplate comes first, then one entry per UrlTemplateSet item in
        /// order. Blank results are dropped, so the list can be empty but is never null.
        /// </summary>
        public static List<string> GetUrl(List<BaseParserObject> objects, ReqRespDefinition msgDefs)
        {
            var list = new List<string>();
            var endpoint = JsonParserUtilsNG.GetEndpoint(objects, msgDefs.UrlParams, msgDefs.UrlTemplate);

            if (!string.IsNullOrWhiteSpace(endpoint))
            {
                list.Add(endpoint);
            }

            if (msgDefs.UrlTemplateSet == null)
            {
                return list;
            }

            foreach (var template in msgDefs.UrlTemplateSet)
            {
                var endpointItem = JsonParserUtilsNG.GetEndpoint(objects, msgDefs.UrlParams, template);

                if (!string.IsNullOrWhiteSpace(endpointItem))
                {
                    list.Add(endpointItem);
                }
            }

            return list;
        }

        public static JToken GetJsonToken(string data) => JsonParserUtils.GetJsonToken(data);

        /// <summary>
        /// With a ResultToken, a missing result is an error, then error values, then the success
        /// value, then the Error path are tried in that order. Without one, the Error path is tried
        /// before the Success path. Any case not returned falls through to a generic error.
        /// </summary>
        private static ResponseState GetResponseState(ResponseTemplate template, JToken responseToken)
        {
            try
            {
                if (!string.IsNullOrEmpty(template.ResultToken))
                {
                    var resultState = GetExpressionState(template.ResultToken, responseToken);
                    if (resultState.IsError)
                    {
                        Log.Debug($"Result jsonPath {template.ResultToken} is not found.");
                        return resultState;
                    }

                    if (!string.IsNullOrEmpty(template.ErrorValues))
                    {
                        // For example "500, 404,," becomes ["500","404"]: entries are trimmed and
                        // blanks are removed.
                        var errorValues = template.ErrorValues.Split(',').Select(x => x.Trim()).Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();
                        var errorState = SearchExpressionStateForErrorValues(resultState, errorValues);
                        // When no SuccessValue is configured, this state is final even if no error
                        // value matched, and it carries the result token as a success.
                        if (errorState.IsError || string.IsNullOrEmpty(template.SuccessValue))
                        {
                            return errorState;
                        }
                    }

                    if (!string.IsNullOrEmpty(template.SuccessValue))
                    {
                        // Compares the result token's string form. When several matches were
                        // combined into an array, its JSON text is compared, so a single expected
                        // value will not match.
                        if (resultState.Result?.ToString() == template.SuccessValue && !string.IsNullOrEmpty(template.Success))
                        {
                            var resultSuccessState = GetExpressionState(template.Success, responseToken);
                            if (!resultSuccessState.IsError)
                            {
                                return resultSuccessState;
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(template.Error))
                    {
                        var resultErrorState = GetExpressionState(template.Error, responseToken, true);
                        // A found error token whose text is empty, such as "", gives an empty
                        // ErrorMsg and is not treated as an error.
                        if (resultErrorState.Result != null && !string.IsNullOrEmpty(resultErrorState.ErrorMsg))
                        {
                            return resultErrorState;
                        }
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(template.Error))
                    {
                        var resultErrorState = GetExpressionState(template.Error, responseToken, true);
                        if (resultErrorState.Result != null && !string.IsNullOrEmpty(resultErrorState.ErrorMsg))
                        {
                            return resultErrorState;
                        }
                    }

                    if (!string.IsNullOrEmpty(template.Success))
                    {
                        return GetExpressionState(template.Success, responseToken);
                    }
                }

                Log.Error($"Can't resolve response : {responseToken}");
                return new ResponseState
                {
                    IsError = true,
                    ErrorMsg = $"Token not found"
                };
            }
            catch (Exception e)
            {
                // Exceptions thrown while evaluating, such as from an invalid JSONPath expression
                // in SelectTokens, become a generic processing error.
                Log.Error("Can't obtain a jsonPath from a response.", e);
                return new ResponseState { ErrorMsg = "Response processing error.", IsError = true };
            }
        }

        /// <summary>
        /// A missing token is always an error. When isError is true, a found token is also returned
        /// as an error, with its text as the message.
        /// </summary>
        private static ResponseState GetExpressionState(string expression, JToken responseToken, bool isError = false)
        {
            var resultToken = CombineTokens(expression, responseToken);
            if (resultToken == null)
            {
                Log.Debug($"Token {expression} is not found in response");
                return new ResponseState
                {
                    ErrorMsg = $"Unexpected response, Token {expression} is not found in the response.",
                    IsError = true
                };
            }

            return !isError
                ? new ResponseState
                {
                    IsError = false,
                    Result = resultToken,
                    JsonNode = responseToken
                } :
                new ResponseState
                {
                    IsError = true,
                    Result = resultToken,
                    ErrorMsg = resultToken.ToString()
                };
        }

        /// <summary>
        /// A single result is wrapped as a one-element list, so arrays and scalars are checked the
        /// same way. A null result is skipped by the empty check and yields a non-error state.
        /// </summary>
        private static ResponseState SearchExpressionStateForErrorValues(ResponseState state, IList<string> errorValues)
        {
            var token = state.Result;
            IList<JToken> array = token as JArray;
            var values = array ?? new[] { token };
            foreach (var value in values)
            {
                var valueString = value?.ToString();
                // Matching is exact and case-sensitive on the token's string form, so 404 as a
                // number matches the entry "404".
                if (!string.IsNullOrEmpty(valueString) && errorValues.Contains(valueString))
                {
                    return new ResponseState
                    {
                        ErrorMsg = $"Error value \"{valueString}\" found in the response.",
                        IsError = true,
                        Result = token
                    };
                }
            }

            return new ResponseState
            {
                IsError = false,
                Result = token,
                JsonNode = state.JsonNode
            };
        }

        /// <summary>
        /// Zero matches give null, one match gives that token, and several matches give a new
        /// JArray. For example "$.items[*].status" matching two items gives a two-element array.
        /// </summary>
        private static JToken CombineTokens(string token, JToken node)
        {
            var list = node.SelectTokens(token).ToList();

            if (list.Count > 1)
            {
                return JArray.FromObject(list);
            }

            return list.FirstOrDefault();
        }
    }
}

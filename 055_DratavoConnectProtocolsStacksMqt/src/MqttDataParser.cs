/*
 * Turns an incoming JSON response into a ResponseState for a notify definition, and builds publish
 * topics. Parse copies the definition's response settings into a ResponseInterpreter, and
 * GetResponseState then decides success or error by one of three rules. Only on success are ETL
 * parameters written into the shared parser objects and devices extracted. CombineTokens resolves
 * JSONPath expressions that may match several nodes.
 */
using BlushingPenguin.JsonPath;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base.JsonParser;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities.Definitions;
using Dratavo.Connect.Protocols.Utilities.Messages;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using static Dratavo.Connect.Common.Json.JsonSerializerUtilities;
using Dratavo.Connect.Protocols.Utilities.PACommon.PayloadParser;

namespace Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities
{
    public static class MqttDataParser
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly JsonSerializerOptions JsonSerializerOptions = DefaultOptions;

        public static string GetTopic(List<BaseParserObject> objects, string topicTemplate, Dictionary<string, string> topicParams, string prefix)
        {
            // The endpoint is built from the template and params, and a non-blank prefix is then
            // joined with a slash; for example, prefix "site1" and endpoint "dev/42" give
            // "site1/dev/42".
            var topic = JsonParserUtilsNG.GetEndpoint(objects, topicParams, topicTemplate);
            if (!string.IsNullOrWhiteSpace(prefix))
            {
                topic = prefix + "/" + topic;
            }
            return topic;
        }

        public static ResponseState? Parse(JsonNode node, NotifyDefinition msgDefs, List<BaseParserObject> objects, out List<DiscoveredDevice>? devices)
        {
            // devices stays null unless device extraction is configured and runs.
            devices = null;

            if (node == null)
            {
                return new ResponseState { IsError = true, ErrorMsg = "Empty response" };
            }

            // A definition without ResponseResult is read as not using response codes.
            var responseState = GetResponseState(new ResponseInterpreter
            {
                Error = msgDefs.ResponseResult?.Error,
                Success = msgDefs.ResponseResult?.Success,
                StateTokenSuccessValue = msgDefs.ResponseResult?.StateTokenSuccessValue,
                StateToken = msgDefs.ResponseResult?.StateToken,
                UseResponseCodes = msgDefs.ResponseResult?.UseResponseCodes ?? false,
                ResponseCodeMap = msgDefs.ResponseCodes
            }, node);

            Log.Debug(
                $"Is error {responseState?.IsError}; for {msgDefs.Name}, {msgDefs.ResponseResult?.StateToken} {msgDefs.ResponseResult?.StateTokenSuccessValue}");

            if (responseState == null)
            {
                return new ResponseState { IsError = true, ErrorMsg = "Can't interpret the response" };
            }
            if (responseState.IsError)
            {
                return responseState;
            }

            // This runs only after a successful state, so a failed response never writes ETL
            // values into objects.
            JsonParserUtilsNG.AssignEtlParameters(node, msgDefs.ETLParams, objects);

            // Because && binds tighter than ||, extraction runs when both paths are set, or
            // whenever a DeviceTypeTemplate is set, whatever the paths hold.
            if (!string.IsNullOrEmpty(msgDefs.DeviceIdPath) && !string.IsNullOrEmpty(msgDefs.DeviceTypePath) ||
                msgDefs.DeviceTypeTemplate != null)
            {
                Log.Debug($"Device info extraction for {msgDefs.DeviceIdPath} and {msgDefs.DeviceTypePath}");
                // Extract device info for auto-discovery
                devices = JsonParserUtilsNG.ExtractDevices(node, msgDefs);
                // A failed extraction turns the state into an error, but the state keeps its
                // Result and JsonNode.
                if (devices == null)
                {
                    responseState.IsError = true;
                    responseState.ErrorMsg = "Device info extraction failed";
                }
            }

            return responseState;
        }

        private static ResponseState? GetResponseState(ResponseInterpreter template, JsonNode node)
        {
            // Three rules are checked in order: numeric response codes, then a state token
            // compared with a success value, then the Error and Success JSONPaths.
            // UseResponseCodes with an empty StateToken falls through to the later rules.
            if (template.UseResponseCodes && !string.IsNullOrEmpty(template.StateToken))
            {
                // A missing token, or a non-integer value such as "OK", yields null, which Parse
                // reports as an uninterpretable response.
                if (!int.TryParse(node.SelectToken(template.StateToken)?.ToString(), out var responseCode))
                {
                    Log.Error($"Can't resolve response : {node}. code is not an integer in response");
                    return null;
                }

                // SuccessCodes is checked before ErrorCodes, so a code listed in both counts as
                // success. Both dictionaries are read here, so they are expected to be set in this
                // mode.
                if (template.ResponseCodeMap.SuccessCodes.TryGetValue(responseCode, out var successResult))
                {
                    return new ResponseState
                    {
                        IsError = false,
                        Result = node,
                        JsonNode = node
                    };
                }

                if (template.ResponseCodeMap.ErrorCodes.TryGetValue(responseCode, out var errorMsg))
                {
                    return new ResponseState
                    {
                        ErrorMsg = errorMsg,
                        IsError = true,
                        JsonNode = node,
                        Result = errorMsg
                    };
                }
                // A code found in neither map gives no error state at all; the response counts as
                // unresolvable.
                Log.Error($"Can't resolve response : {node}. Undefined code in response: {responseCode}");
                return null;
            }
            else if (!string.IsNullOrEmpty(template.StateTokenSuccessValue) && !string.IsNullOrEmpty(template.StateToken))
            {
                var result = node.SelectToken(template.StateToken);
                var resultString = result?.ToString();
                if (resultString == null)
                {
                    // This error carries no JsonNode, unlike the other error results.
                    return new ResponseState
                    {
                        ErrorMsg = "Result token " + template.StateToken + " is not found",
                        IsError = true
                    };
                }
                else if (!resultString.Equals(template.StateTokenSuccessValue))
                {
                    // The comparison is ordinal and case-sensitive. With StateToken "$.status" and
                    // success value "ok", a payload {"status":"OK"} fails, and its actual text
                    // "OK" becomes the ErrorMsg.
                    return new ResponseState
                    {
                        ErrorMsg = resultString,
                        IsError = true,
                        JsonNode = node
                    };
                }
                else
                {
                    // Without a Success path, the matched state token itself becomes the result.
                    JsonNode? resultNode = string.IsNullOrEmpty(template.Success) ? result : CombineTokens(template.Success, node);
                    return new ResponseState
                    {
                        IsError = false,
                        Result = resultNode,
                        JsonNode = node
                    };
                }
            }
            else
            {
                if (template.Error != null)
                {
                    // Error is checked before Success, so a payload that matches both counts as an
                    // error. An empty or missing error value leaves the decision to the Success
                    // path.
                    var error = CombineTokens(template.Error, node)?.ToString();

                    if (!string.IsNullOrEmpty(error))
                    {
                        return new ResponseState
                        {
                            ErrorMsg = error,
                            IsError = true,
                            JsonNode = node
                        };
                    }
                }

                if (!string.IsNullOrEmpty(template.Success))
                {
                    var result = CombineTokens(template.Success, node);
                    if (result != null)
                    {
                        return new ResponseState { IsError = false, Result = result, JsonNode = node };
                    }
                }
            }

            // Reached when no rule produced a state, for example when neither Error nor Success
            // matched anything.
            Log.Error($"Can't resolve response : {node}");
            return null;
        }

        private static JsonNode? CombineTokens(string token, JsonNode node)
        {
            // Several matches are serialized into one JSON array node; for example,
            // "$.items[*].id" over three items gives a three-element array. A single match is
            // returned as it is, and no match gives null.
            var tokens = node.SelectTokens(token).ToList();
            return tokens.Count > 1 ? JsonSerializer.SerializeToNode(tokens, JsonSerializerOptions) : tokens.FirstOrDefault();
        }
    }
}

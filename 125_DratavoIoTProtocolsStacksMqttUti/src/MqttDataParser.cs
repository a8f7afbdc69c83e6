/*
 * Builds publish topics and turns a JSON notification into a ResponseState plus any discovered
 * devices. Parse builds a ResponseInterpreter from a NotifyDefinition and passes it to
 * GetResponseState, which classifies the response as success or error. Only after a success does
 * Parse copy ETL parameters into the parser objects and, if configured, extract devices.
 * CombineTokens is shared by the success and error paths to resolve JSONPath expressions.
 */
namespace Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using BlushingPenguin.JsonPath;
using Dratavo.IoT.Common.Json;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Protocols.Stacks.Base.JsonParser;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;
using Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities.Definitions;
using Dratavo.IoT.Protocols.Utilities.Messages;
using Dratavo.IoT.Protocols.Utilities.PACommon.PayloadParser;

public static class MqttDataParser
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);
    private static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;

    /// <summary>
    /// The endpoint comes from the template and parameters. A prefix that is not blank is joined
    /// with a slash: prefix "site1" and endpoint "dev/42/cmd" give "site1/dev/42/cmd".
    /// </summary>
    public static string GetTopic(List<BaseParserObject> objects, string topicTemplate, Dictionary<string, string> topicParams, string prefix)
    {
        var endpoint = JsonParserUtilsNG.GetEndpoint(objects, topicParams, topicTemplate);

        if (!string.IsNullOrWhiteSpace(prefix))
        {
            endpoint = prefix + "/" + endpoint;
        }

        return endpoint;
    }

    /// <summary>
    /// devices stays null on every error return, and also when the definition asks for no device
    /// data. msgDefs must be non-null once node is non-null.
    /// </summary>
    public static ResponseState Parse(JsonNode node, NotifyDefinition msgDefs, List<BaseParserObject> objects, out List<DiscoveredDevice> devices)
    {
        devices = null;

        if (node == null)
        {
            return new ResponseState { ErrorMsg = "Empty response", IsError = true };
        }

        // A definition without ResponseResult is read as not using response codes.
        var responseState = GetResponseState(
            new ResponseInterpreter
            {
                Error = msgDefs.ResponseResult?.Error,
                Success = msgDefs.ResponseResult?.Success,
                StateTokenSuccessValue = msgDefs.ResponseResult?.StateTokenSuccessValue,
                StateToken = msgDefs.ResponseResult?.StateToken,
                UseResponseCodes = msgDefs.ResponseResult?.UseResponseCodes ?? false,
                ResponseCodeMap = msgDefs.ResponseCodes
            },
            node);
        Log.Debug($"Is error {responseState?.IsError}; for {msgDefs.Name}, {msgDefs.ResponseResult?.StateToken} {msgDefs.ResponseResult?.StateTokenSuccessValue}");

        // A null result means no mode of GetResponseState could classify the response.
        if (responseState == null)
        {
            return new ResponseState { ErrorMsg = "Can't interpret the response", IsError = true };
        }

        if (responseState.IsError)
        {
            return responseState;
        }

        // ETL parameters are written into objects only for responses judged successful.
        JsonParserUtilsNG.AssignEtlParameters(node, msgDefs.ETLParams, objects);

        // With only one of the two paths set and no DeviceTypeTemplate, nothing is extracted and
        // no error is raised.
        if ((!string.IsNullOrEmpty(msgDefs.DeviceIdPath) && !string.IsNullOrEmpty(msgDefs.DeviceTypePath)) || msgDefs.DeviceTypeTemplate != null)
        {
            Log.Debug($"Device info extraction for {msgDefs.DeviceIdPath} and {msgDefs.DeviceTypePath}");

            devices = JsonParserUtilsNG.ExtractDevices(node, msgDefs);

            // The success Result and JsonNode are kept, but the state is flipped to an error.
            if (devices == null)
            {
                responseState.IsError = true;
                responseState.ErrorMsg = "Device info extraction failed";
            }
        }

        return responseState;
    }

    /// <summary>
    /// Tries three modes in a fixed order, and the first that applies decides the outcome. The
    /// first compares numeric codes (UseResponseCodes plus StateToken). The second compares the
    /// state token with a success value. The third tries the Error paths and then the Success path.
    /// A null return means the response could not be classified.
    /// </summary>
    private static ResponseState GetResponseState(ResponseInterpreter template, JsonNode node)
    {
        if (template.UseResponseCodes && !string.IsNullOrEmpty(template.StateToken))
        {
            // The token text must parse as an int: "200" or 200 gives 200, while "OK" or a missing
            // token returns null.
            if (!int.TryParse(node.SelectToken(template.StateToken)?.ToString(), out var code))
            {
                Log.Error($"Can't resolve response : {node}. code is not an integer in response");
                return null;
            }

            // SuccessCodes is checked first, so a code listed in both tables counts as success.
            if (template.ResponseCodeMap.SuccessCodes.TryGetValue(code, out _))
            {
                return new ResponseState { IsError = false, Result = node, JsonNode = node };
            }

            // A mapped error code yields IsError true, with the mapped text as ErrorMsg and
            // Result.
            if (template.ResponseCodeMap.ErrorCodes.TryGetValue(code, out var error))
            {
                return new ResponseState
                {
                    ErrorMsg = error,
                    IsError = true,
                    JsonNode = node,
                    Result = error
                };
            }

            // A code found in neither table gives null instead of an error state.
            Log.Error($"Can't resolve response : {node}. Undefined code in response: {code}");
            return null;
        }

        if (!string.IsNullOrEmpty(template.StateTokenSuccessValue) &&
            !string.IsNullOrEmpty(template.StateToken))    // if this is defined, the response is defined by the following two templates.
        {
            // Used only when both StateToken and StateTokenSuccessValue are set. This mode always
            // returns, so the Error and Success paths are never tried.
            var ts = node.SelectToken(template.StateToken);
            var res = ts?.ToString();
            if (res == null)
            {
                return new ResponseState { ErrorMsg = "Result token " + template.StateToken + " is not found", IsError = true };
            }

            // The comparison is exact and case-sensitive. With success value "ok", a token of "OK"
            // becomes an error whose ErrorMsg is "OK".
            if (!res.Equals(template.StateTokenSuccessValue))
            {
                return new ResponseState { ErrorMsg = res, IsError = true, JsonNode = node };
            }

            // With no Success path, the Result is the state token node itself.
            var successResult = string.IsNullOrEmpty(template.Success) ? ts : CombineTokens(template.Success, node);
            return new ResponseState { IsError = false, Result = successResult, JsonNode = node };
        }

        // Error is tried before Success. Any non-empty text it yields makes the response an error,
        // even if Success would also match.
        if (template.Error != null)
        {
            var err = CombineTokens(template.Error, node)?.ToString();
            if (!string.IsNullOrEmpty(err))
            {
                return new ResponseState { ErrorMsg = err, IsError = true, JsonNode = node };
            }
        }

        // if error is not matched, try success:
        if (!string.IsNullOrEmpty(template.Success))
        {
            // A Success path that matches nothing falls through to the null return.
            var succ = CombineTokens(template.Success, node);
            if (succ != null)
            {
                return new ResponseState { IsError = false, Result = succ, JsonNode = node };
            }
        }

        Log.Error($"Can't resolve response : {node}");
        return null;
    }

    /// <summary>
    /// Several matches are serialized into one JSON array, one match is returned as it is, and no
    /// match returns null. For example, "$.errors[*].msg" matching "a" and "b" gives ["a","b"].
    /// </summary>
    private static JsonNode CombineTokens(string token, JsonNode node)
    {
        var nodes = node.SelectTokens(token).ToList();
        if (nodes.Count > 1)
        {
            return JsonSerializer.SerializeToNode(nodes, JsonSerializerOptions);
        }

        return nodes.FirstOrDefault();
    }
}

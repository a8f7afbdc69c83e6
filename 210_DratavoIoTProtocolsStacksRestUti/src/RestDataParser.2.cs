using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using BlushingPenguin.JsonPath;
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.Json;
using Dratavo.IoT.Common.JsonXmlUtilities;
using Dratavo.IoT.Protocols.Stacks.Base.JsonParser;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;
using Dratavo.IoT.Protocols.Utilities.PACommon;
using Dratavo.IoT.Protocols.Utilities.PACommon.PayloadParser;
using Dratavo.IoT.Protocols.Utilities.Messages;

namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities;

/// <summary>
/// Static helpers that turn a device or server web API reply into a ResponseState, copy reply
/// values into parameters and collect discovered devices.
/// </summary>
public class RestDataParser
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType!);
    private static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;

    /// <summary>
    /// XML replies are converted to JSON first so a single JSON path based parser handles both
    /// formats.
    /// </summary>
    public static ResponseState Parse(string response, ReqRespDefinition msgDefs, List<BaseParserObject> objects,
        out List<DiscoveredDevice> devices)
    {
        if (JsonXmlUtils.IsXml(response))
        {
            response = JsonXmlUtils.XmlToJson(response);
        }
        
        var state = ParseJson(response, msgDefs, objects, out devices);
        return state;
    }
    
    /// <summary>
    /// Returns null, not an empty list, when no header parameters are defined. Each key and value
    /// is resolved as a parameter name, and the literal text is used when no parameter matches.
    /// </summary>
    public static List<Tuple<string, string>> GetHeaders(List<BaseParserObject> objects, ReqRespDefinition msgDefs)
    {
        List<Tuple<string, string>> headers = null;
        if (msgDefs.HeaderParams != null && msgDefs.HeaderParams.Any())
        {
            headers = new List<Tuple<string, string>>();
            foreach (var item in msgDefs.HeaderParams)
            {
                var key = JsonParserUtilsNG.GetParameterValue(item.Key, objects) ?? item.Key;
                var value = JsonParserUtilsNG.GetParameterValue(item.Value, objects) ?? item.Value;
                headers.Add(new Tuple<string, string>(key, value));
            }
        }
        return headers;
    }
    
    /// <summary>
    /// The main UrlTemplate comes first, then one URL per entry of UrlTemplateSet in order.
    /// Templates that resolve to blank text are dropped, so the list can be empty.
    /// </summary>
    public static List<string> GetUrl(List<BaseParserObject> objects, ReqRespDefinition msgDefs)
    {
        List<string> result = new List<string>();
        
        string url = JsonParserUtilsNG.GetEndpoint(objects, msgDefs.UrlParams, msgDefs.UrlTemplate);
        if (!string.IsNullOrWhiteSpace(url))
        {
            result.Add(url);
        }
        
        if (msgDefs.UrlTemplateSet == null)
        {
            return result;
        }
        
        foreach (var template in msgDefs.UrlTemplateSet)
        {
            var parsedUrl = JsonParserUtilsNG.GetEndpoint(objects, msgDefs.UrlParams, template);
            if (!string.IsNullOrWhiteSpace(parsedUrl))
            {
                result.Add(parsedUrl);
            }
        }
        
        return result;
    }
    
    
    /// <summary>
    /// The order matters: the state is decided first, the disconnect flag is set on it, and only a
    /// non-error state allows parameter mapping and device discovery.
    /// </summary>
    private static ResponseState ParseJson(string response, ReqRespDefinition msgDefs, List<BaseParserObject> objects,
        out List<DiscoveredDevice> devices)
    {
        // The out value stays null unless discovery runs, so callers must handle a null device
        // list.
        devices = null;
        if (string.IsNullOrEmpty(response))
        {
            return new ResponseState {ErrorMsg = "Empty response", IsError = true};
        }

        // Trim the whitespace from the begging/ending of the response string.
        response = response.Trim(['\n', '\r', ' ']);
        
        if (!JsonXmlUtils.IsJson(response))
        {
            return new ResponseState {ErrorMsg = "Non Json response: " + response, IsError = true};
        }

        // `response` is actually a serialized JSON document in `string` form
        // when it reaches this part of execution. Because of that, we're forced
        // to parse it here in order to process it further down the line, built-in
        // methods provided by JsonNode or DotNet JSonPath trigger `JSonException` when
        // tokens aren't found. Even not able to be converted into primitive type.
        // This approach allows graceful fallback.
        JsonNode jsonToken;
        try
        {
            jsonToken = JsonNode.Parse(response);
        }
        catch (Exception ex)
        {
            Log.Debug($"Not a valid json format {response}");
            return new ResponseState { ErrorMsg = ex.Message, IsError = true };
        }
        
        // First, parse the json response
        var state = GetResponseState(msgDefs.Response?.ParserInput, jsonToken);
        // This runs even when the state is an error, so a failed reply can still report a
        // disconnected device.
        SetStateFlagIfDeviceIsDisconnected(msgDefs.Response, state, jsonToken);
        // Next, if the response is valid, map data from the json response to other parameters.
        if (!state.IsError)
        {
            JsonParserUtilsNG.AssignEtlParameters(jsonToken, msgDefs.ETLParams, objects);
        }
        // Finally, if the response is valid, search for discovered devices.
        if (!state.IsError && !string.IsNullOrEmpty(msgDefs.DeviceIdPath))
        {
            // Devices are extracted only when a type can be read from the reply or a default type
            // is configured.
            if (!string.IsNullOrEmpty(msgDefs.DeviceTypePath) || !string.IsNullOrEmpty(msgDefs.DefaultDeviceType))
            {
                devices = JsonParserUtilsNG.ExtractDevices(jsonToken, msgDefs);
            }
        }

        return state;
    }
    
    /// <summary>
    /// With a ResultToken, the result value is checked against ErrorValues and then SuccessValues
    /// before the Error and Success paths are tried. Without one, Error is checked before Success.
    /// Any exception becomes a generic error state.
    /// </summary>
    private static ResponseState GetResponseState(ResponseTemplate template, JsonNode responseToken)
    {
        try
        {
            // A null template throws here, and the catch block turns that into "Response
            // processing error."
            if (!string.IsNullOrEmpty(template.ResultToken))
            {
                var resultState = GetExpressionState(template.ResultToken, responseToken);
                if (resultState.IsError)
                {
                    Log.Debug($"Result jsonPath {template.ResultToken} is not found.");
                    return resultState;
                }

                // If only ErrorValues is set, a result that matches no error value counts as
                // success, with the result token as Result.
                if (!string.IsNullOrEmpty(template.ErrorValues))
                {
                    // For example, "500, 404,," splits into ["500", "404"], because entries are
                    // trimmed and empty ones are removed.
                    var errorValues = template.ErrorValues.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries).ToArray();
                    var errorValueMatchState = SearchExpressionStateForErrorValues(resultState, errorValues);
                    if (errorValueMatchState.IsError)
                    {
                        return errorValueMatchState;
                    }

                    if (string.IsNullOrEmpty(template.SuccessValues))
                    {
                        return errorValueMatchState;
                    }
                }

                if (!string.IsNullOrEmpty(template.SuccessValues))
                {
                    var successValues = template.SuccessValues.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries).ToArray();
                    var resultString = resultState.Result?.ToString();
                    // The Success path is tried only when the result text equals one of the
                    // success values. Otherwise control falls through to the Error path.
                    if (!string.IsNullOrEmpty(template.Success) && successValues.Any(x => x == resultString))
                    {
                        resultState = GetExpressionState(template.Success, responseToken);
                        if (!resultState.IsError)
                        {
                            return resultState;
                        }
                        // No else because we fall back to try the alternative Success/Error tokens again.
                    }
                }

                if (!string.IsNullOrEmpty(template.Error))
                {
                    resultState = GetExpressionState(template.Error, responseToken, isError: true);
                    // An Error match returns only when a token was found. A missing error token
                    // leaves the error state from the earlier attempt unused.
                    if (resultState.Result != null && !string.IsNullOrEmpty(resultState.ErrorMsg))
                    {
                        return resultState;
                    }
                    // No else because we fall back to try the alternative Success/Error tokens again.
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(template.Error))
                {
                    var resultState = GetExpressionState(template.Error, responseToken, isError: true);
                    if (resultState.Result != null && !string.IsNullOrEmpty(resultState.ErrorMsg))
                    {
                        return resultState;
                    }
                    // No else because we fall back to try the alternative Success/Error tokens again.
                }

                if (!string.IsNullOrEmpty(template.Success))
                {
                    return GetExpressionState(template.Success, responseToken);
                }
            }

            // This is reached when a ResultToken is set but neither the success nor the error path
            // produced a result.
            Log.Error($"Can't resolve response : {responseToken}");
            return new ResponseState { IsError = true, ErrorMsg = "Token not found" };
        }
        catch (Exception ex)
        {
            Log.Error("Can't obtain a jsonPath from a response.", ex);
            return new ResponseState { ErrorMsg = "Response processing error.", IsError = true };
        }
    }
    
    /// <summary>
    /// A found token with isError set still yields IsError true, and its text becomes ErrorMsg. A
    /// token that is not found is always an error, whatever isError says.
    /// </summary>
    private static ResponseState GetExpressionState(string expression, JsonNode responseToken, bool isError = false)
    {
        var resultToken = CombineTokens(expression, responseToken);
        if (resultToken == null)
        {
            Log.Debug($"Token {expression} is not found in response");
            return new ResponseState{ ErrorMsg = "Unexpected response, Token " + expression + " is not found in the response.", IsError = true};
        }
        if (!isError)
        {
            return new ResponseState {IsError = false, Result = resultToken, JsonNode = responseToken };
        }
        return new ResponseState {IsError = true, Result = resultToken, ErrorMsg = resultToken.ToString() };
    }

    /// <summary>
    /// Array results are checked element by element, and any element equal to an error value fails
    /// the whole reply. Null and empty elements never match.
    /// </summary>
    private static ResponseState SearchExpressionStateForErrorValues(ResponseState state, IList<string> errorValues)
    {
        var result = state.Result;
        IList<JsonNode> resultArray = result as JsonArray;
        resultArray ??= new List<JsonNode> { result };
        foreach (var resultToken in resultArray)
        {
            var resultString = resultToken?.ToString();
            if (!string.IsNullOrEmpty(resultString) && errorValues.Contains(resultString))
            {
                return new ResponseState {ErrorMsg = $"Error value \"{resultString}\" found in the response.", IsError = true, Result = result};
            }
        }

        return new ResponseState {IsError = false, Result = result, JsonNode = state.JsonNode };
    }
    
    /// <summary>
    /// Two or more matches are returned as a single JSON array node. One match is returned as is,
    /// and none gives null.
    /// </summary>
    private static JsonNode CombineTokens(string expression, JsonNode node)
    {
        var matchingTokens = node.GetMatchingTokens(expression);
        return matchingTokens.Count > 1
            ? JsonSerializer.SerializeToNode(matchingTokens, JsonSerializerOptions)
            : matchingTokens.FirstOrDefault();
    }
    
    /// <summary>
    /// Does nothing unless both the path and the expected value are configured. Otherwise a missing
    /// token or any other value marks the device as disconnected.
    /// </summary>
    private static void SetStateFlagIfDeviceIsDisconnected(RestResponse response, ResponseState state, JsonNode responseToken)
    {
        if (string.IsNullOrEmpty(response?.ParserInput?.ConnectionStatusPath) || string.IsNullOrEmpty(response.ParserInput.ConnectionStatusValue))
        {
            return;
        }

        // We don't use GetExpressionState method here on purpose, since it's supposed to extract a generic string from any node
        // while here we need to map a property value to a string. The goal of code below is to avoid custom processing for
        // checked property value, e.g. check that it's Boolean. But the value could be of any types.
        var tokens = responseToken.GetMatchingTokens(response.ParserInput.ConnectionStatusPath);
        if (tokens.Count > 1)
        {
            Log.Warn($"Multiple connection status token matches found (expected: 1, received: {tokens.Count}), using the first match");
        }

        var token = tokens.FirstOrDefault();
        
        // if token is deviceConnectionStatusPath is present and  and improperly set deviceDisconnected value set to true
        // if token is deviceConnectionStatusPath is absent and improperly set deviceDisconnected value set to true
        if (token != null && token.ToString() == response.ParserInput.ConnectionStatusValue)
        {
            state.IsDeviceDisconnected = false;
        }
        else
        {
            state.IsDeviceDisconnected = true;
        }
    }
}

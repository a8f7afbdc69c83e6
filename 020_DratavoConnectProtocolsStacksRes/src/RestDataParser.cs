/*
 * Turns a REST response payload into a ResponseState, a device list and updated parser objects,
 * and builds request URLs and headers from a message definition. Parse converts XML to JSON.
 * ParseJson then parses the text, classifies it as success or error through GetResponseState, and
 * sets the connection flag. Only on success does it assign ETL parameters and extract devices.
 * GetResponseState reads the result, error and success JSON paths of the response template, and
 * GetExpressionState and CombineTokens resolve each path into one node. Empty or invalid payloads,
 * missing paths and error values come back as ResponseState values with IsError set rather than as
 * exceptions.
 */
using System.Diagnostics;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.JsonXmlUtilities;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base.JsonParser;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;
using Dratavo.Connect.Protocols.Utilities.Messages;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PACommon.PayloadParser;
using Dratavo.Connect.Protocols.Utilities.PADefinitions;

namespace Dratavo.Connect.Protocols.Stacks.Rest.Utilities;

public class RestDataParser
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType!);
    /// <summary>
    /// Used only by CombineTokens when several matches are packed into one array node.
    /// </summary>
    private static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;

    /// <summary>
    /// XML is converted first so that ParseJson only has to deal with JSON. The devices out value
    /// is left null unless the response succeeds and device paths are configured.
    /// </summary>
    public static ResponseState Parse(string response, ReqRespDefinition msgDefs, List<BaseParserObject> objects, out List<DiscoveredDevice> devices)
    {
        //1st step: Convert response payload xml format to json
        if (JsonXmlUtils.IsXml(response))
        {
            response = JsonXmlUtils.XmlToJson(response);
        }
        //2nd step: Parse/interpret response using defined msg format. Result could be internal error(eg:wrong tokenpaths) or errorRespState(wrongresponse)
        return ParseJson(response, msgDefs, objects, out devices);
    }

    public static List<Tuple<string, string>>? GetHeaders(List<BaseParserObject> objects, ReqRespDefinition msgDefs)
    {
        // Stays null, not an empty list, when the definition has no header parameters, so callers
        // must allow for null.
        List<Tuple<string, string>>? headers = null;
        if (msgDefs.HeaderParams != null && msgDefs.HeaderParams.Any())
        {
            headers = new List<Tuple<string, string>>();
            foreach (var h in msgDefs.HeaderParams)
            {
                // Key and value are each resolved from the parser objects, and each falls back to
                // its literal template text when no value is found, so unmatched entries are sent
                // as written.
                var key = JsonParserUtilsNG.GetParameterValue(h.Key, objects) ?? h.Key;
                var value = JsonParserUtilsNG.GetParameterValue(h.Value, objects) ?? h.Value;
                headers.Add(new Tuple<string, string>(key, value));
            }
        }

        return headers;
    }

    public static List<string> GetUrl(List<BaseParserObject> objects, ReqRespDefinition msgDefs)
    {
        var urls = new List<string>();

        // The main template goes first, followed by one URL per entry of UrlTemplateSet in order.
        // Blank results are dropped, so the list can be empty.
        var baseUrl = JsonParserUtilsNG.GetEndpoint(objects, msgDefs.UrlParams, msgDefs.UrlTemplate);
        if (!string.IsNullOrWhiteSpace(baseUrl))
        {
            urls.Add(baseUrl);
        }

        if (msgDefs.UrlTemplateSet == null)
        {
            return urls;
        }

        foreach (var uptSetting in msgDefs.UrlTemplateSet)
        {
            var uptUrl = JsonParserUtilsNG.GetEndpoint(objects, msgDefs.UrlParams, uptSetting);
            if (!string.IsNullOrWhiteSpace(uptUrl))
            {
                urls.Add(uptUrl);
            }
        }

        return urls;
    }

    #region Private/protected methods

    private static ResponseState ParseJson(string response, ReqRespDefinition msgDefs, List<BaseParserObject> objects, out List<DiscoveredDevice> devices)
    {
        // Set before any early return so that the out parameter is assigned on every path.
        devices = null;
        if (string.IsNullOrEmpty(response))
        {
            return new ResponseState { ErrorMsg = "Empty response", IsError = true };
        }

        // Only spaces, carriage returns and line feeds are trimmed. Other whitespace such as tabs
        // stays and is left to IsJson to judge.
        response = response.Trim(' ', '\n', '\r');
        if (!JsonXmlUtils.IsJson(response))
        {
            return new ResponseState { ErrorMsg = $"Non Json response: {response}", IsError = true };
        }

        JsonNode json;
        try
        {
            json = JsonNode.Parse(response);
        }
        catch (Exception ex)
        {
            // The exception message goes into the returned state, while the raw payload is logged
            // only at debug level.
            Log.Debug($"Not a valid json format {response}");
            return new ResponseState { ErrorMsg = ex.Message, IsError = true };
        }

        var state = GetResponseState(msgDefs.Response?.ParserInput, json);
        // Runs even when the state is an error, so the connection flag is set for failed responses
        // too.
        SetStateFlagIfDeviceIsDisconnected(msgDefs.Response, state, json);

        if (!state.IsError)
        {
            //ETL-Assign parameters
            JsonParserUtilsNG.AssignEtlParameters(json, msgDefs.ETLParams, objects);
        }

        // Devices are extracted only when an id path exists together with either a type path or a
        // default type. Otherwise devices stays null.
        if (!state.IsError
            && !string.IsNullOrEmpty(msgDefs.DeviceIdPath)
            && (!string.IsNullOrEmpty(msgDefs.DeviceTypePath) || !string.IsNullOrEmpty(msgDefs.DefaultDeviceType)))
        {
            devices = JsonParserUtilsNG.ExtractDevices(json, msgDefs);
        }

        return state;
    }

    /// <summary>
    /// With a ResultToken, the result value is checked against ErrorValues and then SuccessValues.
    /// If it matches neither, the Error path is tried and then "Token not found" is returned.
    /// Example: ErrorValues "FAIL", SuccessValues "OK" and a result of "PENDING" hits neither list,
    /// so the result is an error unless the Error path resolves. Without a ResultToken, the Error
    /// path wins if present, or else the Success path decides. Any exception becomes a generic
    /// processing error.
    /// </summary>
    private static ResponseState GetResponseState(ResponseTemplate template, JsonNode responseToken)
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
                    // Comma list with entries trimmed and empties removed, so "FAIL, ERR," yields
                    // FAIL and ERR. Matching is exact and case-sensitive on the node's text.
                    var errorValues = template.ErrorValues.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                    var state = SearchExpressionStateForErrorValues(resultState, errorValues);

                    // Returns here whenever an error value matched. It also returns when no
                    // success values are configured, and in that case a non-matching result counts
                    // as success.
                    if (state.IsError
                        || string.IsNullOrEmpty(template.SuccessValues))
                    {
                        if (state.IsError && !string.IsNullOrEmpty(template.Error))
                        {
                            var errorState = GetExpressionState(template.Error, responseToken, true);
                            if (errorState.Result != null && !string.IsNullOrEmpty(errorState.ErrorMsg))
                            {
                                state.Result ??= errorState.Result;
                                // Both messages are joined, e.g. Error value "FAIL" found in the
                                // response. and <error path text>.
                                state.ErrorMsg = string.IsNullOrEmpty(state.ErrorMsg)
                                    ? errorState.ErrorMsg
                                    : state.ErrorMsg + " and " + errorState.ErrorMsg;
                            }
                        }

                        return state;
                    }
                }

                if (!string.IsNullOrEmpty(template.SuccessValues))
                {
                    var successValues = template.SuccessValues.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                    var resultString = resultState.Result?.ToString();

                    // The Success path is read only when the result text equals one of the listed
                    // success values. If that path is missing, control falls through to the Error
                    // path check.
                    if (!string.IsNullOrEmpty(template.Success)
                        && successValues.Any(x => x == resultString))
                    {
                        var successState = GetExpressionState(template.Success, responseToken);
                        if (!successState.IsError)
                        {
                            return successState;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(template.Error))
                {
                    var errorState = GetExpressionState(template.Error, responseToken, true);
                    if (errorState.Result != null && !string.IsNullOrEmpty(errorState.ErrorMsg))
                    {
                        return errorState;
                    }
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(template.Error))
                {
                    var errorState = GetExpressionState(template.Error, responseToken, true);
                    if (errorState.Result != null && !string.IsNullOrEmpty(errorState.ErrorMsg))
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
            return new ResponseState { IsError = true, ErrorMsg = "Token not found" };
        }
        catch (Exception ex)
        {
            Log.Error("Can't obtain a jsonPath from a response.", ex);
            return new ResponseState { ErrorMsg = "Response processing error.", IsError = true };
        }
    }

    private static ResponseState GetExpressionState(string expression, JsonNode responseToken, bool isError = false)
    {
        // A path matching several nodes yields one JSON array, a single match yields that node,
        // and no match is reported as an error state.
        var combinedToken = CombineTokens(expression, responseToken);
        if (combinedToken == null)
        {
            Log.Debug($"Token {expression} is not found in response");
            return new ResponseState { ErrorMsg = "Unexpected response, Token " + expression + " is not found in the response.", IsError = true };
        }

        // With isError set, a found token is still an error and its text becomes the message.
        // Callers use this for error-description paths, so a present error field means failure.
        return isError
            ? new ResponseState { IsError = true, Result = combinedToken, ErrorMsg = combinedToken.ToString() }
            : new ResponseState { IsError = false, Result = combinedToken, JsonNode = responseToken };
    }

    private static ResponseState SearchExpressionStateForErrorValues(ResponseState state, IList<string> errorValues)
    {
        var nodeToken = state.Result;
        // A JSON array result is scanned element by element, and any other node, including null,
        // is wrapped as a one-item list. For example, ["OK","FAIL"] with error value FAIL is an
        // error.
        IList<JsonNode?> nodeList = nodeToken as IList<JsonNode?> ?? new List<JsonNode?>() { nodeToken };

        foreach (var node in nodeList)
        {
            var itemString = node?.ToString();
            if (!string.IsNullOrEmpty(itemString) && errorValues.Contains(itemString))
            {
                return new ResponseState
                {
                    ErrorMsg = $"Error value \"{itemString}\" found in the response.",
                    IsError = true,
                    Result = nodeToken
                };
            }
        }

        return new ResponseState { IsError = false, Result = nodeToken, JsonNode = state.JsonNode };
    }

    private static JsonNode? CombineTokens(string expression, JsonNode node)
    {
        var matchingTokens = node.GetMatchingTokens(expression);
        if (matchingTokens.Count > 1)
        {
            // Example: a path matching "a" and "b" returns the array ["a","b"], so callers always
            // receive at most one node.
            return JsonSerializer.SerializeToNode(matchingTokens, JsonSerializerOptions);
        }

        return matchingTokens.FirstOrDefault();
    }

    private static void SetStateFlagIfDeviceIsDisconnected(RestResponse response, ResponseState state, JsonNode responseToken)
    {
        // The flag is left untouched unless both the path and the expected value are configured.
        if (string.IsNullOrEmpty(response.ParserInput.ConnectionStatusPath) ||
            string.IsNullOrEmpty(response.ParserInput.ConnectionStatusValue))
        {
            return;
        }

        var tokenResult = responseToken.GetMatchingTokens(response.ParserInput.ConnectionStatusPath);
        if (tokenResult.Count > 1)
        {
            Log.Warn($"Multiple connection status token matches found (expected: 1, received: {tokenResult.Count}), using the first match");
        }

        var statusToken = tokenResult.FirstOrDefault();
        // The device counts as connected only when the first match's text equals the configured
        // value exactly. A missing token or any other value marks it disconnected.
        if (statusToken is not null && statusToken.ToString() == response.ParserInput.ConnectionStatusValue)
        {
            state.IsDeviceDisconnected = false;
        }
        else
        {
            state.IsDeviceDisconnected = true;
        }
    }
    #endregion
}

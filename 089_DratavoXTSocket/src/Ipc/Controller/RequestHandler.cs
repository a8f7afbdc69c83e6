/*
 * Answers a batch of data requests under a lock, between the feature's pre- and post-collection
 * hooks. Plain keys go to a collector built by the factory. Keys starting with $ are split by a
 * regex into a main key and a JSON path; the main key is collected, and the path is then applied
 * to its JSON value. Main-key results are cached per batch by the request's JSON form, so a
 * repeated main key is collected once. ErrorHandler turns exceptions into responses, per key where
 * possible and for the whole batch otherwise.
 */
using Microsoft.Extensions.Logging;
using Dratavo.XTSocket.Ipc.Enums;
using Dratavo.XTSocket.Ipc.Interfaces;
using Dratavo.XTSocket.Ipc.Models;
using Dratavo.XTSocket.Ipc.Utils;
using Dratavo.XTSocket.Transform.Collectors.Factories.Interfaces;
using Dratavo.XTSocket.Transform.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dratavo.XTSocket.Error.Validation.request;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Dratavo.XTSocket.Ipc.Controller;

internal class RequestHandler(
    IFeature iFeature,
    IDataCollectorController collectorController,
    IDataCollectorFactory dataCollectorFactory,
    ErrorHandler errorHandler,
    ILogger<RequestHandler> logger = null) : IRequestHandler
{
    private IFeature feature = iFeature;
    private IDataCollectorController collectorController = collectorController;
    private IDataCollectorFactory dataCollectorFactory = dataCollectorFactory;
    private ErrorHandler errorHandler = errorHandler;
    /// <summary>
    /// Group 1 is the name after "$." up to the first dot or bracket, and group 2 is the rest: for
    /// "$.info.name[0]" these are "info" and ".name[0]".
    /// </summary>
    private readonly Regex regex = new(@"\$\.([^.\[]+)(.*)");
    private readonly ILogger<RequestHandler> logger = logger ?? Microsoft.Extensions.Logging.Abstractions.NullLogger<RequestHandler>.Instance;
    /// <summary>
    /// Serializes whole batches so the hooks and collections of two concurrent callers never
    /// interleave.
    /// </summary>
    private readonly object getDataLock = new();

    public Dictionary<string, XTSResponse> ProcessRequests(List<Request> requests)
    {
        var dataMap = new Dictionary<string, XTSResponse>();
        // Local to each call, so every batch collects afresh.
        var mainKeyDataMap = new Dictionary<string, XTSResponse>();

        // The lambda's null return is unused; err matters only when the block threw. If it threw
        // after some keys were filled, the partial map is returned below.
        var err = errorHandler.HandleError(RequestType.RequestData.ToString(), () => {
            lock (getDataLock)
            {
                feature.OnPreGetData();
                foreach (var request in requests)
                {
                    logger.LogDebug(message: "Processing request with key: {key}", request.key);
                    // Keys beginning with $ take the sub-key path; all others are collected
                    // directly.
                    var response = request.key.StartsWith("$") ? ProcessSubKeyRequest(request, mainKeyDataMap) : ProcessMainKeyRequest(request, mainKeyDataMap);
                    // A key repeated in the batch keeps only its last response.
                    dataMap[request.key] = response;
                }

                feature.OnPostGetData();
                return null;
            }
        });

        // An empty request list also lands here, and an empty map is returned.
        if (dataMap.Count > 0)
        {
            return dataMap;
        }

        foreach (var request in requests)
        {
            dataMap[request.key] = new XTSResponse(request.key, null, err.error);
        }

        return dataMap;
    }

    private XTSResponse ProcessSubKeyRequest(Request request, Dictionary<string, XTSResponse> mainKeyDataMap)
    {
        // A $-key the regex cannot match, such as "$x", yields empty groups, so an empty main key
        // is collected.
        var match = regex.Match(request.key);

        var mainKey = match.Groups[1].Value;
        var subKey = match.Groups[2].Value;
        var mainKeyRequest = new Request(mainKey, request.inputs);
        var mainResponse = ProcessMainKeyRequest(mainKeyRequest, mainKeyDataMap);

        if (!string.IsNullOrEmpty(subKey) && mainResponse.error == null)
        {
            return errorHandler.HandleError(request.key, () => ProcessSubKeyResponse(mainResponse, subKey));
        }

        // With no path after the main key, such as "$.info", or a failed main collection, the main
        // value and error are returned under the requested key.
        return new XTSResponse(request.key, mainResponse.value, mainResponse.error);
    }

    private XTSResponse ProcessMainKeyRequest(Request request, Dictionary<string, XTSResponse> mainKeyDataMap)
    {
        string jsonRequest = request.ToJSON();
        // A hit returns the cached response, whether it carries a value or an error.
        if (mainKeyDataMap.TryGetValue(jsonRequest, out var mainResponse))
        {
            return mainResponse;
        }

        // Failures in building or running the collector become a response through HandleError and
        // are cached just like a success.
        mainKeyDataMap[jsonRequest] = errorHandler.HandleError(request.key, () => collectorController.Execute(dataCollectorFactory.Create(request)));
        return mainKeyDataMap[jsonRequest];
    }

    private static string ProcessSubKeyResponse(XTSResponse response, string subKey)
    {
        try
        {
            // The path is rebuilt by prefixing $, so ".name[0]" becomes "$.name[0]" against the
            // main value; a null value or no match serializes as null.
            var value = response.value != null ? JToken.Parse(response.value).SelectToken($"${subKey}") : null;
            return JsonConvert.SerializeObject(value);
        }
        catch (JsonException)
        {
            // Both unparsable main JSON and an invalid path surface as this exception, naming the
            // full requested path.
            throw new InvalidJsonPathException($"$.{response.key}{subKey}", Common.Error.XTSStatus.XTS_E_VALID_INVALID_JSON_PATH);
        }
    }
}

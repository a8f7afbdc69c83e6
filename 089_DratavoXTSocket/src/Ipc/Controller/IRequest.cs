/*
 * In-process implementation of the Ipc contract that serves a feature provider directly. The
 * constructor builds the feature directory into a shared XTSApplication. Each call is then routed
 * to the data-collector or XTS controller inside ErrorHandler.HandleError, so failures come back
 * inside the XTSResponse. RequestData also runs the provider's pre- and post-hooks around the
 * per-key collection.
 */
using Newtonsoft.Json.Linq;
using Dratavo.XTSocket.Ipc.interfaces;
using Dratavo.XTSocket.Ipc.models;
using Dratavo.XTSocket.Ipc.utils;
using Dratavo.XTSocket.Transform;
using Dratavo.XTSocket.Transform.collectors;
using Dratavo.XTSocket.Transform.controllers;
using Dratavo.XTSocket.Transform.feature;

namespace Dratavo.XTSocket.Ipc.controller;

internal class IRequest : Disposable, interfaces.Ipc
{
    private readonly DataCollectorController dcController;
    private readonly XTSController xtsController;
    /// <summary>
    /// Shared state read by the collectors and controllers. It holds the validation flag and the
    /// provider whose hooks RequestData invokes.
    /// </summary>
    private readonly XTSApplication app = new XTSApplication();

    public IRequest(Transform.interfaces.IFeature iFeature)
    {
        // The builder receives app and the provider's settings. Later reads of
        // app.disableDataValidation and app.iFeature rely on what Build records in app.
        new FeatureDirectory
            .Builder(app)
            .DisableDataValidation(iFeature.disableDataValidation)
            .Version(iFeature.Version)
            .AdvertiseDataList(iFeature.Features)
            .Build(iFeature);

        dcController = new DataCollectorController();
        xtsController = new XTSController(app);
    }

    public XTSResponse GetSchema()
    {
        Dratavo.XTSocket.utils.Log.I("IRequest", "GetSchema");
        return ErrorHandler.HandleError("GetSchema", () =>
        {
            return dcController.Execute(new SchemaCollector(app));
        });
    }

    public XTSResponse Subscribe(List<string> values)
    {
        Dratavo.XTSocket.utils.Log.I("IRequest", "Subscribe");
        return ErrorHandler.HandleError("Subscribe", () =>
        {
            xtsController.Subscribe(values);
            // The lambda yields null because subscribing returns no data.
            return null;
        });
    }

    public XTSResponse Init(JObject parameters)
    {
        Dratavo.XTSocket.utils.Log.I("IRequest", "Init");
        return ErrorHandler.HandleError("Init", () =>
        {
            xtsController.Init(parameters);
            return null;
        });
    }

    public XTSResponse GetInfo(List<models.Request> attributes)
    {
        Dratavo.XTSocket.utils.Log.I("IRequest", "GetInfo");
        return ErrorHandler.HandleError("GetInfo", () =>
        {
            return dcController.Execute(new InfoCollector(app, attributes));
        });
    }

    public Dictionary<string, XTSResponse> RequestData(List<models.Request> requests)
    {
        Dratavo.XTSocket.utils.Log.I("IRequest", "RequestData");
        // Keeps the first request for each key, so ToDictionary below cannot fail on a duplicate
        // key.
        var distinctRequests = requests.DistinctBy(request => request.key).ToList();
        var preResult = HandlePreGetData(distinctRequests);
        // If the pre-hook fails, every request gets its error and no data is collected.
        if (preResult != null) return preResult;
        // Each key runs in its own HandleError call, so one failing collector does not affect the
        // other keys. Disabled validation picks SimpleDataCollector instead of DataCollector.
        var result = distinctRequests.ToDictionary(
                request => request.key,
                request => ErrorHandler.HandleError(request.key, () =>
                    dcController.Execute(
                        app.disableDataValidation
                            ? new Transform.collectors.SimpleDataCollector(app, request)
                            : new Transform.collectors.DataCollector(app, request)
                    )
                )
            );
        // The post-hook runs after all collection; if it fails, its error replaces every collected
        // result.
        return HandlePostGetData(distinctRequests) ?? result;
    }

    public XTSResponse RegisterCallBack(interfaces.IResponse callback)
    {
        Dratavo.XTSocket.utils.Log.I("IRequest", "RegisterCallBack");
        return ErrorHandler.HandleError("RegisterCallBack", () =>
        {
            throw new NotImplementedException();
        });
    }

    public XTSResponse UnregisterCallBack()
    {
        Dratavo.XTSocket.utils.Log.I("IRequest", "UnregisterCallBack");
        return  ErrorHandler.HandleError("UnregisterCallBack", () =>
        {
            throw new NotImplementedException();
        });
    }

    public XTSResponse IsValidationEnabled()
    {
        // Returns the validation state as serialized JSON, for example the string true when
        // disableDataValidation is false.
        return ErrorHandler.HandleError("IsValidationEnabled", () =>
            Newtonsoft.Json.JsonConvert.SerializeObject(!app.disableDataValidation)
    );
    }

    public XTSResponse GetSocketVersion()
    {
        return ErrorHandler.HandleError("GetSocketVersion", () =>
            Newtonsoft.Json.JsonConvert.SerializeObject(XTSocket.GetSocketVersionName())
        );
    }

    /// <summary>
    /// Returns null when the hook succeeds, which RequestData reads as permission to continue.
    /// </summary>
    private Dictionary<string, XTSResponse>? HandlePreGetData(IEnumerable<models.Request> requests)
    {
        Dratavo.XTSocket.utils.Log.D("IRequest", "HandlePreGetData");
        var result = ErrorHandler.HandleError("preGet", () => {
            app.iFeature.OnPreGetData();
            return null;
        });
        return result.error != null ? SetErrorForAll(requests, result.error) : null;
    }

    private Dictionary<string, XTSResponse>? HandlePostGetData(IEnumerable<models.Request> requests)
    {
        Dratavo.XTSocket.utils.Log.D("IRequest", "HandlePostGetData");
        var result = ErrorHandler.HandleError("postGet", () => {
            app.iFeature.OnPostGetData();
            return null;
        });
        return result.error != null ? SetErrorForAll(requests, result.error) : null;
    }

    /// <summary>
    /// Builds one response per key with no data and the same shared error. Keys must be unique,
    /// which the deduplication in RequestData ensures.
    /// </summary>
    private static Dictionary<string, XTSResponse> SetErrorForAll(IEnumerable<models.Request> requests, Error.XTSException error)
    {
        Dratavo.XTSocket.utils.Log.D("IRequest", "SetErrorForAll");
        return requests.ToDictionary(request => request.key, request => new XTSResponse(request.key, null, error));
    }

    protected override void DisposeManaged() { }
}

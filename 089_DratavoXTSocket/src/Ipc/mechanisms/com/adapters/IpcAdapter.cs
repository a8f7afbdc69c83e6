/*
 * Presents a late-bound service object as the typed Ipc interface. The constructor looks up each
 * service method by name once, and every call then invokes the matching MethodInfo on the object.
 * Lists of Request and the Init parameters are sent as JSON strings, and string results are parsed
 * back with XTSResponse.FromJSON. Disposal clears the object reference, after which any call
 * throws ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Versioning;
using Dratavo.XTSocket.Ipc.controller;
using Dratavo.XTSocket.Ipc.interfaces;
using Dratavo.XTSocket.Ipc.models;
using Dratavo.XTSocket.Ipc.utils;
using Dratavo.XTSocket.Error.reflection;
using Dratavo.XTSocket.utils;

namespace Dratavo.XTSocket.Ipc.mechanisms.com.adapters;

using Ipc = Dratavo.XTSocket.Ipc.interfaces.Ipc;

internal class IpcAdapter : Disposable, Ipc
{
    /// <summary>
    /// This field is not readonly because DisposeUnmanaged sets it to null, and Invoke and
    /// XTSInvoke treat null as disposed.
    /// </summary>
    private object serviceObj;

    private readonly MethodInfo getInfoMethod;
    private readonly MethodInfo getSchemaMethod;
    private readonly MethodInfo initMethod;
    private readonly MethodInfo registerCallBackMethod;
    private readonly MethodInfo requestDataMethod;
    private readonly MethodInfo subscribeMethod;
    private readonly MethodInfo unregisterCallBackMethod;
    private readonly MethodInfo isValidationEnabledMethod;
    private readonly MethodInfo getSocketVersionMethod;

    public IpcAdapter(object serviceObject)
    {
        Log.D("IpcAdapter", $"Constructor: {serviceObject}");

        serviceObj = serviceObject;

        Type type = serviceObj.GetType();
        // GetMethod returns null when the service has no public method of that name, so any of
        // these fields may be null. For example, on a service without GetSocketVersion that field
        // is null, and GetSocketVersion returns null through XTSInvoke without calling anything.
        getSchemaMethod = type.GetMethod(nameof(GetSchema));
        getInfoMethod = type.GetMethod(nameof(GetInfo));
        subscribeMethod = type.GetMethod(nameof(Subscribe));
        initMethod = type.GetMethod(nameof(Init));
        requestDataMethod = type.GetMethod(nameof(RequestData));
        registerCallBackMethod = type.GetMethod(nameof(RegisterCallBack));
        unregisterCallBackMethod = type.GetMethod(nameof(UnregisterCallBack));
        isValidationEnabledMethod = type.GetMethod(nameof(IsValidationEnabled));
        getSocketVersionMethod = type.GetMethod(nameof(GetSocketVersion));
    }

    public XTSResponse GetSchema()
    {
        Log.D("IpcAdapter", nameof(GetSchema));

        return XTSInvoke(getSchemaMethod);
    }

    public XTSResponse Subscribe(List<string> values)
    {
        Log.D("IpcAdapter", nameof(Subscribe));

        return XTSInvoke(subscribeMethod, values);
    }

    public XTSResponse GetInfo(List<Request> attributes)
    {
        Log.D("IpcAdapter", nameof(GetInfo));

        // Each Request is serialized with ToJSON, so the service receives a List<string> holding
        // one JSON text per attribute, in the original order.
        return XTSInvoke(getInfoMethod, new List<string>(attributes.Select(x => x.ToJSON())));
    }

    public XTSResponse Init(Newtonsoft.Json.Linq.JObject parameters)
    {
        Log.D("IpcAdapter", nameof(Init));

        // The JObject is passed as the JSON text produced by ToString, not as an object.
        return XTSInvoke(initMethod, parameters.ToString());
    }

    public Dictionary<string,XTSResponse> RequestData(List<Request> requests)
    {
        Log.D("IpcAdapter", nameof(RequestData));

        // This guard is needed because Invoke, unlike XTSInvoke, does not accept a null
        // MethodInfo.
        if (requestDataMethod == null)
            return null;

        // Any return value that is not a Dictionary<string,string>, including null, makes the
        // method return null; otherwise each value is parsed into an XTSResponse under the same
        // key.
        if (Invoke(requestDataMethod, new List<string>(requests.Select(x => x.ToJSON()))) is
            Dictionary<string,string> results)
        {
            return results.ToDictionary(entry => entry.Key, entry => XTSResponse.FromJSON(entry.Value));
        }

        return null;
    }

    public XTSResponse RegisterCallBack(IResponse callback)
    {
        Log.D("IpcAdapter", nameof(RegisterCallBack));

        // The callback object is handed to the service as it is, with no JSON conversion.
        return XTSInvoke(registerCallBackMethod, callback);
    }

    public XTSResponse UnregisterCallBack()
    {
        Log.D("IpcAdapter", nameof(UnregisterCallBack));

        return XTSInvoke(unregisterCallBackMethod);
    }

    public XTSResponse IsValidationEnabled()
    {
        Log.D("IpcAdapter", nameof(IsValidationEnabled));

        return XTSInvoke(isValidationEnabledMethod);
    }
    
    public XTSResponse GetSocketVersion()
    {
        Log.D("IpcAdapter", nameof(GetSocketVersion));

        return XTSInvoke(getSocketVersionMethod);
    }

    private object Invoke(MethodInfo method, params object[] args)
    {
        Log.D("IpcAdapter", "Invoke");

        if (serviceObj == null)
            throw new ObjectDisposedException(nameof(serviceObj));

        return method.Invoke(serviceObj, args);
    }

    private XTSResponse XTSInvoke(MethodInfo method, params object[] args)
    {
        if (serviceObj == null)
            throw new ObjectDisposedException(nameof(serviceObj));

        // The as cast turns any non-string result into null, and a null result comes back as a
        // null response instead of failing in FromJSON.
        var result = method?.Invoke(serviceObj, args) as string;

        Log.D("IpcAdapter", $"XTSInvoke: {method?.Name} => {result}");

        return result != null ? XTSResponse.FromJSON(result) : null;

    }

    protected override void DisposeManaged() {}

    protected override void DisposeUnmanaged()
    {
        serviceObj = null;
    }
}

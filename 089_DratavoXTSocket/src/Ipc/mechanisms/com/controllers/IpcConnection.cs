/*
 * Provides a COM-backed connection. Connect asks ConnectionController to instantiate the ProgID,
 * calls the created object's GetIpc method by late binding, and wraps the returned service in an
 * IpcAdapter stored as iRequest. Every Ipc method forwards to iRequest with the null-conditional
 * operator, so before a successful Connect these methods return null instead of throwing. Disposal
 * releases the adapter first and then the COM object.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;
using Dratavo.XTSocket.Ipc.controller;
using Dratavo.XTSocket.Ipc.interfaces;
using Dratavo.XTSocket.Ipc.models;
using Dratavo.XTSocket.Ipc.mechanisms.com.adapters;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Dratavo.XTSocket.utils;

namespace Dratavo.XTSocket.Ipc.mechanisms.com.controllers;

using Ipc = Dratavo.XTSocket.Ipc.interfaces.Ipc;

[SupportedOSPlatform("windows")]
internal class IpcConnection : Disposable, IIpcConnection
{
    public Ipc iRequest { get; private set; }
    private readonly ConnectionController connController = new ConnectionController();

    public XTSResponse GetSchema()
    {
        return iRequest?.GetSchema();
    }

    public XTSResponse Subscribe(List<string> values)
    {
        return iRequest?.Subscribe(values);
    }

    public XTSResponse Init(JObject parameters)
    {
        return iRequest?.Init(parameters);
    }

    public XTSResponse GetInfo(List<Request> attributes)
    {
        return iRequest?.GetInfo(attributes);
    }

    public Dictionary<string,XTSResponse> RequestData(List<Request> requests)
    {
        return iRequest?.RequestData(requests);
    }

    public XTSResponse RegisterCallBack(IResponse callback)
    {
        return iRequest?.RegisterCallBack(callback);
    }

    public XTSResponse UnregisterCallBack()
    {
        return iRequest?.UnregisterCallBack();
    }

    public XTSResponse IsValidationEnabled()
    {
        return iRequest?.IsValidationEnabled();
    }
    
    public XTSResponse GetSocketVersion()
    {
        return iRequest?.GetSocketVersion();
    }

    /// <summary>
    /// Connect to the specified service
    /// This API will return an <see cref="IIpcConnection"/> object that can be used to interact with the service
    /// </summary>
    /// <param name="progId"> Name of the service </param>
    /// <returns> IIpcConnection object or null if the specified service does not exist</returns>
    public Ipc Connect(string progId)
    {
        Log.D("Ipc", "Connect");

        bool isSuccess = connController.Connect(progId);
        if (!isSuccess) 
            return null;

        // The connection itself is returned rather than the adapter, so callers keep working
        // through this class and its disposal.
        iRequest = GetIpc(connController.iFeature);
        return iRequest == null ? null : this;
    }

    private Ipc GetIpc(object iFeature)
    {
        Log.D("Ipc", "GetIpc");

        // InvokeMember calls a public method named GetIpc with no arguments; if the object has no
        // such method, the reflection call throws instead of returning null.
        var serviceIPC = iFeature.GetType().InvokeMember("GetIpc", BindingFlags.InvokeMethod, null, iFeature, null);

        return serviceIPC != null ? new IpcAdapter(serviceIPC) : null;
    }

    protected override void DisposeManaged()
    {
        iRequest?.Dispose();
        // The adapter is disposed before the controller releases the COM object it came from.
        connController.Dispose();
    }
}

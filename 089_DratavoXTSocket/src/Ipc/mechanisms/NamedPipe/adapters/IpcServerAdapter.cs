/*
 * Server side of the named-pipe transport. Each method takes the RequestMsg built by
 * IpcClientAdapter and pulls the argument out of its inputs under the same key the client used. It
 * converts that argument to its typed form with JTokenTo, calls the wrapped Ipc implementation,
 * and returns the implementation's response unchanged.
 */
using System;
using System.Collections.Generic;
using Dratavo.XTSocket.Ipc.mechanisms.NamedPipe.interfaces;
using Dratavo.XTSocket.Ipc.interfaces;
using Dratavo.XTSocket.Ipc.models;
using Dratavo.XTSocket.Ipc.mechanisms.NamedPipe.models;
using Dratavo.XTSocket.Ipc.utils;

namespace Dratavo.XTSocket.Ipc.mechanisms.NamedPipe.adapters;

using Ipc = Dratavo.XTSocket.Ipc.interfaces.Ipc;

internal class IpcServerAdapter : IpcServer
{
    /// <summary>
    /// The local implementation that answers the requests; the caller supplies it through the
    /// constructor.
    /// </summary>
    private readonly Ipc iRequest;

    public IpcServerAdapter(Ipc iRequest)
    {
        this.iRequest = iRequest;
    }

    public XTSResponse GetSchema(RequestMsg request)
    {
        return iRequest.GetSchema();
    }

    public XTSResponse Subscribe(RequestMsg request)
    {
        // The values entry must be present in inputs; its transported value is converted to
        // List<string> before the call.
        return iRequest.Subscribe(request.inputs["values"].JTokenTo<List<string>>());
    }

    public XTSResponse GetInfo(RequestMsg request)
    {
        return iRequest.GetInfo(request.inputs["attributes"].JTokenTo<List<Request>>());
    }

    public XTSResponse Init(RequestMsg request)
    {
        return iRequest.Init(request.inputs["parameters"].JTokenTo<Newtonsoft.Json.Linq.JObject>());
    }

    public XTSResponse RegisterCallBack(RequestMsg request)
    {
        throw new NotImplementedException();
    }

    public Dictionary<string, XTSResponse> RequestData(RequestMsg request)
    {
        return iRequest.RequestData(request.inputs["requests"].JTokenTo<List<Request>>());
    }

    public XTSResponse UnregisterCallBack(RequestMsg request)
    {
        throw new NotImplementedException();
    }

    public XTSResponse IsValidationEnabled(RequestMsg request)
    {
        return iRequest.IsValidationEnabled();
    }

    public XTSResponse GetSocketVersion(RequestMsg request)
    {
        return iRequest.GetSocketVersion();
    }

}

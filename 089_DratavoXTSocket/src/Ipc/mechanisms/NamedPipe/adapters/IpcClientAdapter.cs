/*
 * Client side of the named-pipe transport. Each Ipc call is packed into a RequestMsg whose
 * function is the method's own name and whose inputs hold the arguments under fixed keys. The
 * message is sent with SendAndWait on the shared IpcClient, and the reply's output is converted
 * back to the typed result with JTokenTo. The keys values, attributes, parameters and requests
 * must match the keys the named-pipe IpcServerAdapter reads, or that side will not find the
 * argument.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;
using Dratavo.XTSocket.Ipc.controller;
using Dratavo.XTSocket.Ipc.interfaces;
using Dratavo.XTSocket.Ipc.models;
using Dratavo.XTSocket.Ipc.mechanisms.NamedPipe.interfaces;
using Dratavo.XTSocket.Ipc.mechanisms.NamedPipe.models;
using Dratavo.XTSocket.Ipc.utils;
using Dratavo.XTSocket.utils;
using Newtonsoft.Json.Linq;

namespace Dratavo.XTSocket.Ipc.mechanisms.NamedPipe.adapters;

using Ipc = Dratavo.XTSocket.Ipc.interfaces.Ipc;

[SupportedOSPlatform("windows")]
internal class IpcClientAdapter : Disposable, Ipc
{
    /// <summary>
    /// One client is reused by every call; the adapter receives it from outside and DisposeManaged
    /// leaves it untouched.
    /// </summary>
    private readonly IpcClient client;

    public IpcClientAdapter(IpcClient client)
    {
        this.client = client;
    }

    public XTSResponse GetSchema()
    {
        // The null-conditional gives null when SendAndWait returns null, and that null is still
        // passed to the JTokenTo extension, so JTokenTo's handling of null decides the result.
        return (client.SendAndWait(new RequestMsg { function = nameof(GetSchema) })?.output).JTokenTo<XTSResponse>();
    }

    public XTSResponse Subscribe(List<string> values)
    {
        return (client.SendAndWait(new RequestMsg { function = nameof(Subscribe), inputs = new Dictionary<string, object> { { "values", values } } })?.output).JTokenTo<XTSResponse>();
    }

    public XTSResponse GetInfo(List<Request> attributes)
    {
        return (client.SendAndWait(new RequestMsg { function = nameof(GetInfo), inputs = new Dictionary<string, object> { { "attributes", attributes } } })?.output).JTokenTo<XTSResponse>();
    }

    public XTSResponse Init(JObject parameters)
    {
        return (client.SendAndWait(new RequestMsg { function = nameof(Init), inputs = new Dictionary<string, object> { { "parameters", parameters } } })?.output).JTokenTo<XTSResponse>();
    }

    public Dictionary<string,XTSResponse> RequestData(List<Request> requests)
    {
        // Unlike the other calls, the output here is converted to a dictionary of responses keyed
        // by string rather than to a single XTSResponse.
        return (client.SendAndWait(new RequestMsg { function = nameof(RequestData), inputs = new Dictionary<string, object> { { "requests", requests } } })?.output).JTokenTo<Dictionary<string, XTSResponse>>();
    }

    public XTSResponse RegisterCallBack(IResponse callback)
    {
        throw new NotImplementedException();
    }

    public XTSResponse UnregisterCallBack()
    {
        throw new NotImplementedException();
    }

    public XTSResponse IsValidationEnabled()
    {
        return (client.SendAndWait(new RequestMsg { function = nameof(IsValidationEnabled) })?.output).JTokenTo<XTSResponse>();
    }

    public XTSResponse GetSocketVersion()
    {
        return (client.SendAndWait(new RequestMsg { function = nameof(GetSocketVersion) })?.output).JTokenTo<XTSResponse>();
    }

    protected override void DisposeManaged()
    {
    }
}

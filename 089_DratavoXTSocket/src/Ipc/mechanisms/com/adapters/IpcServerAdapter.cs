/*
 * Exposes an Ipc implementation through string-based methods. Incoming JSON texts are parsed into
 * Request objects or a JObject, the call is forwarded, and each XTSResponse is returned as JSON
 * text. The method names and string shapes match what IpcAdapter sends on the calling side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Dratavo.XTSocket.Ipc.interfaces;
using Dratavo.XTSocket.Ipc.models;
using Dratavo.XTSocket.Ipc.mechanisms.com.interfaces;
using Dratavo.XTSocket.Ipc.utils;
using Dratavo.XTSocket.utils;



namespace Dratavo.XTSocket.Ipc.mechanisms.com.adapters;

using Ipc = Dratavo.XTSocket.Ipc.interfaces.Ipc;

internal class IpcServerAdapter : IpcServer
{
    private readonly Ipc ipc;

    public IpcServerAdapter(Ipc iRequest)
    {
        ipc = iRequest;
    }

    public string GetSchema()
    {
        // A null response becomes the literal text null, which is also the JSON null value, so the
        // caller always receives a string.
        return ipc.GetSchema()?.ToJSON() ?? "null";
    }

    public string Subscribe(List<string> values)
    {
        return ipc.Subscribe(values)?.ToJSON() ?? "null";
    }

    public string Init(string parameters)
    {
        // JObject.Parse throws when the text is not a JSON object.
        return ipc.Init(JObject.Parse(parameters))?.ToJSON() ?? "null";
    }

    public string GetInfo(List<string> attributes)
    {
        // Each attribute string is parsed with Request.FromJSON, and the order of the list is
        // kept.
        return ipc.GetInfo(new List<Request>(attributes.Select(Request.FromJSON)))?.ToJSON() ?? "null";
    }

    public Dictionary<string,string> RequestData(List<string> requests)
    {
        // A null result becomes an empty dictionary rather than null; otherwise each response is
        // serialized with ToJSON under its original key.
        return ipc.RequestData(new List<Request>(requests.Select(Request.FromJSON)))
                 ?.ToDictionary(it => it.Key, it => it.Value.ToJSON())
             ?? new Dictionary<string, string>();

    }

    public string RegisterCallBack(object callback)
    {
        throw new NotImplementedException();
    }

    public string UnregisterCallBack()
    {
        throw new NotImplementedException();
    }

    public string IsValidationEnabled()
    {
        return ipc.IsValidationEnabled()?.ToJSON() ?? "null";
    }
    
    public string GetSocketVersion()
    {
        return ipc.GetSocketVersion()?.ToJSON() ?? "null";
    }
}

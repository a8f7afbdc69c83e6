/*
 * Wraps an arbitrary callback object so that it can receive events through IResponseServer. Its
 * public OnEvent method is found once by reflection, and each event is passed to that method as
 * one JSON string.
 */
using System.Reflection;
using Dratavo.XTSocket.Ipc.models;
using Dratavo.XTSocket.Ipc.mechanisms.com.interfaces;
using Dratavo.XTSocket.Error;
using Dratavo.XTSocket.Error.reflection;
using Dratavo.XTSocket.utils;

namespace Dratavo.XTSocket.Ipc.mechanisms.com.adapters;

internal class IResponseAdapter : IResponseServer
{
    private readonly object callback;
    private readonly MethodInfo onEventMethod;

    public IResponseAdapter(object callback)
    {
        Log.D("IResponseAdapter", $"constructor: {callback}");
        this.callback = callback;
        // GetMethod matches by name alone and ignores parameter types; a missing method throws
        // MethodNotFoundException at construction, not at the first event.
        onEventMethod = callback.GetType().GetMethod(nameof(OnEvent)) ??
                        throw new MethodNotFoundException("Callback", $"{nameof(OnEvent)}(string)",
                            XTSStatus.METHOD_NOT_FOUND);
    }

    public void OnEvent(XTSResponse response)
    {
        Log.D("IResponseAdapter", "OnEvent");
        onEventMethod.Invoke(callback, new object[] { response.ToJSON() });
    }

}

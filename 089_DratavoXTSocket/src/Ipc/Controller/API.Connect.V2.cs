using Dratavo.XTSocket.Ipc.controller;
using Dratavo.XTSocket.Ipc.enums;
using Dratavo.XTSocket.Ipc.interfaces;
using Dratavo.XTSocket.Transform.interfaces;
using Serilog;
using System.Runtime.Versioning;

namespace Dratavo.XTSocket.Ipc.controller;

[SupportedOSPlatform("windows")]
public static class XTSocket
{
    /// <summary>
    /// Filters match registry subkey names exactly; a null filter matches every host or type.
    /// </summary>
    public static System.Collections.Generic.List<Ipc.models.Socket> Discover(string? host = null, string? type = null)
    {
        Dratavo.XTSocket.utils.Log.I("XTSocket", "Discover(host,type)");
        return RegistryController.GetAllSockets(host, type).ToList();
    }

    /// <summary>
    /// Tries pipe and COM at once and returns whichever sets the shared variable last before the
    /// wait ends; the other connection is disposed. A result can be null when neither succeeds
    /// within the timeout.
    /// </summary>
    public static interfaces.Ipc Connect(string progId)
    {
        Dratavo.XTSocket.utils.Log.I("XTSocket", "Connect");
        interfaces.Ipc? ipc = null;

        // Both tasks write the same captured variable, so a later successful task can replace an
        // earlier one.
        Task<interfaces.Ipc> pipeTask = Task.Run(async () => ipc = await ConnectAsync(progId, IpcType.PIPE));
        Task<interfaces.Ipc> comTask = Task.Run(async () => ipc = await ConnectAsync(progId, IpcType.COM));

        Task.WaitAny(new Task[] { pipeTask, comTask}, Ipc.constants.Constants.CONNECTION_TIMEOUT);
        interfaces.Ipc? connected = ipc;
        // Any other connection made, by the other transport or after the wait, is disposed as soon
        // as it is made, so only the returned one stays open.
        foreach (Task<interfaces.Ipc> task in new[] { pipeTask, comTask })
        {
            task.ContinueWith(t => { if (t.Result != null && t.Result != connected) t.Result.Dispose(); }, TaskContinuationOptions.OnlyOnRanToCompletion);
        }
        return connected;
    }

    private static async Task<interfaces.Ipc> ConnectAsync(string progId, IpcType type)
    {
        interfaces.Ipc? ipc = GetIpc(progId, type);
        // On failure the task waits past the connect timeout, so WaitAny does not wake early on a
        // failed transport and the other one keeps its chance.
        if(ipc == null) await Task.Delay(Ipc.constants.Constants.CONNECTION_TIMEOUT + 100);
        return ipc;
    }

    private static interfaces.Ipc GetIpc(string progId, IpcType type)
    {
        return IpcConnectionFactory.GetIpcConnection(Enum.Parse<IpcType>(type.ToString())).Connect(progId);             
    }

    public static string GetSocketVersionName()
    {
        return typeof(XTSocket).Assembly.GetName().Version.ToString();
    }

    public static void AttachLogger(ILogger logger)
    {
        Dratavo.XTSocket.utils.Log.SetLogger(logger);
    }
}

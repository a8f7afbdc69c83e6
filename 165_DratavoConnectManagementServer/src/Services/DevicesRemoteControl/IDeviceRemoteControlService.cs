using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.Protocols.Utilities.Messages;
using Dratavo.Connect.TransactionEngine.Communication;

namespace Dratavo.Connect.ManagementServer.Services.DevicesRemoteControl;

/// <summary>
/// Routes remote control requests to a device through its protocol adapter and handles the
/// adapter's responses.
/// </summary>
public interface IDeviceRemoteControlService
{
    /// <summary>
    /// Selects which protocol adapter carries remote control traffic for the device.
    /// </summary>
    Task SetRemoteControlPaIdAsync(ApplicationDbContext dbContext, int deviceId, int paId);

    SupportedProtocolAdaptersView GetSupportedRemoteControlPasByDevice(ApplicationDbContext dbContext, int deviceId);
    /// <summary>
    /// Callback for a remote control response from a protocol adapter; it runs on the given
    /// context.
    /// </summary>
    void OnRemoteControlResponseFromPa(ApplicationDbContext context, ProtocolAdapterRemoteControlResponse paRemoteControlResponse);

    /// <summary>
    /// Executes a remote control request to the device synchronously.
    /// </summary>
    /// <param name="logAudit"> Used to avoid audit logging during certificates update through MDR </param>
    Task<Task<RemoteHttpResponseMessage>> ExecuteRemoteControlRequestAsync(ApplicationDbContext dbContext, int deviceId, string endpoint,
        string method, IHeaderDictionary headers, Stream? bodyStream, bool logAudit);
}

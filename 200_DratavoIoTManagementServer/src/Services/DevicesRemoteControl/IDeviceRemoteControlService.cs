using System.Threading.Tasks;

using Microsoft.AspNetCore.Http;

using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.Protocols.Utilities.Messages;
using Dratavo.IoT.TransactionEngine.Communication;

using System.IO;

namespace Dratavo.IoT.ManagementServer.Services.DevicesRemoteControl
{
    /// <summary>
    /// Remote control of devices through protocol adapters. Requests go out through the adapter
    /// chosen for each device, and the adapter's responses come back through
    /// OnRemoteControlResponseFromPa.
    /// </summary>
    public interface IDeviceRemoteControlService
    {
        /// <summary>
        /// Sets the protocol adapter that updates on connect for the specified device.
        /// </summary>
        Task SetRemoteControlPaIdAsync(ApplicationDbContext dbContext, int deviceId, int paId);

        /// <summary>
        /// Gets the supported protocol adapters that support remote control for a device.
        /// </summary>
        SupportedProtocolAdaptersView GetSupportedRemoteControlPasByDevice(ApplicationDbContext dbContext, int deviceId);

        /// <summary>
        /// Processes the response from the protocol adapter.
        /// </summary>
        void OnRemoteControlResponseFromPa(ApplicationDbContext context, ProtocolAdapterRemoteControlResponse paRemoteControlResponse);

        /// <summary>
        /// Processes a remote control request from the endpoint.
        /// </summary>
        Task<Task<RemoteHttpResponseMessage>> ExecuteRemoteControlRequestAsync(ApplicationDbContext dbContext, int deviceId, string endpoint, string method, IHeaderDictionary headers, Stream bodyStream, bool logAudit);

    }
}

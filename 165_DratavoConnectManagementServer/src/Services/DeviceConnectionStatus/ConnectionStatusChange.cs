using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Services.DeviceConnectionStatus
{
    /// <summary>
    /// Record representing a connection status change event.
    /// </summary>
    public record struct ConnectionStatusChange(ConnectionStatus CurrentConnectionStatus, ConnectionStatusEvent ConnectionEvent);
}

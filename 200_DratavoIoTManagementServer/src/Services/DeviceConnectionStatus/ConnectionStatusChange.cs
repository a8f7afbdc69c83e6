using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Services.DeviceConnectionStatus
{
    /// <summary>
    /// Connection status change.
    /// </summary>
    public record struct ConnectionStatusChange(ConnectionStatus CurrentConnectionStatus, ConnectionStatusEvent ConnectionEvent);
}

using System;
using System.Collections.Generic;

using Dratavo.IoT.Common;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Services.DeviceConnectionStatus
{
    /// <summary>
    /// Provides in-memory services for device ping actions.
    /// </summary>
    public interface IDevicePingActionInMemoryService : IDisposable
    {
        /// <summary>
        /// Loads ping information into memory so that the lookups below can serve it.
        /// </summary>
        void InitializeInformationIntoMemory();

        /// <summary>
        /// Loads the ping actions for REST devices. These are the actions that
        /// GetDevicesNeedingPing groups by endpoint instead of by device ID.
        /// </summary>
        void LoadRestDevicePingActions();

        /// <summary>
        /// Tries to get the collection of operation IDs associated with the specified device type.
        /// </summary>
        bool TryGetPingOperationIds(string deviceTypeInternalId, out IEnumerable<string> operationIds);

        /// <summary>
        /// Tries to get the operation ID associated with the specified device type and protocol definition ID.
        /// </summary>
        bool TryGetPingOperationId(string deviceTypeInternalId, string protocolDefinitionId, out string operationId);

        /// <summary>
        /// Gets devices that need to be pinged for device connection status, grouped by (Protocol Adapter ID, Endpoint or DeviceId).
        /// For REST PA grouped by Endpoint, for others by DeviceId.
        /// </summary>
        Dictionary<(int paId, string endpointOrDeviceId), List<DeviceConnectionInfo>>
            GetDevicesNeedingPing();

        /// <summary>
        /// Sets the connection ping interval based on the specified interval in minutes.
        /// </summary>
        void SetConnectionPingInterval(int intervalInMinute);

        /// <summary>
        /// Determines whether ping should be performed by the specified ProtocolAdapter type.
        /// </summary>
        bool ShouldPingByPa(ComponentType paType);

        /// <summary>
        /// Updates the last device ping time for the specified ProtocolAdapter type.
        /// </summary>
        void UpdateLastDevicePingTimeByPa(ComponentType paType);
    }
}

using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.Common;
using System;
using System.Linq;

namespace Dratavo.Connect.ManagementServer.Services.DeviceConnectionStatus
{
    /// <summary>
    /// An in memory service to temporarily store <see cref="DeviceConnectionInfo"/>.
    /// Implemented through BackgroundService
    /// </summary>
    public interface IDevicePingActionInMemoryService : IDisposable
    {
        /// <summary>
        /// To initialize and load the cache need on the first execution
        /// </summary>
        Task InitializeInformationIntoMemoryAsync();

        /// <summary>
        /// Load Ping Actions from REST API's OpenApi description
        /// </summary>
        void LoadRestDevicePingActions();

        /// <summary>
        /// Returns a collection of the ping operation IDs corresponding to the given device type with inherited operations considered
        /// </summary>
        /// <param name="deviceTypeInternalId">Device Type Id filters the results. If not specified, returns all</param>
        /// <param name="operationIds">Collection of all available REST APIs Ping Operation</param>
        /// <returns><c>true</c> if ping operations are found</returns>
        bool TryGetPingOperationIds(string deviceTypeInternalId, out IEnumerable<string> operationIds);

        /// <summary>
        /// Returns the ping operation ID corresponding to the given device type and protocol definition ID
        /// </summary>
        /// <param name="deviceTypeInternalId">Device Type Internal Name</param>
        /// <param name="protocolDefinitionId">Protocol Definition ID</param>
        /// <param name="operationId">Output of OperationId</param>
        /// <returns><c>true</c> if ping operation is found</returns>
        bool TryGetPingOperationId(string deviceTypeInternalId, string protocolDefinitionId, out string operationId);

        /// <summary>
        /// Creates a dictionary from the devices needing ping, grouped by their protocol instance ID and device type.
        /// </summary>
        /// <returns> A dictionary where the key is a tuple containing the protocol instance ID and device type,
        /// and the value is a list of device connection information for devices needing ping. </returns>
        Dictionary<(int DeviceTypeId, string ProtocolDefinitionInternalId), List<DeviceConnectionInfo>> GetDevicesNeedingPing();

        /// <summary>
        /// This method is responsible to set the connection ping interval.
        /// </summary>
        /// <param name="intervalInMinute">Interval value which needs to be set</param>
        void SetConnectionPingInterval(int intervalInMinute);

        /// <summary>
        /// That method will return true to check if it's time to ping by PA type or not.
        /// </summary>
        /// <param name="paType">The protocol adapter type.</param>
        /// <returns>True to check if it's time to ping by PA type otherwise returns false.</returns>
        bool ShouldPingByPa(Dratavo.Connect.Common.ComponentType paType);

        /// <summary>
        /// That method will update the lastDevicePingTime with the current time.
        /// </summary>
        /// <param name="paType">The protocol adapter type.</param>
        void UpdateLastDevicePingTimeByPa(ComponentType paType);

        /// <summary>
        /// Sets the last attempted contact time of associated device connection info that belongs to failed protocol adapter ping;
        /// also appends UTC to the time stamp of the protocol adapter that gets no response.
        /// </summary>
        /// <param name="protocolAdapterIds">IDs of the protocol adapters where ping failed</param>
        void SetLastAttemptedContactTimeOnFailedProtocolAdapterPing(HashSet<int> protocolAdapterIds);
    }
}

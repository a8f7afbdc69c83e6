using System.Collections.Generic;
using System.Threading.Tasks;

using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Services.DeviceConnectionStatus
{
    /// <summary>
    /// Provides methods for monitoring device protocol connection statuses and updating device connection status in the infrastructure.
    /// </summary>
    public interface IDeviceProtocolConnectionService
    {
        /// <summary>
        /// Starts device connection status monitoring.
        /// </summary>
        Task RunAsync();

        /// <summary>
        /// When protocol adapters are going to be deleted, it calls the method for updating device connection status by protocol adapter.
        /// </summary>
        Task ProcessProtocolAdaptersAboutToBeDeletedAsync(IEnumerable<int> protocolAdapterIdsBeingDeleted);

        /// <summary>
        /// Processes device connection status update by protocol adapter ids.
        /// </summary>
        Task ProcessDeviceConnectionStatusUpdateByProtocolAdapterIdsAsync(
            IEnumerable<int> protocolAdapterIds,
            ConnectionStatusEvent cse,
            bool protocolAdaptersAreBeingDeleted = false);

        /// <summary>
        /// Processes device connection status update by protocol instance ids.
        /// </summary>
        Task ProcessDeviceConnectionStatusUpdatesByProtocolInstanceIdsAsync(
            IEnumerable<int> protocolInstanceIds,
            ConnectionStatusEvent cse);

        /// <summary>
        /// Processes device connection status update for all device information in the protocol instances.
        /// </summary>
        Task ProcessDeviceConnectionStatusUpdatesByProtocolInstancesAsync(
            IList<ProtocolInstance> protocolInstances,
            ConnectionStatusEvent cse,
            bool protocolInstancesAreBeingDeleted = false,
            bool protocolAdapterIsBeingDeleted = false);

        /// <summary>
        /// Processes device connection status update.
        /// </summary>
        Task ProcessDeviceConnectionStatusUpdateAsync(int deviceId, int protocolId, int protocolInstanceId, ConnectionStatusEvent cse);

        /// <summary>
        /// Processes device connection status update.
        /// </summary>
        /// <param name="forcedStatus">
        /// When specified, the given status is used instead of using ProtocolDeviceProxy to validate the availabilty by Ping.
        /// This is use to forcefully send Disconnected status notification when the protocol instances are being deleted.
        /// </param>
        Task ProcessDeviceConnectionStatusUpdateAsync(int deviceId, int protocolId, int protocolInstanceId, ConnectionStatus forcedStatus);

        /// <summary>
        /// Services invokes this method to update device connection status.
        /// 
        /// For specific device or device group, if pa is bluetooth, check the network value.
        /// Based on the network, if connected, should also check the transportType status.
        /// If transportType is not available, then the overallStatus should be set to Disconnected.
        /// Else, should also set the metadata transportType value.
        /// 
        /// Only monitoring the refreshstatus from the transactionService will initiate CSE and update 
        /// the overallstatus, metadata value, transporttype and statustimestamp column.
        /// Other endpoints, only updates the status and statustimestamp column.
        /// 
        /// If protocol instance id is <c>0</c>, the event is not updating the overallstatus column.
        /// </summary>
        Task UpdateDeviceConnectionStatusOnInternalInfoMatchAsync(IDevice device, int protocolId,
                                                                  ProtocolInstance protocolInstance, ProtocolAdapter protocolAdapter,
                                                                  ConnectionStatusEvent cse, DeviceType deviceType);

        /// <summary>
        /// Sets the device connection statuses on device creation based on the templates.
        /// This is a system level internal only method.
        /// </summary>
        /// <param name="deviceTemplates">
        /// The device templates, the statuses will be copied from these.
        /// </param>
        void SetDeviceConnectionStatusesOnDeviceCreation(List<DeviceTemplate> deviceTemplates);

        /// <summary>
        /// Handles DHE and disconnection status detection in on Device Hard Delete
        /// </summary>
        /// <remarks>
        /// Important: Make sure changes done by this method end up saved.
        /// </remarks>
        /// <exception cref="System.ArgumentException">
        /// Null reference exceptions or mismatches of type conditions.
        /// </exception>
        void OnDeviceHardDelete(int deviceId);
    }
}

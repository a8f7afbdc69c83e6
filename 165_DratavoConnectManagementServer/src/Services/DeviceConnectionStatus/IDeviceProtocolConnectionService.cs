using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Services.DeviceConnectionStatus
{
    /// <summary>
    /// Provides access to cached device connection and device type information,
    /// enabling efficient device ping operations and data management.
    /// </summary>
    public interface IDeviceProtocolConnectionService
    {
        /// <summary>
        /// The main method that executes the ping service. It will ping all devices in every return protocol
        /// adapter with regard to the correct set time interval/interval per protocol adapter.
        /// It will then process the responses and update the USC state.
        /// </summary>
        Task RunAsync();

        /// <summary>
        /// That method will process Connection Summary update when working with
        /// protocol adapters that are about to be deleted.
        /// </summary>
        /// <param name="protocolAdapterIdsBeingDeleted">The ids of protocol adapters that are about to be deleted.</param>
        Task ProcessProtocolAdaptersAboutToBeDeletedAsync(IEnumerable<int> protocolAdapterIdsBeingDeleted);
        /// <summary>
        /// That method will process the connection status update for the ids of protocol instances passed.
        /// </summary>
        /// <param name="protocolAdapterIds">partial or whole Ids list of the protocol adapter entity</param>
        /// <param name="cse">Specified event of the connection event by Protocol Adapter</param>
        /// <param name="protocolAdaptersAreBeingDeleted">is true when the protocol adapters are being deleted</param>
        Task ProcessDeviceConnectionStatusUpdateByProtocolAdapterIdsAsync(IEnumerable<int> protocolAdapterIds, ConnectionStatusEvent cse, bool protocolAdaptersAreBeingDeleted = false);

        /// <summary>
        /// That method will process the connection status update for the ids of protocol instances passed.
        /// </summary>
        /// <param name="protocolInstanceIds">partial or whole Id list of the protocol instance entity</param>
        /// <param name="cse">Specified event of the connection event by Protocol Adapter</param>
        Task ProcessDeviceConnectionStatusUpdatesByProtocolInstanceIdsAsync(IEnumerable<int> protocolInstanceIds, ConnectionStatusEvent cse);

        /// <summary>
        /// That method will process the connection status update for the instances passed.
        /// </summary>
        /// <param name="protocolInstances">partial or whole list of the protocol instance entity</param>
        /// <param name="cse">Specified event of the connection event by Protocol Adapter</param>
        /// <param name="protocolInstancesAreBeingDeleted">is true when the instances are being deleted</param>
        /// <param name="protocolAdapterIsBeingDeleted">is true when the type of the instances is about to be deleted</param>
        Task ProcessDeviceConnectionStatusUpdatesByProtocolInstancesAsync(
            IList<ProtocolInstance> protocolInstances, ConnectionStatusEvent cse, bool protocolInstancesAreBeingDeleted = false, bool protocolAdapterIsBeingDeleted = false);

        /// <summary>
        /// That method will process the connection status update.
        /// </summary>
        /// <param name="deviceId">Device Id</param>
        /// <param name="protocolId">Protocol Id</param>
        /// <param name="protocolInstanceId">Protocol instance Id</param>
        /// <param name="cse">Specified event of the connection event by Protocol Adapter</param>
        Task ProcessDeviceConnectionStatusUpdateAsync(int deviceId, int protocolId, int protocolInstanceId, ConnectionStatusEvent cse);

        /// <summary>
        /// That method will process the connection status update.
        /// </summary>
        /// <param name="deviceId">Device Id</param>
        /// <param name="protocolId">Protocol Id</param>
        /// <param name="protocolInstanceId">Protocol instance Id</param>
        /// <param name="forcedStatus">Connection status to update directly</param>
        Task ProcessDeviceConnectionStatusUpdateAsync(int deviceId, int protocolId, int protocolInstanceId, ConnectionStatus forcedStatus);

        /// <summary>
        /// Updates the connection status of the device only if the internal info information in the protocol's
        /// scheme matches the device's information for the same property.
        /// </summary>
        /// <param name="device">The device being processed.</param>
        /// <param name="protocolId">protocol id of the related device type or protocol adapter in protocol instance.</param>
        /// <param name="protocolInstance">Protocol instance.</param>
        /// <param name="protocolAdapter">Protocol Adapter.</param>
        /// <param name="cse">Specified event of the connection event by Protocol Adapter</param>
        /// <param name="deviceType">Device type.</param>
        Task UpdateDeviceConnectionStatusOnInternalInfoMatchAsync(
            IDevice device, int protocolId, ProtocolInstance protocolInstance, ProtocolAdapter protocolAdapter, ConnectionStatusEvent cse, DeviceType deviceType);

        /// <summary>
        /// This method is set to set the device connection status when device
        /// enroll.
        /// </summary>
        /// <param name="deviceTemplates">The device being newly created.</param>
        void SetDeviceConnectionStatusesOnDeviceCreation(List<DeviceTemplate> deviceTemplates);

        /// <summary>
        /// Updates the database context asynchronously by removing connection summary entries
        /// associated with a device that is about to be hard deleted
        /// </summary>
        void OnDeviceHardDelete(int deviceId);

        /// <summary>
        /// Signal that a service action successfully contacted a device or failed to contact it.
        /// This will update the device connection and trigger device-level status recalculations
        /// as needed since the device WIFI status may be Green (Success/Contacted) and the other
        /// status may be red (failure/disconnected)
        /// </summary>
        /// <param name="protocolInstanceIds">The instances that serviced the request</param>
        /// <param name="now">Reference lapse of time</param>
        /// <param name="isSuccessful">Whether getting a response means successfully contacting the device</param>
        void UpdateDeviceLastContactTimeByProtocolInstanceIds(IEnumerable<int> protocolInstanceIds, DateTimeOffset now, bool isSuccessful);
    }
}

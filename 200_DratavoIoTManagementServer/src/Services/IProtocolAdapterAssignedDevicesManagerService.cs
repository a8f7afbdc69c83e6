/*
 * Declares how devices are assigned to the protocol adapters in a cluster. Devices are named by
 * API id, instance address and internal id under a cluster adapter and component type. The service
 * also reacts when members are removed and when a member's cluster state or role changes.
 */
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Clusterization;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.Protocols.Utilities.PACommon;

namespace Dratavo.IoT.ManagementServer.Services
{
    public interface IProtocolAdapterAssignedDevicesManagerService
    {
        /// <summary>
        /// Should be called when a set of protocol adapters are removed from a cluster
        /// </summary>
        Task RemoveProtocolAdaptersAsync(IEnumerable<int> protocolAdapterIdsToRemove, int clusterProtocolAdapterId, ComponentType protocolAdapterComponentType);
        bool ProtocolAdapterUsesAssignedDevices(int protocolAdapterId);
        /// <summary>
        /// Overload that takes the adapter's string id instead of its numeric id.
        /// </summary>
        bool ProtocolAdapterUsesAssignedDevices(string protocolAdapterId);
        Task AssignDevicesToClusterAsync(int clusterProtocolAdapterId, ComponentType protocolAdapterComponentType, string apiId, string apiInstanceAddress, IList<string> deviceInternalIds);
        /// <summary>
        /// Returns a success flag together with the adapter id; by default a device that is not yet
        /// assigned may be assigned during the lookup, and the last argument turns this off.
        /// </summary>
        Task<(bool success, int protocolAdapterId)> TryGetProtocolAdapterAssignedToDeviceAsync(int clusterProtocolAdapterId, ComponentType protocolAdapterComponentType, string apiId, string apiInstanceAddress, string deviceInternalId, bool tryAssignDeviceIfNotCurrentlyAssigned = true);
        Task OnProtocolAdapterClusterStateUpdateAsync(ProtocolAdapter protocolAdapter, ProtocolAdapterClusterState newState);
        Task OnProtocolAdapterClusterRoleChangeAsync(ProtocolAdapter protocolAdapter, ClusterPaRole newRole);
    }
}

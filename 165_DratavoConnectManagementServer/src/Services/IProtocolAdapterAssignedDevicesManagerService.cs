using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.Protocols.Utilities.PACommon;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Contract for keeping track of which protocol adapter each device is assigned to in a cluster.
/// </summary>
public interface IProtocolAdapterAssignedDevicesManagerService
{
    /// <summary>
    /// Unassign devices from the protocol adapter.
    /// </summary>
    /// <param name="protocolAdapterIdsToRemove">The protocol adapter ids to unassigned.</param>
    /// <param name="clusterProtocolAdapterId">The cluster id from their perspective (as assigned to the PA)</param>
    /// <param name="protocolAdapterComponentType">The type the device is using to communicate with the protocol adapter parent item</param>
    Task RemoveProtocolAdaptersAsync(IEnumerable<int> protocolAdapterIdsToRemove, int clusterProtocolAdapterId, ComponentType protocolAdapterComponentType);

    /// <summary>
    /// Check if the protocol adapter uses manager-level cluster assignment or if it manages its own assignment.
    /// </summary>
    /// <param name="protocolAdapterId">Protocol adapter id to check.</param>
    /// <returns>Whether the Manager is managing the assigned protocol adapter device cache.</returns>
    bool ProtocolAdapterUsesAssignedDevices(int protocolAdapterId);

    /// <summary>
    /// Check if the protocol adapter uses manager-level cluster assignment or if it manages its own assignment.
    /// </summary>
    /// <param name="protocolAdapterId">Protocol adapter id to check.</param>
    /// <returns>Whether the Manager is managing the assigned protocol adapter device cache.</returns>
    bool ProtocolAdapterUsesAssignedDevices(string protocolAdapterId);

    /// <summary>
    /// Assign devices to the protocol adapter
    /// </summary>
    /// <param name="clusterProtocolAdapterId">The virtual cluster PA id</param>
    /// <param name="protocolAdapterComponentType">The type of (device to) PA communication</param>
    /// <param name="apiId">The PaId or ServerId of the message sender</param>
    /// <param name="apiInstanceAddress">The REST API, SNW or MQTT address</param>
    /// <param name="deviceInternalIds">The devices to assign</param>
    Task AssignDevicesToClusterAsync(int clusterProtocolAdapterId, ComponentType protocolAdapterComponentType, string apiId, string apiInstanceAddress, IList<string> deviceInternalIds);

    /// <summary>
    /// Gets which protocol adapter a device is assigned to.
    /// Supports cluster-members and optionally assigns a physical PA to the device.
    /// </summary>
    /// <param name="clusterProtocolAdapterId">Parent PA ID, which will report via its cluster LSWT test message, but will be the child to participate in LBP.</param>
    /// <param name="protocolAdapterComponentType">The type of (device to) PA communication</param>
    /// <param name="apiId">The PaId or ServerId of the message sender</param>
    /// <param name="apiInstanceAddress">The REST API, SNW or MQTT address</param>
    /// <param name="deviceInternalId">Incoming connection origin address; the address of the device which is sending the message that prompts this call.</param>
    /// <param name="tryAssignDeviceIfNotCurrentlyAssigned">
    /// If true, the device may be assigned to the TEs DefaultProtocolAdapterId when this call goes beyond the normal device cache look-up process.
    /// </param>
    Task<(bool deviceConfigured, int protocolAdapterId)> TryGetProtocolAdapterAssignedToDeviceAsync(int clusterProtocolAdapterId, ComponentType protocolAdapterComponentType, string apiId, string apiInstanceAddress, string deviceInternalId, bool tryAssignDeviceIfNotCurrentlyAssigned = true);

    /// <summary>
    /// Keep the clusters' assigned device cache item's current
    /// </summary>
    /// <param name="protocolAdapter">Cluster PA's state changed.</param>
    /// <param name="newState">The new state of the LB PA.</param>
    Task OnProtocolAdapterClusterStateUpdateAsync(ProtocolAdapter protocolAdapter, ProtocolAdapterClusterState newState);

    /// <summary>
    /// Handle M:1 and 1:M role changes with assigned devices in the cache.
    /// </summary>
    /// <param name="protocolAdapter">Protocol Adapter cluster member state changed.</param>
    /// <param name="newRole">the new role of the changed member</param>
    Task OnProtocolAdapterClusterRoleChangeAsync(ProtocolAdapter protocolAdapter, ClusterPaRole newRole);
}

using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Telemetry.ProbeDefinitions;
using Dratavo.IoT.TransactionEngine.Communication;

namespace Dratavo.IoT.ManagementServer.Services.ProtocolAdapters;

/// <summary>
/// A service to manage consensus decisions for API registrations and PA topologies.
/// Responsible for determining if a new or updated API registration should trigger a topology rebuild of the protocol cluster.
/// Ensures that protocol adapter connections are aligned with the reachability of registered API instances.
/// </summary>
public interface IProtocolAdapterApiRegisteredConsensusService
{
    /// <summary>
    /// Handles a new or updated API Registered notification from a protocol adapter.
    /// After the Protocol Adapter has registered, it sends this information as ApiRegistered to MS, in a cluster the state is not updated if one Protocol Adapter goes down, to determine.
    /// cluster state is assigned or not will send connect information to Protocol Adapters. We send the Connect once we process the Api registered response, and once if an api is registered
    /// and the Protocol Adapter goes in Active State.
    /// </summary>
    /// <remarks>
    ///     <para><b>ApiRegistered Notification Handling for a Cluster:</b>
    ///     <para>The resulting decision is computed by considering all responses received so far with the same sequence id</para>
    ///     <para><b>Majority Rule to Trigger Rebuild:</b> Rebuild of a cluster is only triggered if a majority of responses were at least partial success.</para>
    /// </remarks>
    /// <param name="context">Database context to operate on.</param>
    /// <param name="apiRegistered">The received ApiRegistered notification.</param>
    /// <param name="clusterProtocolAdapter">PA in cluster state.</param>
    /// <param name="physicalProtocolAdapter">A physical PA which sent the notification.</param>
    /// <param name="protocol">Protocol to which this API belongs.</param>
    Task<ProtocolAdapterApiRegisteredConsensusService.ApiRegisteredConsensusResult> ProcessApiRegisteredNotificationAsync(ApplicationDbContext context, ApiRegistered apiRegistered, ProtocolAdapter clusterProtocolAdapter, ProtocolAdapter physicalProtocolAdapter,
        ProtocolDefinition protocol);

    /// <summary>
    /// Updates cluster topology when a PA is deleted.
    /// </summary>
    /// <param name="context">Database context to operate on.</param>
    /// <param name="deletedProtocolAdapter">The ProtocolAdapter that has been deleted.</param>
    /// <param name="clusterProtocolAdapter">ProtocolAdapter entry in cluster state that requires update.</param>
    Task OnProtocolAdapterDeleteAsync(ApplicationDbContext context, ProtocolAdapter deletedProtocolAdapter, ProtocolAdapter clusterProtocolAdapter);
}

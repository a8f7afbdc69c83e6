using Dratavo.IoT.Common;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.TransactionEngine.Communication;

namespace Dratavo.IoT.ManagementServer.Services.ProtocolAdapters;

/// <summary>
///     Provides observation of responses from Protocol Adapters on whether they can contact Cluster API Instances. Based on
///     this information the server can determine whether an API instance is "universally" unreachable. That's a term used to
///     describe the situation where no Protocol Adapter in a cluster was able to establish communication with the Cluster API
///     Instance.
/// </summary>
public interface IProtocolAdapterApiInstanceStatusConsensusService
{
    /// <summary>
    /// Computes the Cluster API Instances status based on the latest device action response(s).
    /// If an instance is universally unreachable, moves its status to Unavailable.
    /// Otherwise, the instance is added to <see cref="ApiInstance.DisconnectedFromProtocolAdaptersIds"/>, but remains Active.
    /// </summary>
    /// <remarks>
    /// If the API Instance becomes Unavailable, devices connected to that instance cannot be serviced until the API Instance reconnects.
    /// Consider the implication of a Device Type being incorrectly determined as unreachable:
    /// <list type="bullet">
    /// <item>Prevented rule-triggered actions for devices assigned to that Device Type.</item>
    /// <item>Prevented State and Diagnostic pollers related to those devices.</item>
    /// <item>Any user-initiated actions on those devices fail immediately.</item>
    /// </list>
    /// </remarks>
    /// <param name="response">The device action response that was received.</param>
    Task OnDeviceActionResponseAsync(ActionResponse response);

    /// <summary>
    /// Based on this action response's metadata, updates or initializes consensus and API Instance statuses.
    /// </summary>
    Task OnApiInstanceRegisterAction(
        int clusterProtocolAdapterId,
        bool isAtLeastOneSuccess,
        string apiId,
        string apiInstanceAddress,
        ActionResponseClusterMetadata clusterResponseMetadata,
        ComponentType paComponentType);

    /// <summary>
    /// Called when the API instance is unregistered or disconnected from PA.
    /// </summary>
    /// <param name="protocolInstance">The API instance that was unregistered or disconnected from PA.</param>
    /// <param name="protocolAdapter">The PA on which the API instance was registered.</param>
    /// <param name="protocol">The Protocol which supports API instance.</param>
    Task OnApiInstanceUnregisterAsync(ProtocolInstance protocolInstance, ProtocolAdapter protocolAdapter, ProtocolDefinition protocol);

    /// <summary>
    /// Processes the successful initialization of a Protocol Adapter by performing the following tasks:
    /// <list type="bullet">
    /// <item>For each of the unreachable <paramref name="unreachableApiInstanceAddresses"/>, it updates consensus and API instance status.</item>
    /// <item>Checks if the PA has newly became reachable for some API instances and, if so, moves them from Unavailable to Active.</item>
    /// </list>
    /// </summary>
    /// <param name="clusterProtocolAdapterId">The ID of the universal (cluster) protocol adapter.</param>
    /// <param name="physicalProtocolAdapterId">The ID of the physical PA that successfully initialized.</param>
    /// <param name="apiId">The universal ID of the API to which the new API instance addresses belong.</param>
    /// <param name="unreachableApiInstanceAddresses">The list of Cluster API Instance addresses that PA cannot reach.</param>
    Task OnPaInitializeSuccess(int clusterProtocolAdapterId, int physicalProtocolAdapterId, string apiId, IList<string> unreachableApiInstanceAddresses);

    /// <summary>
    /// Updates the consensus and API instance statuses after a physical Protocol Adapter is disconnected or deleted.
    /// </summary>
    /// <param name="clusterProtocolAdapterId">The ID of the universal (cluster) protocol adapter.</param>
    /// <param name="physicalProtocolAdapterId">The ID of the physical PA that was disconnected or deleted.</param>
    Task OnPhysicalPaDisconnectedOrDeletedAsync(int clusterProtocolAdapterId, int physicalProtocolAdapterId);

    /// <summary>
    /// Updates the consensus and API instance statuses for the specified list of physical PAs which should have disconnected Cluster API Instances.
    /// </summary>
    /// <remarks>This covers the case in which one or several PAs have been disconnected or deleted from a cluster. Each PA corresponds to an entry in the specified collection.</remarks>
    /// <param name="clusterProtocolAdapterId">The ID of the universal (cluster) protocol adapter.</param>
    /// <param name="physicalProtocolAdapterIdsToUpdate">A collection of PA IDs whose statuses should be updated.</param>
    Task OnPhysicalPaDisconnectedOrDeletedAsync(int clusterProtocolAdapterId, IReadOnlyCollection<int> physicalProtocolAdapterIdsToUpdate);

    /// <summary>
    ///     From the list of physical PAs, all the PAs collectively that are connected to the given PA, return a HashSet of API
    ///     instances Addresses as a string that are not reachable. If one or more reachable Api instances address are found
    ///     with respect to all the physical PAs set as true, it will remove it from the HashSet before we do a final API
    ///     instance status update.
    /// </summary>
    /// <param name="clusterProtocolAdapterId">The ID of the universal (cluster) protocol adapter that existed.</param>
    /// <returns>A HashSet of API instance address strings.</returns>
    Task<IDictionary<string, HashSet<string>>> GetUniversallyUnreachableApiInstancesForClusterAsync(int clusterProtocolAdapterId);

    /// <summary>
    /// Returns a HashSet of PA IDs connected to the cluster where the given API Instance is unreachable.
    /// </summary>
    /// <param name="clusterProtocolAdapterId">The ID of the universal (cluster) protocol adapter.</param>
    /// <param name="apiId">The universal ID of the API to which the API Instance belongs.</param>
    /// <param name="apiInstanceAddress">Address of the API Instance to lookup.</param>
    Task<HashSet<int>> GetProtocolAdapterIdsWhichCanNotReachApiInstanceAsync(int clusterProtocolAdapterId, string apiId, string apiInstanceAddress);

    /// <summary>
    /// Checks whether the specified API Instance address is reachable by PA.
    /// The address is considered reachable, when the number of PAs that can not reach it is less than the required number of reachable PAs.
    /// </summary>
    /// <param name="physicalProtocolAdapterId">The ID of the physical PA</param>
    /// <param name="clusterProtocolAdapterId">The ID of the universal (cluster) protocol adapter.</param>
    /// <param name="apiId">The API ID</param>
    /// <param name="apiInstanceAddress">The API Instance address</param>
    Task<bool> IsApiInstanceReachableByProtocolAdapterAsync(int clusterProtocolAdapterId, int physicalProtocolAdapterId, string apiId, string apiInstanceAddress);
}

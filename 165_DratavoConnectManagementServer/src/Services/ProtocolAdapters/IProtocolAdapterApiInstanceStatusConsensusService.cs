using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.TransactionEngine.Communication;

using System.Collections.Generic;
using System.Threading.Tasks;
using ProtocolDefinition = Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities.ProtocolDefinition;

namespace Dratavo.Connect.ManagementServer.Services.ProtocolAdapters;

/// <summary>
/// Keeps track of which API instances each protocol adapter in a cluster can reach, and updates it
/// on registrations, responses and membership changes.
/// </summary>
public interface IProtocolAdapterApiInstanceStatusConsensusService
{
	/// <summary>
	/// Calculates API Instance id and APIs which are can not be reached from all PAs in a cluster
	/// </summary>
	/// <param name="clusterProtocolAdapterId">Cluster id</param>
	/// <returns> Dictionary Key :  ApiInstanceId, Value : The HashSet of ApiIds</returns>
	Task<IDictionary<string, HashSet<string>>> GetUniversallyUnreachableApiInstancesForClusterAsync(
		int clusterProtocolAdapterId);

	/// <summary>
	/// Returns the IDs of all the PAs that are not able to reach the specified API instance.
	/// </summary>
	/// <param name="clusterProtocolAdapterId">Cluster Id</param>
	/// <param name="apiId">Api Id</param>
	/// <param name="apiInstanceAddress">Api Instance Address</param>
	/// <returns><see cref="HashSet{T}"/> of PA ids</returns>
	Task<HashSet<int>> GetProtocolAdapterIdsWhichCanNotReachApiInstanceAsync(
		int clusterProtocolAdapterId, string apiId, string apiInstanceAddress);

	/// <summary>
	/// Check if the API Instance can be reached from PA
	/// </summary>
	/// <param name="clusterProtocolAdapterId">Cluster id</param>
	/// <param name="physicalProtocolAdapterId">Id of the PA that will be checked if it can reach the endpoint or not</param>
	/// <param name="apiId">Id of the API</param>
	/// <param name="apiInstanceAddress">API instance URL</param>
	Task<bool> IsApiInstanceReachableByProtocolAdapterAsync(int clusterProtocolAdapterId,
		int physicalProtocolAdapterId, string apiId, string apiInstanceAddress);

	/// <summary>
	/// Feeds reachability information from device action responses into the cluster records.
	/// </summary>
	Task OnDeviceActionResponseAsync(ActionResponse response);
	/// <summary>
	/// Reset unreachable API Instances info of cluster members when API Instance registration success or API URL added or updated
	/// </summary>
	Task OnApiInstanceRegisterAction(int clusterProtocolAdapterId, bool isAtLeastOneSuccess, string apiId,
		string apiInstanceAddress, ActionResponseClusterMetadata clusterResponseMetadata, ComponentType paComponentType);

	/// <summary>
	/// Removes Cluster info related to Api Instance. Clean unreachable API Instance info inside PAs
	/// </summary>
	/// <param name="protocolInstance">Deleted API Instance entity</param>
	/// <param name="protocolAdapter">PA to which Api Instance belong to</param>
	/// <param name="protocol">Protocol of the API</param>
	Task OnApiInstanceUnregisterAsync(ProtocolInstance protocolInstance, ProtocolAdapter protocolAdapter, ProtocolDefinition protocol);

	/// <summary>
	/// Calculates and updates the cluster properties in case when Api Instance is unavailable for PA. 
	/// </summary>
	/// <param name="clusterProtocolAdapterId">Cluster Id</param>
	/// <param name="physicalProtocolAdapterId">Id of the PA whose update has been failed</param> 
	/// <param name="apiId">Is for which the update has been failed</param>
	/// <param name="unreachableApiInstanceAddresses">List of Api Instances which are not reachable inside Cluster</param>
	Task OnPaInitializeSuccess(int clusterProtocolAdapterId, int physicalProtocolAdapterId, string apiId, IList<string> unreachableApiInstanceAddresses);

	/// <summary>
	/// Remove info about PA in the cluster.
	/// </summary>
	/// <param name="clusterProtocolAdapterId">cluster PA id</param>
	/// <param name="physicalProtocolAdapterId">deleted PA</param>
	Task OnPhysicalPaDisconnectedOrDeletedAsync(int clusterProtocolAdapterId, int physicalProtocolAdapterId);

	/// <summary>
	/// Remove info about PA in the cluster.
	/// </summary>
	/// <param name="clusterProtocolAdapterId">cluster PA id</param>
	/// <param name="physicalProtocolAdapterIdsToUpdate">deleted PA list</param>
	Task OnPhysicalPaDisconnectedOrDeletedAsync(int clusterProtocolAdapterId,
		IReadOnlyCollection<int> physicalProtocolAdapterIdsToUpdate);
}

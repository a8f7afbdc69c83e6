using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.TransactionEngine.Communication;

using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.ProtocolAdapters;

/// <summary>
/// Keeps the stored cluster state of protocol adapters up to date.
/// </summary>
public interface IProtocolAdapterClusterStatusService
{
	/// <summary>
	/// Overload taking only an id, for callers that have not loaded the adapter.
	/// </summary>
	Task UpdateProtocolAdapterClusterStatusAsync(int protocolAdapterId, ProtocolAdapterClusterState clusterState);

	/// <summary>
	/// Overload taking the adapter entity itself.
	/// </summary>
	Task UpdateProtocolAdapterClusterStatusAsync(ProtocolAdapter protocolAdapter,
			ProtocolAdapterClusterState newClusterState);

	/// <summary>
	/// Updates cluster member statuses after API registration.
	/// </summary>
	/// <param name="clusterProtocolAdapterId">Cluster PA ID</param>
	/// <param name="isAtLeastOneSuccess">Register success or not</param>
	/// <param name="clusterResponseMetadata">Exception metadata</param>
	Task UpdateClusterMemberStatusesAfterApiRegistrationAsync(
		int clusterProtocolAdapterId, bool isAtLeastOneSuccess, ActionResponseClusterMetadata clusterResponseMetadata, ComponentType paComponentType);

	/// <summary>
	/// Unset the ApiInstanceDisconnected flag in the cluster member after reconnection
	/// </summary>
	/// <param name="clusterMember">Cluster member</param>
	/// <param name="protocolId">Protocol id</param>
	Task UpdateClusterMemberAfterApiInstanceReconnectionAsync(ProtocolAdapter clusterMember, int protocolId);

	/// <summary>
	/// Set ApiInstanceDisconnected flag in cluster member and the cluster (when API Instance disconnects/deleted)
	/// </summary>
	/// <param name="clusterMember">Cluster member</param>
	/// <param name="protocolId">Protocolid</param>
	Task UpdateClusterMemberAfterApiInstanceDisconnectsAsync(ProtocolAdapter clusterMember, int protocolId);

	/// <summary>
	/// Check if there are any more PAs that support the API the APi Instance belongs to. If no PA
	/// is found to support the API, mark the cluster as disconnected and update cluster properties in DB.
	/// </summary>
	/// <param name="protocolInstance">API Instance</param>
	/// <param name="protocolAdapter">PA to which this API Instance belongs to</param>
	Task UpdateClusterStateOnProtocolInstanceDisconnectionOrDeletionAsync(ProtocolInstance protocolInstance,
		ProtocolAdapter protocolAdapter);
}

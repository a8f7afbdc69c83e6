/*
 * Contract for reconciling API-registered notifications across a protocol adapter cluster. Each
 * notification is processed with both the cluster adapter and the physical adapter that reported
 * it, plus the protocol, and yields a result type nested in
 * ProtocolAdapterApiRegisteredConsensusService. Deleting an adapter also takes its cluster
 * adapter.
 */
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.TransactionEngine.Communication;

using System.Threading.Tasks;
using ProtocolDefinition = Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities.ProtocolDefinition;

namespace Dratavo.Connect.ManagementServer.Services.ProtocolAdapters;

public interface IProtocolAdapterApiRegisteredConsensusService
{
	Task<ProtocolAdapterApiRegisteredConsensusService.ApiRegisteredConsensusResult>
		ProcessApiRegisteredNotificationAsync(ApplicationDbContext context,
			ApiRegistered apiRegistered,
			ProtocolAdapter clusterProtocolAdapter,
			ProtocolAdapter physicalProtocolAdapter,
			ProtocolDefinition protocol);

	Task OnProtocolAdapterDeleteAsync(ApplicationDbContext context, ProtocolAdapter deletedProtocolAdapter,
		ProtocolAdapter clusterProtocolAdapter);
}

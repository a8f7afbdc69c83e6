/*
 * Declares processing of protocol adapter state. It covers state updates, protocol action
 * responses and API registration that yields a protocol instance. It also builds validation data
 * and initialization messages, and broadcasts file store and print server info to connected
 * adapters.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.ClusterOrchestration;
using Dratavo.Connect.ManagementServer.WebEntities.Settings;
using Dratavo.Connect.TransactionEngine.Communication;
using BrowserNotificationType = Dratavo.Connect.ManagementServer.WebEntities.BrowserNotificationType;
using ProtocolDefinition = Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities.ProtocolDefinition;

namespace Dratavo.Connect.ManagementServer.Services.Communication
{
	public interface IProtocolAdapterStateProcessorService : IDisposable
	{
		void Run();

		Task ProcessProtocolActionResponseAsync(ApplicationDbContext context, ActionResponse actionResponse);

		Task ProcessProtocolAdapterStateUpdateAsync(ApplicationDbContext context, ProtocolAdapterState state);

		/// <summary>
		/// Both registration methods return the protocol instance for the given adapter and
		/// protocol definition. Finalize completes a creation begun elsewhere.
		/// </summary>
		Task<DataStructures.SystemComponentEntities.ProtocolInstance> ProcessApiRegisteredAsync(ApplicationDbContext context, ApiRegistered apiRegistered, DataStructures.SystemComponentEntities.ProtocolAdapter protocolAdapter, ProtocolDefinition protocol);

		Task<DataStructures.SystemComponentEntities.ProtocolInstance> FinalizeCreationOfProtocolInstanceAsync(ApplicationDbContext context, ApiRegistered apiRegistered, DataStructures.SystemComponentEntities.ProtocolAdapter protocolAdapter, ProtocolDefinition protocol);
		List<JsonObject> GetProtocolAdapterValidationData(ApplicationDbContext context, DataStructures.SystemComponentEntities.ProtocolAdapter protocolAdapter);
		/// <summary>
		/// clusterProtocolAdapterId is nullable, so initialization can be sent without a cluster
		/// adapter id.
		/// </summary>
		Task CreateAndSendProtocolAdapterInitializationMessagesAsync(ApplicationDbContext context, DataStructures.SystemComponentEntities.ProtocolAdapter protocolAdapter, int? clusterProtocolAdapterId);
		Task SendFileStoreInfoToAllConnectedPasAsync();
		/// <summary>
		/// Unlike the file store broadcast, this takes the print server configuration to send.
		/// </summary>
		Task SendPrintServerInfoToAllConnectedPasAsync(PrintServerConfigView configView);
	}
}

/*
 * Declares the handler that answers an orchestration message with a reply and follow-up actions,
 * plus the flag set of those actions and the ids of message types.
 */
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.WebEntities;
using System;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.ClusterOrchestration
{
	public interface IMessageHandler
	{
		/// <summary>
		/// Returns both a reply message and the actions the caller should take after sending it.
		/// </summary>
		Task<(OrchestrationMessage, OrchestrationResponseAction)> ProcessOrchestrationMessageAsync(OrchestrationMessage message);
	}

	/// <summary>
	/// The values are distinct bits, so they combine. For example, 3 asks for both a
	/// database-connection-lost notice and a component reload, and 0 asks for nothing.
	/// </summary>
	[Flags]
	public enum OrchestrationResponseAction
	{
		None = 0,
		NotifyBossDbConnectionLost = 1,
		ReloadComponent = 2
	}

	/// <summary>
	/// Several requests have a result type one above them, for example SyncAppSettings 16 paired
	/// with SyncAppSettingsResult 17, and Ping 4 with Pong 5.
	/// </summary>
	public enum OrchestrationMessageTypeId
	{
		Ok = 0x01,
		Hello = 0x02,
		Ping = 0x04,
		Pong = 0x05,
		MaintenanceModeEnabled = 6,
		DbConnectionLost = 8,
		DbConnectionRecovered = 10,
		HealthCheckStartRequested = 12,
		HealthCheckStatusRequested = 14,
		SyncAppSettings = 16,
		SyncAppSettingsResult = 17,
		ValidateAppSettings = 18,
		ValidateAppSettingsResult = 19
	}
}

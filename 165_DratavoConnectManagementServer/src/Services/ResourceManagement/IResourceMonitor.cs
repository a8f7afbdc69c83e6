/*
 * Tracks resources and holds conditions grouped by origin, which can be set or cleaned one at a
 * time or in batches.
 */
using System.Collections.Generic;

using Dratavo.Connect.Common.ResourceManagement;
using Dratavo.Connect.TransactionEngine.Communication;

namespace Dratavo.Connect.ManagementServer.Services.ResourceManagement;

public interface IResourceMonitor : IResourceTracker
{
	void CleanCondition(ResourceConditionOrigins origin);
	void CleanConditions(IEnumerable<ResourceConditionOrigins> origins);
	void SetCondition(IResourceCondition condition);
	void SetConditions(IEnumerable<IResourceCondition> conditions);
	/// <summary>
	/// Returns an IResourcesState, the type a condition's CheckConditionHandler takes.
	/// </summary>
	IResourcesState GetSnapshot();
	void ConsumeResourcesForMsIncomingQueueMessageIfRequired(IncomingManagementServerMessage incomingMessage);
	/// <summary>
	/// Returns the state of all held conditions as text.
	/// </summary>
	string AllConditionsState();
}

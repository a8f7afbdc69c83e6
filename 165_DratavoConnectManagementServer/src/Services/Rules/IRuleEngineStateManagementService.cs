/*
 * Feeds device state updates and newly found devices into the rule engine; Run starts its
 * processing.
 */
using Dratavo.Connect.ManagementServer.Rules.Engine2.Outputs;
using Dratavo.Connect.ProtocolDefinitions.Models.State;
using Dratavo.Connect.TransactionEngine.Communication;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.Rules;

public interface IRuleEngineStateManagementService : IDisposable
{
	void Run();
	/// <summary>
	/// The changed property ids may be omitted, leaving the parameter null.
	/// </summary>
	Task IncomingStateUpdateAsync(int deviceId, string deviceName, ActionResponse actionResponse, StateLite updatedStateLite, HashSet<string> changedProperties = null);
	/// <summary>
	/// Each device comes as an id and device type id pair, along with the trigger that found it.
	/// </summary>
	Task NewDevicesFoundAsync(IEnumerable<(int deviceId, int deviceType)> devices, RuleEvalTrigger ruleEvalTrigger);
}

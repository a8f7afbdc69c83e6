/*
 * Holds the criteria that narrow a rule run: rule, device and device-type ids, the triggering
 * event and initiator, and the properties involved. ToString renders only the criteria that are
 * set, and Clone gives a copy whose id lists can change independently.
 */
using System.Text;
using Dratavo.Connect.ManagementServer.Rules.Engine2.Outputs;
using Dratavo.Connect.ManagementServer.Rules.Engine2.Persistence;

namespace Dratavo.Connect.ManagementServer.Rules.Engine2;

public class RuleFilters
{
	public List<int> deviceIds = new List<int>();
	public List<int> deviceTypeId = new List<int>();
	public List<int>? ruleIds; //uses null lookup to provide distinction from "no rule ids were found"
	public RuleRunInitiator initiator = new RuleRunInitiator();
	public string? eventId;
	public List<int> eventDeviceTypeIds = new();
	public RuleEvalTrigger ruleEvalTrigger;
	public List<string>? conditionProperties;
	/// <summary>
	/// Properties whose value changed in the update that triggered the run; null when unknown.
	/// </summary>
	public HashSet<string>? changedProperties;

	public override string ToString()
	{
		var sb = new StringBuilder();
		// Parts are joined without separators; for example, ruleIds [3] and deviceIds [7] give
		// "RuleId:3DeviceId:7".
		if (ruleIds != null)
		{
			sb.Append($"RuleId:{string.Join(",", ruleIds)}");
		}
		if (deviceIds.Count > 0)
		{
			sb.Append($"DeviceId:{string.Join(",", deviceIds)}");
		}
		if (eventId != null)
		{
			sb.Append("Event:");
			sb.Append(eventId);
		}
		if (eventDeviceTypeIds.Count > 0)
		{
			sb.Append($" DeviceTypes:");
			sb.Append(string.Join(",", eventDeviceTypeIds));
		}
		return sb.ToString();
	}

	/// <summary>
	/// conditionProperties, changedProperties and initiator are shared with the original, not
	/// copied.
	/// </summary>
	public RuleFilters Clone()
	{
		return new RuleFilters
		{
			ruleIds = ruleIds == null ? null : new List<int>(ruleIds),
			deviceIds = new List<int>(deviceIds),
			deviceTypeId = new List<int>(deviceTypeId),
			eventId = eventId,
			eventDeviceTypeIds = new List<int>(eventDeviceTypeIds),
			conditionProperties = conditionProperties,
			changedProperties = changedProperties,
			initiator = initiator
        };
	}


}

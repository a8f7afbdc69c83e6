/*
 * Declares the rule engine's entry points. Device state updates and events arrive with the
 * device's type and group ids, and rules are created, updated and deleted by id from rule text
 * with an IActionFiringHelper. Rule ids can be looked up by device, type, group, or group-and-type
 * pairing.
 */
namespace Dratavo.IoT.ManagementServer.Rules.Engine
{
    using System.Collections.Generic;
    using Dratavo.IoT.ManagementServer.Rules.Engine.Helpers;
    using Dratavo.IoT.RuleEngine.Rule;
    using Dratavo.IoT.ProtocolDefinitions.Models.State;

    public interface IRuleEngine
    {
        void IncomingStateUpdate(int deviceId, int[] typeIds, int[] groupIds, StateLite updatedState, StateLite fullState);
        void IncomingEvent(int deviceId, int[] typeIds, int[] groupIds, string @event);
        /// <summary>
        /// Every optional argument defaults to null except shouldTrigger, which defaults to true.
        /// </summary>
        void CreateRule(int ruleId, string ruleText, IActionFiringHelper actionFiringHelper, bool shouldTrigger = true, bool? wasTransitionLastEvalTrue = null, IEnumerable<int> evalTrueDeviceIds = null, string timeZoneId = null, List<TimeInterval> timeIntervals = null);
        void UpdateRule(int ruleId, string ruleText, IActionFiringHelper actionFiringHelper, string timeZoneId = null, List<TimeInterval> timeIntervals = null);
        void DeleteRule(int ruleId);
        string[] GetComparisonOperators();
        IEnumerable<int> GetDeviceRules(int deviceId);
        IEnumerable<int> GetTypeRules(int typeId);
        IEnumerable<int> GetGroupRules(int groupId);
        IEnumerable<int> GetGroupTypeRules(int groupId, int typeId);
        IEnumerable<int> GetGroupTypeRulesByType(int typeId);
        IEnumerable<int> GetGroupTypeRulesByGroup(int groupId);
    }
}

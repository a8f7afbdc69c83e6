/*
 * Implements the rule engine interface by forwarding each call to one of two objects. A rule
 * factory handles rule creation, update, deletion, evaluation and lookups by device, type and
 * group. A rule filter receives incoming state updates and events. A state update reaches the
 * filter first and then triggers rule evaluation, so evaluation runs after the filter has the new
 * state. Events reach only the filter and trigger no evaluation here.
 */
using System.Collections.Generic;
using Dratavo.IoT.ManagementServer.Rules.Engine.Helpers;
using Dratavo.IoT.ManagementServer.Rules.Engine.Matching;
using Dratavo.IoT.ProtocolDefinitions.Models.State;
using Dratavo.IoT.RuleEngine.Rule;

namespace Dratavo.IoT.ManagementServer.Rules.Engine
{
    public class RuleEngine : IRuleEngine
    {
        /// <summary>
        /// Comparison operators reported by GetComparisonOperators; the array is shared by all
        /// instances.
        /// </summary>
        private static readonly string[] Comparators =
        {
            "==", "!=", ">", ">=", "<", "<=",
        };

        private readonly RuleFactory ruleFactory;
        private readonly IRuleFilter ruleFilter;

        /// <summary>
        /// Takes the concrete RuleFilter but keeps it only through the IRuleFilter interface.
        /// </summary>
        public RuleEngine(RuleFactory ruleFactory, RuleFilter ruleFilter)
        {
            this.ruleFactory = ruleFactory;
            this.ruleFilter = ruleFilter;
        }

        public void IncomingStateUpdate(int deviceId, int[] typeIds, int[] groupIds, StateLite updatedState, StateLite fullState)
        {
            ruleFilter.IncomingStateUpdate(deviceId, typeIds, groupIds, updatedState, fullState);
            // Runs after the filter call, so the state passed in has reached the filter before
            // rules are evaluated.
            ruleFactory.EvaulateRules();
        }

        public void IncomingEvent(int deviceId, int[] typeIds, int[] groupIds, string @event)
        {
            ruleFilter.IncomingEvent(deviceId, typeIds, groupIds, @event);
        }

        public void CreateRule(
            int ruleId,
            string ruleText,
            IActionFiringHelper actionFiringHelper,
            bool shouldTrigger = true,
            bool? wasTransitionLastEvalTrue = null,
            IEnumerable<int> evalTrueDeviceIds = null,
            string timeZoneId = null,
            List<TimeInterval> timeIntervals = null)
        {
            // A null wasTransitionLastEvalTrue is passed on as false through GetValueOrDefault.
            // The other optional values are passed on unchanged, nulls included.
            ruleFactory.CreateRule(ruleId, ruleText, actionFiringHelper, shouldTrigger, wasTransitionLastEvalTrue.GetValueOrDefault(), evalTrueDeviceIds, timeZoneId, timeIntervals);
        }

        public void UpdateRule(int ruleId, string ruleText, IActionFiringHelper actionFiringHelper, string timeZoneId = null, List<TimeInterval> timeIntervals = null)
        {
            ruleFactory.UpdateRule(ruleId, ruleText, actionFiringHelper, timeZoneId, timeIntervals);
        }

        public void DeleteRule(int ruleId)
        {
            ruleFactory.DeleteRule(ruleId);
        }

        public string[] GetComparisonOperators()
        {
            // Returns the static array itself, not a copy, so a change to one of its elements is
            // seen by every later caller.
            return Comparators;
        }

        public IEnumerable<int> GetDeviceRules(int deviceId)
        {
            return ruleFactory.GetDeviceRules(deviceId);
        }

        public IEnumerable<int> GetTypeRules(int typeId)
        {
            return ruleFactory.GetTypeRules(typeId);
        }

        public IEnumerable<int> GetGroupRules(int groupId)
        {
            return ruleFactory.GetGroupRules(groupId);
        }

        public IEnumerable<int> GetGroupTypeRules(int groupId, int typeId)
        {
            return ruleFactory.GetGroupTypeRules(groupId, typeId);
        }

        public IEnumerable<int> GetGroupTypeRulesByType(int typeId)
        {
            return ruleFactory.GetGroupTypeRulesByType(typeId);
        }

        public IEnumerable<int> GetGroupTypeRulesByGroup(int groupId)
        {
            return ruleFactory.GetGroupTypeRulesByGroup(groupId);
        }
    }
}

/*
 * Keeps the live set of rules keyed by rule id and manages their lifecycle. Rule text is parsed
 * into a context by a visitor, wrapped in a RuleEntity, registered with the rule filter, stored in
 * the dictionary and then optionally started. Deleting and updating a rule undo those steps: stop,
 * remove the filter, then delete the entity. The dictionary is the state shared by all methods,
 * and the lookup methods scan it for rules that refer to a given device, type, group or group-type
 * pair.
 */
using log4net;
using Dratavo.IoT.ManagementServer.Rules.Context;
using Dratavo.IoT.ManagementServer.Rules.Context.Entities;
using Dratavo.IoT.ManagementServer.Rules.Engine.Helpers;
using Dratavo.IoT.ManagementServer.Rules.Engine.Matching;
using Dratavo.IoT.ManagementServer.Rules.Grammar;
using Dratavo.IoT.RuleEngine.Rule;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Dratavo.IoT.ManagementServer.Rules.Engine
{
    public class RuleFactory
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly ITriggerFactory _triggerFactory;
        private readonly IRuleFilter _ruleFilter;
        /// <summary>
        /// Live rules by id. CreateRule adds entries, DeleteRule removes them and UpdateRule
        /// replaces them in place.
        /// </summary>
        private readonly Dictionary<int, IRuleEntity> _rules = new Dictionary<int, IRuleEntity>();

        public IRuleValidationHelper RuleValidationHelper { get; }
        public IActionCreationHelper ActionCreationHelper { get; }

        public RuleFactory(IActionCreationHelper actionCreationHelper, ITriggerFactory triggerFactory, IRuleFilter ruleFilter, IRuleValidationHelper ruleValidationHelper)
        {
            ActionCreationHelper = actionCreationHelper;
            _triggerFactory = triggerFactory;
            _ruleFilter = ruleFilter;
            RuleValidationHelper = ruleValidationHelper;
        }

        /// <summary>
        /// The two last-evaluation arguments are passed to Start so a rule can resume with earlier
        /// state. When shouldTrigger is false, the rule is stored and filtered but not started.
        /// </summary>
        internal void CreateRule(
            int ruleId,
            string ruleText,
            IActionFiringHelper actionFiringHelper,
            bool shouldTrigger = true,
            bool wasTransitionLastEvalTrue = false,
            IEnumerable<int> wasEvalTrueDeviceIds = null,
            string timeZoneId = null,
            List<TimeInterval> timeIntervals = null)
        {
            IRuleEntity ruleEntity = null;
            try
            {
                var ruleContextCreationVisitor = new RuleContextCreationVisitor(RuleValidationHelper, ruleText);
                IManagementRuleContext ruleContext = ruleContextCreationVisitor.VisitRule();
                ruleEntity = new RuleEntity(ruleId, actionFiringHelper, ActionCreationHelper, _triggerFactory, ruleContext, timeZoneId, timeIntervals);
                _ruleFilter.CreateRuleFilter(ruleEntity, ruleContext);

                // Add throws on a duplicate id, which sends control into the catch block after the
                // new entity and its filter were already created.
                _rules.Add(ruleId, ruleEntity);
                if (shouldTrigger)
                {
                    Log.Debug($"Start rule {ruleEntity.Id}");
                    ruleEntity.Start(wasTransitionLastEvalTrue, wasEvalTrueDeviceIds);
                }
            }
            catch (Exception e)
            {
                // The entity is null here if parsing or the RuleEntity constructor threw.
                // Otherwise the partly set up entity is deleted.
                ruleEntity?.Delete();
                // The reference check removes only an entry this call added. If an older rule
                // already had the same id and Add threw, that older rule stays in the dictionary.
                if (ruleEntity != null && _rules.TryGetValue(ruleId, out var addedEntity) && ReferenceEquals(addedEntity, ruleEntity))
                {
                    _ruleFilter.DeleteRule(ruleId);
                    _rules.Remove(ruleId);
                }
                Log.Error($"Rule verification failed", e);
                // Rethrows the original exception so the caller sees why the rule was rejected.
                throw;
            }
        }

        /// <summary>
        /// An unknown id is silently ignored. The rule is stopped before its filter and entity are
        /// removed.
        /// </summary>
        internal void DeleteRule(int ruleId)
        {
            if (_rules.TryGetValue(ruleId, out var ruleEntity))
            {
                ruleEntity.Stop();
                _ruleFilter.DeleteRule(ruleId);
                ruleEntity.Delete();
                _rules.Remove(ruleId);
            }
        }



        internal void UpdateRule(int ruleId, string ruleText, IActionFiringHelper actionFiringHelper,
            string timeZoneId = null, List<TimeInterval> timeIntervals = null)
        {
            // An id not yet stored is created and started with default evaluation state.
            if (!_rules.TryGetValue(ruleId, out var ruleEntity))
            {
                CreateRule(ruleId, ruleText, actionFiringHelper, timeZoneId: timeZoneId, timeIntervals: timeIntervals);
                return;
            }
            IManagementRuleContext ruleContext;
            // The new text is parsed before the old rule is touched, so a parse failure leaves the
            // existing rule running unchanged.
            try
            {   
                var visitor = new RuleContextCreationVisitor(RuleValidationHelper, ruleText);
                ruleContext = visitor.VisitRule();
            }
            catch (Exception e)
            {
                Log.Error($"Rule verification failed", e);
                throw;
            }
            // Tears down the old rule in the same order as DeleteRule before the replacement is
            // built.
            ruleEntity.Stop();
            _ruleFilter.DeleteRule(ruleId);
            ruleEntity.Delete();
            var temp = new RuleEntity(ruleId, actionFiringHelper, ActionCreationHelper, _triggerFactory, ruleContext, timeZoneId, timeIntervals);
            _ruleFilter.CreateRuleFilter(temp, ruleContext);
            _rules[ruleId] = temp;
            // The replacement always starts with no earlier evaluation state, unlike CreateRule.
            temp.Start(false, null);
        }

        internal void EvaulateRules()
        {
            // Evaluates every stored rule, in dictionary enumeration order.
            foreach (var rule in _rules.Values)
            {
                rule.Evaluate();
            }
        }

        internal IEnumerable<int> GetDeviceRules(int deviceId)
        {
            // Returns the ids of rules with any device reference listing this id, or an empty list
            // if there are none. ToList takes a snapshot of the results.
            return _rules.Where(x => x.Value.Devices.Any(c => c.Ids.Contains(deviceId))).Select(x => x.Key).ToList();
        }

        internal IEnumerable<int> GetTypeRules(int typeId)
        {
            return _rules.Where(x => x.Value.DeviceTypes.Any(c => c.Ids.Contains(typeId))).Select(x => x.Key).ToList();
        }

        internal IEnumerable<int> GetGroupRules(int groupId)
        {
            return _rules.Where(x => x.Value.DeviceGroups.Any(c => c.Ids.Contains(groupId))).Select(x => x.Key).ToList();
        }

        internal IEnumerable<int> GetGroupTypeRules(int groupId, int typeId)
        {
            // Group and type must match in the same entry. For example, an entry for group 3 with
            // type 7 matches (3, 7) but not (3, 8).
            return _rules.Where(x => x.Value.DeviceGroupTypes.Any(c => c.Ids.Contains(groupId) && c.TypeId == typeId)).Select(x => x.Key).ToList();
        }

        internal IEnumerable<int> GetGroupTypeRulesByType(int typeId)
        {
            // Matches on the entry's type alone, whatever groups it lists.
            return _rules.Where(x => x.Value.DeviceGroupTypes.Any(c => c.TypeId == typeId)).Select(x => x.Key).ToList();
        }

        internal IEnumerable<int> GetGroupTypeRulesByGroup(int groupId)
        {
            // Matches on group membership alone, whatever the entry's type.
            return _rules.Where(x => x.Value.DeviceGroupTypes.Any(c => c.Ids.Contains(groupId))).Select(x => x.Key).ToList();
        }
    }
}

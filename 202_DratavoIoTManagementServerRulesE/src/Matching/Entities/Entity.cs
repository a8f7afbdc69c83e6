/*
 * Base class for matching nodes that routes named events to the rule entities registered for them.
 * A registration may carry a selection name for its rule. On an incoming event, a rule with a
 * selection gets SelectionTriggerFired with the device id, and any other rule gets EventFired. The
 * constructor subscribes to the filter's rule deletion event so a deleted rule is dropped from
 * every event list, and DeleteEntity removes that subscription.
 */
namespace Dratavo.IoT.ManagementServer.Rules.Engine.Matching.Entities
{
    using System.Collections.Generic;

    internal abstract class Entity
    {
        protected int Id { get; }
        protected IRuleFilter RuleFilter { get;  }

        protected Entity(int id, IRuleFilter ruleFilter)
        {
            Id = id;
            RuleFilter = ruleFilter;
            this.RuleFilter.RuleDeletionEvent += this.RemoveRuleEvents;
        }

        /// <summary>
        /// Maps an event name to its rules; a rule added twice for the same event is stored twice
        /// and fires twice.
        /// </summary>
        private readonly Dictionary<string, List<IRuleEntity>> eventsToRulesMap = new Dictionary<string, List<IRuleEntity>>();
        /// <summary>
        /// Holds one selection per rule id across all events. A later registration with a selection
        /// overwrites the earlier one and applies to every event of that rule. A registration
        /// without a selection leaves an existing entry in place.
        /// </summary>
        private readonly Dictionary<int, string> ruleIdToSelectionName = new Dictionary<int, string>();
        internal abstract void PruneChild(int profileId);

        internal void AddRuleEvent(IRuleEntity ruleEntity, string @event, string selection = null)
        {
            lock (this.eventsToRulesMap)
            {
                if (!this.eventsToRulesMap.TryGetValue(@event, out List<IRuleEntity> rules))
                {
                    rules = new List<IRuleEntity>();
                    this.eventsToRulesMap.Add(@event, rules);
                }

                rules.Add(ruleEntity);
            }

            if (selection != null)
            {
                lock (ruleIdToSelectionName)
                {
                    ruleIdToSelectionName[ruleEntity.Id] = selection;
                }
            }
        }

        internal void IncomingEvent(int deviceId, string @event)
        {
            IRuleEntity[] ruleEntities = null;
            lock (eventsToRulesMap)
            {
                if (this.eventsToRulesMap.TryGetValue(@event, out List<IRuleEntity> rules))
                {
                    // The rules are copied under the lock so callbacks run without holding it, and
                    // deletions during dispatch do not disturb the loop.
                    ruleEntities = rules.ToArray();
                }
            }

            if (ruleEntities != null && ruleEntities.Length > 0)
            {
                foreach (IRuleEntity ruleEntity in ruleEntities) 
                {
                    string selection = null;
                    lock (ruleIdToSelectionName) 
                    {
                        ruleIdToSelectionName.TryGetValue(ruleEntity.Id, out selection);
                    }

                    if (selection != null)
                    {
                        ruleEntity.SelectionTriggerFired(selection, deviceId);
                    }
                    else
                    {
                        ruleEntity.EventFired();
                    }
                }
            }
        }

        /// <summary>
        /// Subclasses call this when they become empty, so a pruned node no longer reacts to rule
        /// deletions.
        /// </summary>
        protected void DeleteEntity()
        {
            this.RuleFilter.RuleDeletionEvent -= this.RemoveRuleEvents;
        }

        protected void RemoveRuleEvents(object sender, RuleDeletionEventArgs e)
        {
            lock (eventsToRulesMap)
            {
                foreach (var ruleEvents in eventsToRulesMap.Values)
                {
                    // Lists emptied here stay in the map, so the event name remains a key with no
                    // rules.
                    ruleEvents.RemoveAll(x => ( x.Id == e.RuleId ));
                }
            }

            lock (ruleIdToSelectionName)
            {
                ruleIdToSelectionName.Remove(e.RuleId);
            }
        }
    }
}

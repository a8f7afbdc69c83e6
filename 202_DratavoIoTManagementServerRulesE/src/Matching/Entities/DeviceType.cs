/*
 * Matching node for a device type, standing alone or under a group. It keeps a type profile for
 * plain property expressions and a selection profile whose expressions back per-selection
 * expression triggers. Each trigger is keyed by a fresh GUID and mapped back to its rule entity
 * and selection name. On a state update, the selection profile is fed the full state and then the
 * changed state, and every trigger is evaluated. False results are reported as failures for the
 * updating device. Rule deletion tears down that rule's triggers, and once both profiles are
 * pruned the node unsubscribes and removes itself through its parent or the rule filter.
 */
namespace Dratavo.IoT.ManagementServer.Rules.Engine.Matching.Entities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Dratavo.IoT.ManagementServer.Rules.Context.Expressions;
    using Dratavo.IoT.ManagementServer.Rules.Context.Selections;
    using Dratavo.IoT.ManagementServer.Rules.Engine.Matching.Elements;
    using Dratavo.IoT.ProtocolDefinitions.Models.State;
    using Dratavo.IoT.RuleEngine.RuleContext;

    internal class DeviceType : Entity
    {
        private readonly Entity parent;
        private readonly ITriggerFactory triggerFactory;

        private Profile typeProfile;
        private Profile selectionProfile;

        /// <summary>
        /// Set before the triggers are evaluated so ExpressionTriggerFired can tell the rule entity
        /// which device the update came from.
        /// </summary>
        private int incomingStateUpdateDeviceId;

        private readonly Dictionary<string, IExpressionTriggerHandler> expressionTriggers = new Dictionary<string, IExpressionTriggerHandler>();
        private readonly Dictionary<string, IRuleEntity> triggersRulesMap = new Dictionary<string, IRuleEntity>();
        /// <summary>
        /// Keyed by the rule id as a string; lists every trigger key that rule created so all of
        /// them can be removed on rule deletion.
        /// </summary>
        private readonly Dictionary<string, List<string>> ruleToTriggersMap = new Dictionary<string, List<string>>();
        /// <summary>
        /// Trigger key to the selection name passed with it when the trigger fires.
        /// </summary>
        private readonly Dictionary<string, string> triggerSelectionName = new Dictionary<string, string>();

        private readonly object stateUpdateLock = new object();

        private const int TypeProfileId = 0;
        private const int SelectionProfileId = 1;

        internal DeviceType(int id, Entity parent, IRuleFilter ruleFilter, ITriggerFactory triggerFactory)
            : base(id, ruleFilter)
        {
            this.parent = parent;
            this.triggerFactory = triggerFactory;
            // This handler is added alongside the base class's RemoveRuleEvents; PruneChild
            // removes this one and DeleteEntity removes the other.
            this.RuleFilter.RuleDeletionEvent += this.DeleteRuleAssociations;
        }

        /// <summary>
        /// An unknown id clears nothing, but the emptiness check still runs, so a type with neither
        /// profile is pruned at once.
        /// </summary>
        internal override void PruneChild(int profileId)
        {
            switch (profileId)
            {
                case TypeProfileId:
                    typeProfile = null;
                    break;
                case SelectionProfileId:
                    selectionProfile = null;
                    break;
            }
                
            if (typeProfile == null && selectionProfile == null)
            {
                this.RuleFilter.RuleDeletionEvent -= this.DeleteRuleAssociations;
                this.DeleteEntity();

                // A type owned by a group reports to its parent, which removes it from its
                // dictionary; a standalone type asks the rule filter to remove it.
                if (this.parent != null)
                {
                    this.parent.PruneChild(this.Id);
                }
                else
                {
                    this.RuleFilter.PruneDeviceType(this.Id);
                }  
            }
        }

        internal void AddRuleExpression(int ruleId, IPropertyExpressionContext context)
        {
            if (typeProfile == null)
            {
                typeProfile = new Profile(TypeProfileId, this, this.RuleFilter);
            }

            typeProfile.AddRuleExpression(ruleId, context, context.Property);
        }

        /// <summary>
        /// Contexts without an expression are ignored, so nothing is created for them.
        /// </summary>
        internal void AddRuleExpressions(IRuleEntity ruleEntity, ISelectionContext context)
        {
            if (context.ExpressionContext != null) 
            {
                // A new GUID is made on each call, so adding the same rule and selection twice
                // gives two independent triggers.
                string triggerKey = Guid.NewGuid().ToString();

                IRuleContext ruleContext = new RuleContext(new ConditionContext(context.ExpressionContext, null, null), false);
                var rule = this.triggerFactory.CreateTrigger(triggerKey, ruleContext, ruleEntity.TimeZoneId, ruleEntity.TimeIntervals);
                this.expressionTriggers[triggerKey] = new ExpressionTriggerHandler(rule);
                this.expressionTriggers[triggerKey].Start();
                this.expressionTriggers[triggerKey].ExpressionTriggerFired += this.ExpressionTriggerFired;

                this.triggersRulesMap[triggerKey] = ruleEntity;
                this.triggerSelectionName[triggerKey] = context.Selection;
                // A rule's trigger list is created on its first trigger and appended to after
                // that.
                if (!ruleToTriggersMap.TryGetValue(ruleEntity.Id.ToString(), out List<string> triggerKeys))
                {
                    triggerKeys = new List<string>();
                    ruleToTriggersMap[ruleEntity.Id.ToString()] = triggerKeys;
                }

                triggerKeys.Add(triggerKey);

                if (selectionProfile == null)
                {
                    selectionProfile = new Profile(SelectionProfileId, this, this.RuleFilter);
                }

                // Only the selection expressions that ContextTraversal finds are registered on the
                // shared selection profile, all under the rule's id.
                foreach (var selectionExpressionContext in ContextTraversal.GetSelectionExpressionContexts(context.ExpressionContext))
                {
                    selectionProfile.AddRuleExpression(ruleEntity.Id, selectionExpressionContext, selectionExpressionContext.Property);
                }
            }
        }

        internal void IncomingStateUpdate(int deviceId, StateLite updatedState, StateLite fullState)
        {
            lock (stateUpdateLock) // need this lock to make sure there isn't stale expression info being used in selection matching
            {
                if (selectionProfile != null)
                {
                    incomingStateUpdateDeviceId = deviceId;
                    // The handlers are copied under the lock so the ForEach calls walk a list
                    // instead of the live dictionary.
                    List<IExpressionTriggerHandler> handlers = this.expressionTriggers.Values.ToList();
                    selectionProfile.ClearAssignment();
                    selectionProfile.IncomingStateUpdate(fullState); // evaluate full state
                    handlers.ForEach(x => x.ResetExpressionDirtyness()); // set everything to un-dirty
                    selectionProfile.IncomingStateUpdate(updatedState); // populate only new state and set dirtyness flag
                    handlers.ForEach(x => 
                    { 
                        // Evaluate returns the trigger's key through the out parameter; only false
                        // results are reported from here, as a failure for this device.
                        if (x.Evaluate(out string key) == false)
                        {
                            SendFailureToRuleEntity(key, deviceId);

                        }
                    });
                }

                // The type profile receives only the changed state and runs whether or not a
                // selection profile exists.
                typeProfile?.IncomingStateUpdate(updatedState);
            }
        }

       /// <summary>
       /// Runs on every rule deletion, and rules with no triggers on this type are ignored. Each
       /// trigger is deleted before its key is dropped from the three per-trigger maps.
       /// </summary>
       private void DeleteRuleAssociations(object sender, RuleDeletionEventArgs e)
       {
            if (ruleToTriggersMap.TryGetValue(e.RuleId.ToString(), out List<string> triggerKeys))
            {

                foreach (var triggerKey in triggerKeys)
                {
                    expressionTriggers[triggerKey].Delete();
                    expressionTriggers.Remove(triggerKey);
                    triggerSelectionName.Remove(triggerKey);
                    triggersRulesMap.Remove(triggerKey);

                }

                ruleToTriggersMap.Remove(e.RuleId.ToString());
            }
        }


        /// <summary>
        /// Keys already removed by rule deletion are ignored. Otherwise the rule entity gets the
        /// trigger's selection name and the device id of the update in progress.
        /// </summary>
        private void ExpressionTriggerFired(RuleFiredEventArgs e)
        {
            if (this.triggersRulesMap.ContainsKey(e.RuleKey))
            {
                var selectionName = triggerSelectionName[e.RuleKey];
                triggersRulesMap[e.RuleKey].SelectionTriggerFired(selectionName, incomingStateUpdateDeviceId);
            }
        }

        /// <summary>
        /// A key with no mapped rule entity is dropped without a report.
        /// </summary>
        private void SendFailureToRuleEntity(string ruleKey, int deviceId)
        {
            if (this.triggersRulesMap.ContainsKey(ruleKey))
            {
                triggersRulesMap[ruleKey].SelectionTriggerHandleFailure(deviceId);
            }
        }
    }
}

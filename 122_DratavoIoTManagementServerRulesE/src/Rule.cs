using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;
using Dratavo.IoT.ManagementServer.Rules.Engine2.Expressions;
using Dratavo.IoT.ManagementServer.Rules.Engine2.JsonDefinitions;
using Dratavo.IoT.ManagementServer.Rules.Engine2.Persistence;
using Dratavo.IoT.ManagementServer.Rules.Engine2.Utility;

namespace Dratavo.IoT.ManagementServer.Rules.Engine2
{
    /// <summary>
    /// A rule tree node: its own actions, IF conditions each with THEN and optional ELSE child
    /// rules, and an optional EACH block.
    /// </summary>
    internal class Rule
    {
        public List<ConditionBlock> conditions;
        public List<ActionBlock> actionBlocks;
        public EachBlock eachBlock;
        public int id;
        public bool isActive;
        public DateTimeOffset? lastFired;
        public bool includeDebugInfo;
        public string name;
        public RuleType type;
        public string eventId;
        public RelevantEntities relevantConditionEntities;
        public RelevantEntities relevantActionEntities;
        public List<int> eventDeviceTypeIds = new();
        public List<string> collectedDeviceProperties;

        /// <summary>
        /// The sequence number starts at 0 on every evaluation and is shared by the whole tree
        /// through ref, so actions are numbered in declaration order, depth first.
        /// </summary>
        public void EvaluateRule(RuleEvalContext rec, RuleDebug ruleDebug, bool parentIsTrue = true)
        {
            var actionSequence = 0;
            EvaluateRuleInternal(rec, ruleDebug, parentIsTrue, ref actionSequence);
        }

        private void EvaluateRuleInternal(RuleEvalContext rec, RuleDebug ruleDebug, bool parentIsTrue,
            ref int sequenceNo)
        {
            //
            // Process actions when defined
            //
            if (actionBlocks != null)
            {
                // UpdateTransition runs on every action even when the branch is inactive, so
                // transitions are tracked while a branch turns false.
                foreach (var action in actionBlocks)
                {
                    //
                    // Update the transition state every time
                    //
                    action.UpdateTransition(parentIsTrue);
                    //
                    // The rule decides that the action will or might run when
                    //
                    if (parentIsTrue
                        && action.transitionState is TransitionState.FIRE or TransitionState.CANDIDATE)
                        rec.resultActionAccumulator.accumulate(action, sequenceNo);
                    // sequenceNo is increased for every action, including ones not queued, so an
                    // action's number depends only on its position in the tree.
                    ruleDebug?.AddAction(action.ToString());
                    sequenceNo++;
                }
            }

            //
            // Process then and else into either of the two.
            // What we're doing here is n nested expression where each expression
            // is either a terminal expression level or a non-terminal expression such as a logical combination of other expressions each resulting in a truth condition
            // for example
            //
            //  IF xxx
            //  THEN
            //      IF yyy
            //      THEN
            //      ELSE
            //      ....
            //     IF zzz
            //     THEN
            //     ELSE
            
            if (conditions != null)
                foreach (var condition in conditions)
                {
                    //
                    // Each expression is represented by the Rules that form a programmatic independent "THEN" and "ELSE" blocks
                    //
                    var conditionDebug = ruleDebug?.AddCondition();
                    // A null result is what the switch gets when conditionDebug is null, and the
                    // expression evaluates without a debug tree.
                    var result = condition.rootExpression.EvaluateExpression(rec, conditionDebug?.expressionDebugTree).result;
                    // Both branches are always walked, the inactive one with parentIsTrue false.
                    // This keeps transition states and sequence numbers up to date in both.
                    switch (result)
                    {
                            //
                            // Each block declares whether the parent is True or False, along with the condition
                            //
                        case ExpressionEvalResultEnum.TRUE:
                            var thenRuleDebug = conditionDebug?.AddThen(true);
                            // The THEN branch inherits parentIsTrue rather than true, so a false
                            // ancestor keeps all nested actions inactive.
                            condition.thenBlock.EvaluateRuleInternal(rec, thenRuleDebug, parentIsTrue, ref sequenceNo);
                            if (condition.elseBlock != null)
                            {
                                var elseRuleDebug = conditionDebug?.AddElse(false);
                                condition.elseBlock.EvaluateRuleInternal(rec, elseRuleDebug, false, ref sequenceNo);
                            }
                            break;

                        case ExpressionEvalResultEnum.FALSE:
                            var thenRuleDebug1 = conditionDebug?.AddThen(false);
                            condition.thenBlock.EvaluateRuleInternal(rec, thenRuleDebug1, false, ref sequenceNo);
                            if (condition.elseBlock != null)
                            {
                                var elseRuleDebug1 = conditionDebug?.AddElse(true);
                                condition.elseBlock.EvaluateRuleInternal(rec, elseRuleDebug1, parentIsTrue, ref sequenceNo);
                            }
                            break;

                        // ERROR ends this rule's evaluation: later conditions and the EACH block
                        // are skipped, and their actions keep their old transition state.
                        case ExpressionEvalResultEnum.ERROR: return;
                    }
                }

            // The EACH block runs after conditions and inherits parentIsTrue, so an inactive
            // branch keeps the per-device actions inactive.
            if (eachBlock != null)
            {
                eachBlock.EvaluateEach(rec, ruleDebug, parentIsTrue);
            }
        }


        /// <summary>
        ///     Get the dynamic state of the rule and all associated rules to persist as a snapshot for later.
        /// </summary>
        /// <param name="ruleState"></param>
        public void GetTransitionState(RuleTransitionState ruleState)
        {
            // Action states are saved in declaration order; SetTransitionState relies on that
            // order matching by index.
            if (actionBlocks != null)
                //
                // Per action synthesise a state object
                //
                foreach (var actionBlock in actionBlocks)
                    ruleState.AddAction(actionBlock.transitionState);
            //
            // Create a new condition state wrapper
            //
            if (conditions != null)
                foreach (var condition in conditions)
                {
                    // populate the rule state with a condition block containing then and else blocks.
                    var conditionState = ruleState.AddCondition();
                    //
                    // A then rule is always active even for a parent else rule (ifs can be nested)
                    //         
                    condition.thenBlock.GetTransitionState(conditionState.ThenRule);
                    //
                    // An else rule may not always exist.
                    //
                    if (condition.elseBlock != null)
                    {
                        // ElseRule is left null when there is no ELSE, and restore uses that null
                        // to skip the branch.
                        conditionState.ElseRule = new RuleTransitionState();
                        condition.elseBlock.GetTransitionState(conditionState.ElseRule);
                    }
                    
                }

            if (eachBlock != null)
            {
                //
                // Per each we want to snapshot all the devices that participate in the each clause
                //
                var eachState = ruleState.AddEach();
                eachBlock.GetTransitionState(eachState);
            }
        }

        /// <summary>
        ///     Restore any transition state saved as part of a persistence state object.
        ///     This function is deep an recursive
        /// </summary>
        /// <param name="ruleState"></param>
        public void SetTransitionState(RuleTransitionState ruleState)
        {
            // A count mismatch means the saved state is from a different shape of rule. Restore
            // then stops completely, so the conditions and EACH below are not restored either.
            if (ruleState.actionStates != null)
            {
                //
                // A list item for each action associated with a rule in order of declaration
                // that is stored as the dynamic state.
                //
                if (ruleState.actionStates.Count != actionBlocks.Count) return;

                for (var i = 0; i < ruleState.actionStates.Count; i++)
                {
                    var actionBlock = actionBlocks[i];

                    var transitionState = ruleState.actionStates[i];

                    actionBlock.SetTransition(transitionState);
                }
            }

            // Conditions are matched by index. A mismatched count returns early and leaves the
            // EACH block unrestored.
            if (ruleState.conditionStates != null)
            {
                //
                // A condition state consists of both then and else blocks which
                // also may have dynamic state saved.
                //
                if (ruleState.conditionStates.Count != conditions.Count) return;

                for (var i = 0; i < ruleState.conditionStates.Count; i++)
                {
                    var thenRule = conditions[i].thenBlock;
                    var thenState = ruleState.conditionStates[i].ThenRule;
                    thenRule.SetTransitionState(thenState);

                    var elseRule = conditions[i].elseBlock;
                    var elseState = ruleState.conditionStates[i].ElseRule;
                    // Saved ELSE state is applied only when present, since not every condition has
                    // an ELSE branch.
                    if (elseState != null)
                        elseRule.SetTransitionState(elseState);
                }
            }

            // ruleState.eachState is passed through as-is, with no null check here.
            if (eachBlock != null)
            {
                //
                // Each is persisted as a list where items cary the ids or names of the thing
                // that is being selected e.g. device id if the each operator was used to run
                // the rule repeatedly for each device in group.
                //
                eachBlock.SetTransitionState(ruleState.eachState);
            }
        }

        /// <summary>
        /// Unlike UsesProperty, this ignores the properties used by actions at this level.
        /// </summary>
        public bool UsesPropertyInConditions(string propertyId)
        {
            if (conditions != null)
                foreach (var condition in conditions)
                    if (condition.UsesProperty(propertyId))
                        return true;

            if (eachBlock != null)
                if (eachBlock.UsesPropertyInConditions(propertyId))
                    return true;

            return false;
        }

        public bool UsesProperty(string propertyId)
        {
            // Recursively traverse all rules in tree 
            if (conditions != null)
                foreach (var condition in conditions)
                    if (condition.UsesProperty(propertyId))
                        return true;

            if (actionBlocks != null)
                foreach (var actionBlock in actionBlocks)
                    if (actionBlock.UsesProperty(propertyId))
                        return true;
            //
            // Iterate each block
            if (eachBlock != null)
                if (eachBlock.UsesProperty(propertyId))
                    return true;

            return false;
        }

        /// <summary>
        /// Check if Action Block is using group ids or not.
        /// This is used particularly when user deletes group used in action block.
        /// </summary>
        /// <param name="groupIds">List of group ids</param>
        /// <returns>returns true if rule uses action block that consists of group ids</returns>
        public bool AreGroupIdsUsedInActionBlock(List<int> groupIds)
        {
            // Only actions that use Global_AddDeviceToGroup are inspected. For each group-id input
            // key, the first value is read as comma-separated ids, e.g. "3,7" matches when
            // groupIds contains 7.
            if (actionBlocks != null)
            {
                foreach (var actionBlock in actionBlocks)
                {
                    var hasAddDeviceToGroupProperty = actionBlock.UsesProperty("Global_AddDeviceToGroup");
                    if (actionBlock.inputs?.Values != null && hasAddDeviceToGroupProperty)
                    {
                        foreach (var inputKey in RuleEngine.ActionInputsWithGroupIds)
                        {
                            if (actionBlock.inputs.ContainsKey(inputKey))
                            {
                                if (actionBlock.inputs[inputKey].Values
                                        .FirstOrDefault().ConvertCsvToEnumerable().Any(id => groupIds.Contains(id)))
                                    return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Renders the tree as text: actions first, then IF/THEN/ELSE with each nested level
        /// indented one step. Conditions without a root expression are left out.
        /// </summary>
        public string ToString(int indentLevel = 0)
        {
            var s = new System.Text.StringBuilder();
            if (actionBlocks != null)
                foreach (var actionBlock in actionBlocks)
                    s.AppendLine(Str.makeTab(indentLevel) + actionBlock);
            if (conditions != null)
                foreach (var conditionBlock in conditions)
                    if (conditionBlock.rootExpression != null)
                    {
                        s.AppendLine(Str.makeTab(indentLevel) + "IF ");
                        s.AppendLine(Str.makeTab(indentLevel + 1) + conditionBlock.rootExpression);
                        s.AppendLine(Str.makeTab(indentLevel) + "THEN ");
                        s.AppendLine(conditionBlock.thenBlock.ToString(indentLevel + 1));

                        if (conditionBlock.elseBlock != null)
                        {
                            s.AppendLine(Str.makeTab(indentLevel) + "ELSE ");
                            s.AppendLine(conditionBlock.elseBlock.ToString(indentLevel + 1));
                        }
                    }

            if (eachBlock != null) s.AppendLine(eachBlock.ToString(indentLevel));
            return s.ToString();
        }
    }
}

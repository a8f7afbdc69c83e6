/*
 * A rule variant with no conditions: evaluating it hands each action block, with its entities and
 * position, to the context's result accumulator. It keeps no transition state, reports no property
 * used in conditions, and matches a property only by action block name. Group usage is found by
 * taking the first value of specific inputs on blocks named Global_AddDeviceToGroup and converting
 * it with ConvertCsvToEnumerable.
 */
using System.Text;

using Dratavo.Connect.Common.Extensions;

namespace Dratavo.Connect.ManagementServer.Rules.Engine2
{
    class RuleAction : RuleBase
    {
        public List<ActionBlock> actionBlocks = null!;
        /// <summary>
        /// This field hides RuleBase.collectedDeviceProperties, so code holding the rule as
        /// RuleBase reads and writes a different field.
        /// </summary>
        public List<string>? collectedDeviceProperties;

        public override void EvaluateRule(RuleEvalContext rec)
        {
            // Zero-based position of each block in actionBlocks, passed with it to the
            // accumulator, e.g. the third block gets 2.
            var actionIndex = 0;
            foreach (var actionBlock in actionBlocks)
            {
                rec.resultActionAccumulator.accumulate(
                    actionBlock,
                    actionBlock.relevantEntities,
                    actionIndex);
                actionIndex++;
            }
        }

        /// <summary>
        /// Together with the ignoring setter below, saving and restoring transition state is a
        /// no-op for this rule.
        /// </summary>
        public override string? GetTransitionState()
        {
            return null;
        }

        public override void SetTransitionState(string? ruleState)
        {
            //ignore
        }

        public override bool UsesPropertyInConditions(string propertyId)
        {
            return false;
        }

        public override bool UsesProperty(string propertyId)
        {
            if (actionBlocks != null)
            {
                foreach (var actionBlock in actionBlocks)
                {
                    if (actionBlock.UsesProperty(propertyId))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public override bool AreGroupIdsUsedInActionBlock(List<int> groupIds)
        {
            if (actionBlocks != null)
            {
                foreach (var actionBlock in actionBlocks)
                {
                    // Only blocks whose action name equals Global_AddDeviceToGroup are examined
                    // for group ids.
                    var isAssigningGroup = actionBlock.UsesProperty("Global_AddDeviceToGroup");
                    if (actionBlock.inputs?.Values != null && isAssigningGroup)
                    {
                        // Checks each input key listed in RuleEngine.ActionInputsWithGroupIds that
                        // the block actually has; the first intersecting id returns true.
                        foreach (var groupId in RuleEngine.ActionInputsWithGroupIds)
                        {
                            if (actionBlock.inputs.ContainsKey(groupId))
                            {
                                // Only the first value of the input is parsed, so ids in later
                                // values are not considered.
                                if (actionBlock.inputs[groupId].Values.FirstOrDefault()
                                    .ConvertCsvToEnumerable()
                                    .Any(id => groupIds.Contains(id)))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the rule-level relevantEntities field inherited from RuleBase, not the per-block
        /// entities.
        /// </summary>
        public override RelevantEntities GetRelevantEntities()
        {
            return relevantEntities;
        }

        public override IEnumerable<ActionBlock>? GetActionBlocks()
        {
            return actionBlocks;
        }

        /// <summary>
        /// Joins each action block's text with ", ", e.g. A(x=1), B().
        /// </summary>
        public override string ToString()
        {
            var ret = new StringBuilder();
            if (actionBlocks != null)
            {
                var insertComma = false;
                foreach (var statement in actionBlocks)
                {
                    if (insertComma)
                    {
                        ret.Append(", ");
                    }

                    ret.Append(statement.ToString());
                    insertComma = true;
                }
            }

            return ret.ToString();
        }
    }
}

/*
 * Evaluates a conditional rule for each device. Devices come from the context's filter or from the
 * cache's approved list, and any device that doesn't match the rule's relevant entities is
 * skipped. The rule's expressions are combined with an AND/OR joiner, and the matching then- or
 * else-action blocks are fed into the context's result accumulator. For transition rules, a
 * per-device state machine lets then-actions through only on a true result that follows a false
 * one, or on a device's first evaluation. That state round-trips through a comma-separated
 * "deviceId:state" string.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Text;

using Serilog;

using Dratavo.Connect.ManagementServer.Rules.Engine2.Expressions;
using Dratavo.Connect.ManagementServer.Rules.Engine2.Persistence;

namespace Dratavo.Connect.ManagementServer.Rules.Engine2;

[SuppressMessage("ReSharper", "UnusedMember.Global")]
public class RuleConditional : RuleBase // engine 2
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// Only "AND" and "OR" are handled. Any other value leaves conditionResult false after every
    /// expression is still evaluated, so then-actions never run.
    /// </summary>
    public string conditionJoiner = "OR";

    public List<IExpression> expressions;

    /// <summary>
    /// Keyed by device id and filled lazily by UpdateTransition. SetTransitionState replaces it
    /// wholesale.
    /// </summary>
    public Dictionary<int, TransitionStateEnum> transitionStates = new Dictionary<int, TransitionStateEnum>();

    public List<ActionBlock> thenActionBlocks;

    public List<ActionBlock> elseActionBlocks;

    public RuleConditional()
    {
    }

    public override void EvaluateRule(RuleEvalContext rec)
    {
        // An empty device filter means every approved device is evaluated.
        var deviceIdsToUse = rec.ruleFilters.deviceIds.Count > 0
            ? rec.ruleFilters.deviceIds
            : rec.cacheManager.GetCacheManagerDevice().GetApprovedDeviceIds();

        foreach (var deviceId in deviceIdsToUse)
        {
            if (!TestDeviceApplies(deviceId, rec)) continue;

            // AND starts true and OR starts false, so a rule with no expressions is true under AND
            // and false under OR.
            var conditionResult = conditionJoiner == "AND";
            foreach (var expression in expressions)
            {
                var result = expression.EvaluateExpression(deviceId, rec);
                // An ERROR from any expression ends evaluation for all remaining devices, not just
                // this one. Accumulate calls already made for earlier devices are not undone here,
                // and this device's transition state is left untouched.
                if (result == ExpressionEvalResultEnum.ERROR)
                {
                    rec.errorOccurred = true;
                    return;
                }

                if (conditionJoiner == "AND")
                {
                    if (result == ExpressionEvalResultEnum.FALSE)
                    {
                        conditionResult = false;
                        // Short-circuits, so later expressions are not evaluated once the outcome
                        // is fixed.
                        break;
                    }
                }
                else if (conditionJoiner == "OR")
                {
                    if (result == ExpressionEvalResultEnum.TRUE)
                    {
                        conditionResult = true;
                        break;
                    }
                }
            }

            // Transition rules never accumulate else-actions, even when elseActionBlocks is set.
            if (isTransitionRule)
            {
                // The state is updated before it is read below, so the check sees the new state.
                // For example, results true, true, false, true give ALLOWED, BLOCKED, RESET,
                // ALLOWED, and then-actions fire on the first and fourth evaluations only.
                UpdateTransition(deviceId, conditionResult);

                if (conditionResult)
                {
                    if (transitionStates[deviceId] != TransitionStateEnum.BLOCKED)
                    {
                        var index = 0;
                        foreach (var actionBlock in thenActionBlocks!)
                        {
                            // The index is the block's position in the list and restarts at 0 for
                            // each device.
                            rec.resultActionAccumulator.accumulate(actionBlock, deviceId, index++);
                        }
                    }
                    else
                    {
                        Log.Debug("rule then actions blocked");
                    }
                }
            }
            else
            {
                if (conditionResult)
                {
                    var index = 0;
                    foreach (var actionBlock in thenActionBlocks!)
                    {
                        rec.resultActionAccumulator.accumulate(actionBlock, deviceId, index++);
                    }
                }
                else
                {
                    if (elseActionBlocks != null)
                    {
                        var index = 0;
                        foreach (var actionBlock in elseActionBlocks)
                        {
                            rec.resultActionAccumulator.accumulate(actionBlock, deviceId, index++);
                        }
                    }
                }
            }
        }
    }

    private bool TestDeviceApplies(int deviceId, RuleEvalContext rec)
    {
        // Tests the device against the rule's own device ids and type-to-group map. Both out
        // values are discarded.
        var result = rec.cacheManager.GetTypeGroupTreeLookup().TestDevice(deviceId, relevantEntities.deviceIds, relevantEntities.deviceTypeIdToGroupIds, rec.cacheManager, out _, out _);

        return result;
    }

    private void UpdateTransition(int deviceId, bool isConditionTrue)
    {
        // A device seen for the first time starts in RESET, so its first true result is allowed
        // through.
        if (!transitionStates.ContainsKey(deviceId)) transitionStates[deviceId] = TransitionStateEnum.RESET;

        var currentState = transitionStates[deviceId];

        // On true, RESET moves to ALLOWED, ALLOWED moves to BLOCKED, and BLOCKED stays BLOCKED. On
        // false, every state returns to RESET.
        if (isConditionTrue)
        {
            switch (currentState)
            {
                case TransitionStateEnum.BLOCKED:
                    currentState = TransitionStateEnum.BLOCKED;
                    break;
                case TransitionStateEnum.ALLOWED:
                    currentState = TransitionStateEnum.BLOCKED;
                    break;
                case TransitionStateEnum.RESET:
                    currentState = TransitionStateEnum.ALLOWED;
                    break;
            }
        }
        else
        {
            switch (currentState)
            {
                case TransitionStateEnum.BLOCKED:
                    currentState = TransitionStateEnum.RESET;
                    break;
                case TransitionStateEnum.ALLOWED:
                    currentState = TransitionStateEnum.RESET;
                    break;
                case TransitionStateEnum.RESET:
                    currentState = TransitionStateEnum.RESET;
                    break;
            }
        }

        transitionStates[deviceId] = currentState;
    }

    public override string? GetTransitionState()
    {
        // Null or empty state serializes to null rather than an empty string.
        if (transitionStates == null || transitionStates.Count == 0) return null;

        //0:1,1:2,2:3
        var sb = new StringBuilder(transitionStates.Count * 5);
        foreach (var kvp in transitionStates)
        {
            if (sb.Length > 0) sb.Append(',');
            sb.Append(kvp.Key);
            sb.Append(':');
            // Writes the enum's numeric value, which SetTransitionState casts back.
            sb.Append((int)kvp.Value);
        }

        return sb.ToString();
    }

    public override void SetTransitionState(string? ruleState)
    {
        // Blank input keeps the current states instead of clearing them.
        if (string.IsNullOrWhiteSpace(ruleState))
        {
            return;
        }

        // Input that is not in "int:int" form makes int.Parse throw or the split index fail, and a
        // repeated device id makes ToDictionary throw. In each of these cases the existing
        // dictionary is left unchanged.
        transitionStates = ruleState
            .Split(',')
            .Select(part => part.Split(':'))
            .ToDictionary(
                split => int.Parse(split[0]),
                split => (TransitionStateEnum)int.Parse(split[1])
            );
    }

    /// <summary>
    /// Only the condition expressions are checked, and a null list yields false.
    /// </summary>
    public override bool UsesPropertyInConditions(string propertyId)
    {
        if (this.expressions != null)
            foreach (var expression in this.expressions)
                if (expression.UsesProperty(propertyId))
                    return true;

        return false;
    }

    /// <summary>
    /// Same check as UsesPropertyInConditions; action blocks are not inspected.
    /// </summary>
    public override bool UsesProperty(string propertyId)
    {
        if (this.expressions != null)
            foreach (var expression in this.expressions)
                if (expression.UsesProperty(propertyId))
                    return true;

        return false;
    }

    /// <summary>
    /// Always false, whatever the action blocks contain.
    /// </summary>
    public override bool AreGroupIdsUsedInActionBlock(List<int> groupIds)
    {
        return false;
    }

    public override string ToString()
    {
        var sb = new StringBuilder();
        if (this.expressions != null)
        {
            sb.Append("IF ");
            var firstOne = true;
            foreach (var expression in this.expressions)
            {
                // The joiner is inserted with no surrounding spaces, so spacing depends on each
                // expression's ToString.
                if (!firstOne) sb.Append(this.conditionJoiner);
                sb.Append(expression.ToString());
                firstOne = false;
            }
        }

        // Each section is emitted only when its list is non-null, so a rule without expressions
        // renders starting with " THEN ".
        if (this.thenActionBlocks != null)
        {
            sb.Append(" THEN ");
            var firstOne = true;
            foreach (var actionBlock in this.thenActionBlocks)
            {
                if (!firstOne) sb.Append(", ");
                sb.Append(actionBlock.ToString());
                firstOne = false;
            }
        }

        if (this.elseActionBlocks != null)
        {
            sb.Append(" ELSE ");
            var firstOne = true;
            foreach (var actionBlock in this.elseActionBlocks)
            {
                if (!firstOne) sb.Append(", ");
                sb.Append(actionBlock.ToString());
                firstOne = false;
            }
        }

        return sb.ToString();
    }

    public override RelevantEntities GetRelevantEntities() => relevantEntities;

    /// <summary>
    /// Only then-blocks are exposed; else-blocks are not returned.
    /// </summary>
    public override IEnumerable<ActionBlock>? GetActionBlocks() => thenActionBlocks;
}

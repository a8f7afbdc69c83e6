/*
 * Holds one parsed action of a rule together with its inputs, failure flow, target entities and a
 * transition state. UpdateTransition advances that state each time the surrounding condition is
 * evaluated, SetTransition overrides it directly, and ToString renders the whole block for logs
 * and debug output.
 */
using System.Text;
using Dratavo.IoT.ManagementServer.Rules.Engine2.JsonDefinitions;
using Dratavo.IoT.ManagementServer.Rules.Engine2.Utility;

namespace Dratavo.IoT.ManagementServer.Rules.Engine2;

/// <summary>
///     action found in action block expression
/// </summary>
internal class ActionBlock
{
    public ActionFlow flow;
    public Dictionary<string, ActionInput> inputs;
    public RelevantEntities relevantEntities = new();
    public string actionName;

    /// <summary>
    /// Changed only by UpdateTransition or SetTransition; NONE takes the action out of the state
    /// machine entirely.
    /// </summary>
    public TransitionState transitionState;

    /// <summary>
    /// Steps the state machine: a true condition moves RESET to ALLOWED and ALLOWED to BLOCKED, so
    /// starting at RESET the sequence true, true, true yields ALLOWED, BLOCKED, BLOCKED. A false
    /// condition from RESET, ALLOWED or BLOCKED returns to RESET. IRRELEVANT leaves only on a true
    /// condition, going to RESET, and any value without a case is left unchanged.
    /// </summary>
    public void UpdateTransition(bool isConditionTrue)
    {
        if (transitionState == TransitionState.NONE)
        {
            return;
        }

        if (isConditionTrue)
        {
            switch (transitionState)
            {
                case TransitionState.RESET:
                    transitionState = TransitionState.ALLOWED;
                    break;
                case TransitionState.ALLOWED:
                    transitionState = TransitionState.BLOCKED;
                    break;
                case TransitionState.BLOCKED:
                    transitionState = TransitionState.BLOCKED;
                    break;
                case TransitionState.IRRELEVANT:
                    transitionState = TransitionState.RESET;
                    break;
                default:
                    break;
            }
        }
        else
        {
            switch (transitionState)
            {
                case TransitionState.RESET:
                    transitionState = TransitionState.RESET;
                    break;
                case TransitionState.ALLOWED:
                    transitionState = TransitionState.RESET;
                    break;
                case TransitionState.BLOCKED:
                    transitionState = TransitionState.RESET;
                    break;
                case TransitionState.IRRELEVANT:
                    transitionState = TransitionState.IRRELEVANT;
                    break;
                default:
                    break;
            }
        }
    }

    public void SetTransition(TransitionState transitionState)
    {
        this.transitionState = transitionState;
    }

    /// <summary>
    /// Compares the action name itself with the property id; the inputs are not inspected.
    /// </summary>
    public bool UsesProperty(string propertyId)
    {
        if (actionName == propertyId)
        {
            return true;
        }

        return false;
    }

    public override string ToString()
    {
        var s = new StringBuilder();
        s.Append($"Action {actionName}");
        s.Append("(");

        if (inputs.HasEntries())
        {
            foreach (var input in inputs)
            {
                s.Append($"{input.Key}={string.Join(",", input.Value.Values)}");
            }
        }

        s.Append(")");
        s.Append(relevantEntities.ToString());
        s.Append($" tstate {transitionState}");
        return s.ToString();
    }
}

/*
 * Builds a nested trace of one rule evaluation: notes and actions at this level, condition entries
 * with their expression trees and then/else branches, and per-device traces from an each section.
 * ToString walks this tree recursively and indents each nested level one step further.
 */
using System.Text;
using Dratavo.IoT.ManagementServer.Rules.Engine2.Utility;

namespace Dratavo.IoT.ManagementServer.Rules.Engine2;

public class RuleDebug
{
    public List<ConditionDebug> conditions;
    public List<string> actions;
    public EachDebug eachDebug;
    public string note;
    /// <summary>
    /// Starts true and is narrowed by ConditionDebug.AddThen and AddElse for nested blocks.
    /// </summary>
    public bool parentIsTrue = true;

    /// <summary>
    /// Empties the collections in place rather than replacing them, and drops the each section.
    /// </summary>
    public void Clear()
    {
        conditions?.Clear();
        actions?.Clear();
        eachDebug = null;
        note = "";
    }

    public void AddAction(string action)
    {
        actions ??= new List<string>();
        actions.Add(action);
    }

    /// <summary>
    /// Sets the new entry's parent to this rule, which AddThen and AddElse depend on.
    /// </summary>
    public ConditionDebug AddCondition()
    {
        var ruleCopyDebug = new ConditionDebug();
        conditions ??= new List<ConditionDebug>();
        ruleCopyDebug.parent = this;
        conditions.Add(ruleCopyDebug);
        return ruleCopyDebug;
    }

    /// <summary>
    /// Replaces any earlier each section, so only the last one is printed.
    /// </summary>
    public EachDebug AddEach(string description)
    {
        eachDebug = new EachDebug { description = description };
        return eachDebug;
    }

    public override string ToString()
    {
        return ToStringRecursive();
    }

    /// <summary>
    /// Writes the note, then the actions, then each condition as IF, THEN and ELSE blocks followed
    /// by a blank line. Last come the per-device entries, each labelled with its position, so the
    /// second of three devices shows EACH #2/3.
    /// </summary>
    private string ToStringRecursive(int level = 0)
    {
        var code = new StringBuilder();
        if (note != null)
        {
            code.AppendLine($"{Str.makeTab(level)}{note}");
        }

        if (actions != null)
        {
            foreach (var action in actions)
            {
                code.AppendLine($"{Str.makeTab(level)}{action}");
            }
        }


        if (conditions != null)
        {
            foreach (var condition in conditions)
            {
                if (condition.expressionDebugTree != null)
                {
                    code.AppendLine($"{Str.makeTab(level)}IF");
                    code.Append(condition.expressionDebugTree.root.ToString(level + 1));
                }

                if (condition.thenBlock != null)
                {
                    code.AppendLine($"{Str.makeTab(level)}THEN");
                    code.AppendLine($"{condition.thenBlock.ToStringRecursive(level + 1)}");
                }

                if (condition.elseBlock != null)
                {
                    code.AppendLine($"{Str.makeTab(level)}ELSE");
                    code.AppendLine($"{condition.elseBlock.ToStringRecursive(level + 1)}");
                }

                code.AppendLine();
            }
        }

        if (eachDebug != null)
        {
            for (int i = 0, n = eachDebug.deviceToRuleDebug.Count; i < n; i++)
            {
                var device = eachDebug.deviceToRuleDebug[i].Item1;
                var ruleCopyDebug = eachDebug.deviceToRuleDebug[i].Item2;
                code.AppendLine($"{Str.makeTab(level)}EACH #{i + 1}/{n} {eachDebug.description} currentDevice={device}");
                code.AppendLine($"{ruleCopyDebug.ToStringRecursive(level + 1)}");
            }
        }

        return code.ToString();
    }
}

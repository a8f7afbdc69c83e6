/*
 * Carries one rule's evaluation outcome: the rule's identity, its trigger, the actions to run and
 * a free-text note. ToString builds a log line with the action count and the note, then lists each
 * action on its own line.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.Rules.Engine2.Outputs;

namespace Dratavo.Connect.ManagementServer.Rules.Engine2
{
    /// <summary>
    /// Outcome of one rule evaluation: the actions to run and any notes gathered.
    /// </summary>
    public class RuleEvalResult
    {
        public int ruleId;
        public string ruleName;
        public RuleType ruleType;
        public string note;
        public RuleEvalTrigger ruleEvalTrigger;

        public List<ResultAction> actions = new List<ResultAction>();

        public RuleEvalResult()
        {
        }

        public override string ToString()
        {
            StringBuilder sw = new StringBuilder();
            sw.Append($"rule id {ruleId}: ");
            bool hasActions = false;
            // A null list prints "null actions. " and, like an empty list, adds no action lines.
            if (actions == null)
                sw.Append("null actions. ");
            else
            {
                sw.Append($"{actions.Count} actions ");
                hasActions = actions.Count > 0;
            }

            if (!string.IsNullOrEmpty(note))
            {
                sw.Append($"   Note: {note}");
            }

            if (hasActions)
            {
                sw.AppendLine();
                // For rule 7 with two actions and note "x", this gives "rule id 7: 2 actions
                // Note: x", followed by each action's ToString on its own line.
                sw.Append($"{string.Join(Environment.NewLine, actions)}");
            }

            return sw.ToString();
        }
    }
}

/*
 * Snapshot of a rule's state for diagnostics, formatted as a multi-line report.
 */
using System.Text;

namespace Dratavo.IoT.ManagementServer.Rules.Engine2;

public class RuleDebugInfo
{
    public int id;
    public bool isActive;
    public DateTimeOffset? lastFired;
    public string ruleStr;
    public string eventId;
    /// <summary>
    /// Preformatted text, printed as it is.
    /// </summary>
    public string relevantConditionEntities;
    public string relevantActionEntities;

    /// <summary>
    /// Marks an inactive rule as suspended and prints the event line only when eventId is
    /// non-empty; the rule text comes last.
    /// </summary>
    public override string ToString()
    {
        var s = new StringBuilder();
        var activeStr = "";
        if (!isActive)
        {
            activeStr = " (suspended)";
        }
        s.AppendLine($"last fired: {lastFired}");
        s.AppendLine($"Rule:{id}{activeStr}");
        if (!string.IsNullOrEmpty(eventId))
        {
            s.AppendLine($"event:{eventId}");
        }

        s.AppendLine($"relevant conditions:{relevantConditionEntities}");
        s.AppendLine($"relevant actions:   {relevantActionEntities}");
        s.AppendLine($"{ruleStr}");
        return s.ToString();
    }
}

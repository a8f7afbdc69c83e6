/*
 * Abstract base for rules. It holds shared identity, activity, last-fired time, type, event id,
 * targeted entities and collected property fields. Every concrete rule must supply evaluation
 * against a RuleEvalContext, transition state save and restore as a string, checks for property
 * and group usage, and access to its entities and action blocks.
 */
using Dratavo.Connect.ManagementServer.DataStructures;

namespace Dratavo.Connect.ManagementServer.Rules.Engine2
{
    public abstract class RuleBase
    {
        public int id;
        public bool isActive;
        public DateTimeOffset? lastFired;
        public bool isTransitionRule;
        public string name = null!;
        /// <summary>
        /// Initialized empty, so it is never null unless reassigned.
        /// </summary>
        public List<int> eventDeviceTypeIds = new();
        public DataStructures.RuleEntities.RuleType type;
        public string? eventId;
        public RelevantEntities? relevantEntities;
        public List<string>? collectedDeviceProperties;

        public abstract void EvaluateRule(RuleEvalContext rec);

        public abstract string? GetTransitionState();

        public abstract void SetTransitionState(string? state);

        public abstract bool UsesPropertyInConditions(string propertyId);

        public abstract bool UsesProperty(string propertyId);

        public abstract bool AreGroupIdsUsedInActionBlock(List<int> groupIds);

        public abstract RelevantEntities? GetRelevantEntities();

        public abstract IEnumerable<ActionBlock>? GetActionBlocks();
    }
}

/*
 * Matching node for a single device that forwards rule expressions and state updates to the one
 * profile it owns, with id 0. When that profile is pruned, the device stops listening for rule
 * deletions and asks the rule filter to drop it.
 */
namespace Dratavo.IoT.ManagementServer.Rules.Engine.Matching.Entities
{
    using Dratavo.IoT.ManagementServer.Rules.Context.Expressions;
    using Dratavo.IoT.ManagementServer.Rules.Engine.Matching.Elements;
    using Dratavo.IoT.ProtocolDefinitions.Models.State;

    internal class Device : Entity
    {
        private readonly Profile profile;

        public bool LastEvaluationResult { get; set; }

        internal Device(int id, IRuleFilter ruleFilter)
            :base(id, ruleFilter)
        {
            this.profile = new Profile(0, this, this.RuleFilter);
        }

        internal override void PruneChild(int profileId)
        {
            // The argument is ignored because the device owns only one profile, so pruning any
            // child empties the device.
            this.DeleteEntity();
            this.RuleFilter.PruneDevice(this.Id);
        }

        internal void AddRuleExpression(int ruleId, IPropertyExpressionContext context)
        {
            this.profile.AddRuleExpression(ruleId, context, context.Property);
        }

        internal void IncomingStateUpdate(StateLite state)
        {
            this.profile.IncomingStateUpdate(state);
        }
    }
}

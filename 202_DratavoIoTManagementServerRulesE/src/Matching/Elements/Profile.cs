/*
 * Groups the watched properties of one entity by property name and routes state updates to them.
 * IncomingStateUpdate forwards each value in a StateLite only to a property already registered
 * under that key and ignores the rest. AddRuleExpression hands the dictionary, this profile and
 * the filter to ExpressionHandler. When a property runs empty it calls PruneChild, and once no
 * properties remain the profile asks its Entity to prune it by id.
 */
using System.Collections.Generic;
using System.Linq;
using Dratavo.IoT.ManagementServer.Rules.Engine;
using Dratavo.IoT.ManagementServer.Rules.Engine.Matching.Entities;
using Dratavo.IoT.ManagementServer.Rules.Context.Expressions;
using Dratavo.IoT.ProtocolDefinitions.Models.State;

namespace Dratavo.IoT.ManagementServer.Rules.Engine.Matching.Elements
{
    internal interface IProfile
    {
        void PruneChild(string childId);
    }

    internal class Profile : IProfile
    {
        private readonly IRuleFilter ruleFilter;
        private readonly Entity entity;
        private readonly int id;
        private readonly Dictionary<string, IProperty> properties = new Dictionary<string, IProperty>();

        internal Profile(int id, Entity entity, IRuleFilter ruleFilter)
        {
            this.id = id;
            this.entity = entity;
            this.ruleFilter = ruleFilter;
        }

        /// <summary>
        /// Removing a missing key does nothing, but the count check still runs, so calling this on
        /// an already empty profile asks the entity to prune it again.
        /// </summary>
        public void PruneChild(string childId)
        {
            this.properties.Remove(childId);
            if (this.properties.Count == 0)
            {
                this.entity.PruneChild(id);
            }
        }

        public void ClearAssignment()
        {
            properties.Values.ToList().ForEach(x => x.ClearAssignment());
        }

        internal void IncomingStateUpdate(StateLite state)
        {
            foreach (var x in state.Properties)
            {
                IProperty property;
                if (this.properties.TryGetValue(x.Key, out property))
                {
                    property.IncomingStateUpdate(x.Value);
                }
            }
        }

        internal void AddRuleExpression(int ruleId, IBaseExpressionContext context, string property)
        {
            ExpressionHandler.AddRuleExpression(
                this.properties,
                ruleId,
                context,
                property,
                this,
                this.ruleFilter);
        }
    }
}

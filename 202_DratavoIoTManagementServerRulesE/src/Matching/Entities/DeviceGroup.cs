/*
 * Matching node for a device group that holds an optional group-wide profile and one DeviceType
 * child per type id, each created on first use. Rule expressions go either to the group profile or
 * to the child for the given type id. Incoming events and state updates are handled at group level
 * first, then passed to the type child if one exists. The group removes itself from the rule
 * filter once the group profile and every type child are gone.
 */
namespace Dratavo.IoT.ManagementServer.Rules.Engine.Matching.Entities
{
    using System.Collections.Generic;
    using Dratavo.IoT.ManagementServer.Rules.Context.Expressions;
    using Dratavo.IoT.ManagementServer.Rules.Context.Selections;
    using Dratavo.IoT.ManagementServer.Rules.Engine.Matching.Elements;
    using Dratavo.IoT.ProtocolDefinitions.Models.State;

    internal class DeviceGroup : Entity
    {
        /// <summary>
        /// PruneChild always treats this value as the group profile, so type ids passed to it must
        /// differ from -1.
        /// </summary>
        private const int GroupProfileId = -1;

        private readonly ITriggerFactory triggerFactory;
        private Profile groupProfile;

        private readonly Dictionary<int, DeviceType> types = new Dictionary<int, DeviceType>();

        internal DeviceGroup(int id, IRuleFilter ruleFilter, ITriggerFactory triggerFactory) 
            : base(id, ruleFilter)
        {
            this.triggerFactory = triggerFactory;
        }

        /// <summary>
        /// Receives either GroupProfileId or the id of a type child. For example, with no group
        /// profile and types {3}, PruneChild(3) empties the dictionary and the group deletes
        /// itself.
        /// </summary>
        internal override void PruneChild(int typeId)
        {
            if (typeId == GroupProfileId)
            {
                groupProfile = null;
            }
            else 
            {
                this.types.Remove(typeId);
            }

            if (this.groupProfile == null && this.types.Count == 0)
            {
                this.DeleteEntity();
                this.RuleFilter.PruneDeviceGroup(this.Id);
            }
        }

        internal void AddRuleEvent(IRuleEntity ruleEntity, int typeId, string @event, string selection = null) 
        {
            this.GetType(typeId).AddRuleEvent(ruleEntity, @event, selection);
        }

        internal void AddRuleExpressions(IRuleEntity ruleEntity, int typeId, ISelectionContext context)
        {
            this.GetType(typeId).AddRuleExpressions(ruleEntity, context);
         }

        internal void AddRuleExpression(int ruleId, int typeId, IPropertyExpressionContext context)
        {
            this.GetType(typeId).AddRuleExpression(ruleId, context);
        }

        /// <summary>
        /// The group profile is created lazily, so a group with only type children has none and
        /// ignores group-level state updates.
        /// </summary>
        internal void AddRuleExpression(int ruleId, IPropertyExpressionContext context) 
        {
            if (this.groupProfile == null)
            {
                this.groupProfile = new Profile(GroupProfileId, this, this.RuleFilter);
            }

            this.groupProfile.AddRuleExpression(ruleId, context, context.Property);
        }

        /// <summary>
        /// Event rules registered on the group through the inherited AddRuleEvent fire first, then
        /// those on the type child. An unknown type id reaches only the group level.
        /// </summary>
        internal void IncomingEvent(int typeId, int deviceId, string @event)
        {
            this.IncomingEvent(deviceId, @event);

            if (types.TryGetValue(typeId, out DeviceType deviceType))
            {
                deviceType.IncomingEvent(deviceId, @event);
            }
        }

        internal void IncomingStateUpdate(int typeId, int deviceId, StateLite updatedState, StateLite fullState)
        {
            groupProfile?.IncomingStateUpdate(updatedState);
            if (this.types.TryGetValue(typeId, out DeviceType deviceType))
            {
                deviceType.IncomingStateUpdate(deviceId, updatedState, fullState);
            }
        }

        /// <summary>
        /// Each new child gets this group as its parent, so when it empties it calls back into
        /// PruneChild here rather than into the rule filter.
        /// </summary>
        private DeviceType GetType(int typeId)
        {
            if (!types.TryGetValue(typeId, out DeviceType deviceType))
            {
                deviceType = new DeviceType(typeId, this, this.RuleFilter, triggerFactory);
                this.types.Add(typeId, deviceType);
            }
            return deviceType;
        }
    }
}

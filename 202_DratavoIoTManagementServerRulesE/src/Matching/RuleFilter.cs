/*
 * Routes incoming device state updates and events to per-device, per-type and per-group matching
 * entities, and registers parsed rule contexts on those entities. Three id-keyed dictionaries hold
 * the entities. They are created lazily when a rule first refers to an id and are dropped by the
 * Prune methods. CreateRuleFilter walks a rule's condition and selection contexts, using the first
 * id of each entity context to find or create the target entity. IncomingStateUpdate and
 * IncomingEvent then fan each message out to the device, to every known group once per type id,
 * and to every known type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Dratavo.IoT.ManagementServer.Rules.Context;
using Dratavo.IoT.ManagementServer.Rules.Context.Entities;
using Dratavo.IoT.ManagementServer.Rules.Context.Events;
using Dratavo.IoT.ManagementServer.Rules.Engine.Helpers;
using Dratavo.IoT.ManagementServer.Rules.Engine.Matching.Entities;
using Dratavo.IoT.ManagementServer.Rules.Grammar;
using Dratavo.IoT.ManagementServer.WebEntities.RuleEntities;
using Dratavo.IoT.ProtocolDefinitions.Models.State;

namespace Dratavo.IoT.ManagementServer.Rules.Engine.Matching
{
    public class RuleFilter : IRuleFilter
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #region Contructors

        /// <summary>
        /// The helpers are kept for the read-only properties below, and triggerFactory is handed to
        /// every DeviceType and DeviceGroup that the Get methods create later.
        /// </summary>
        public RuleFilter(IRuleValidationHelper ruleValidationHelper, IRuleEvaluationHelper ruleEvaluationHelper, ITriggerFactory triggerFactory)
        {
            RuleValidationHelper = ruleValidationHelper;
            RuleEvaluationHelper = ruleEvaluationHelper;
            this.triggerFactory = triggerFactory;
        }

        #endregion Contructors

        #region  Members

        /// <summary>
        /// Entries are only added by GetDevice, GetDeviceType and GetDeviceGroup, that is, while
        /// registering a rule. Incoming updates and events never add entries, so ids that no
        /// registered rule names are silently skipped.
        /// </summary>
        private readonly Dictionary<int, Device> devices = new Dictionary<int, Device>();
        private readonly Dictionary<int, DeviceType> deviceTypes = new Dictionary<int, DeviceType>();
        private readonly Dictionary<int, DeviceGroup> deviceGroups = new Dictionary<int, DeviceGroup>();
        private readonly ITriggerFactory triggerFactory;

        #endregion Members

        #region Public methods

        /// <summary>
        /// Only publishes RuleDeletionEvent; the dictionaries are left untouched here. With no
        /// subscriber attached, the call does nothing.
        /// </summary>
        public void DeleteRule(int ruleId)
        {
            var ruleDeletionEventArgs = new RuleDeletionEventArgs
            {
                RuleId = ruleId
            };

            RuleDeletionEvent?.Invoke(this, ruleDeletionEventArgs);
        }

        /// <summary>
        /// Drops the whole entity with every rule registration it holds. An id that is not present
        /// is ignored, because Dictionary.Remove simply returns false.
        /// </summary>
        public void PruneDevice(int id)
        {
            devices.Remove(id);
        }

        public void PruneDeviceType(int id)
        {
            deviceTypes.Remove(id);
        }

        public void PruneDeviceGroup(int id)
        {
            deviceGroups.Remove(id);
        }

        /// <summary>
        /// typeIds and groupIds must be non-null, since they are enumerated directly. The device
        /// receives only updateState, while groups and types also get fullState. For a device in
        /// groups {5} with types {1,2}, group 5 is called twice, once with typeId 1 and once with
        /// typeId 2, before types 1 and 2 are called.
        /// </summary>
        public void IncomingStateUpdate(int deviceId, int[] typeIds, int[] groupIds, StateLite updateState, StateLite fullState)
        {
            if (devices.TryGetValue(deviceId, out var device))
            {
                device.IncomingStateUpdate(updateState);
            }

            foreach (var groupId in groupIds)
            {
                if (deviceGroups.TryGetValue(groupId, out var group))
                {
                    foreach (var typeId in typeIds)
                    {
                        group.IncomingStateUpdate(typeId, deviceId, updateState, fullState);
                    }
                }
            }

            foreach (var typeId in typeIds)
            {
                if (deviceTypes.TryGetValue(typeId, out var type))
                {
                    type.IncomingStateUpdate(deviceId, updateState, fullState);
                }
            }
        }

        /// <summary>
        /// Follows the same order as IncomingStateUpdate: the device, then each known group once
        /// per type id, then each known type.
        /// </summary>
        public void IncomingEvent(int deviceId, int[] typeIds, int[] groupIds, string @event)
        {
            if (devices.TryGetValue(deviceId, out var device))
            {
                device.IncomingEvent(deviceId, @event);
            }

            foreach (var groupId in groupIds)
            {
                if (deviceGroups.TryGetValue(groupId, out var group))
                {
                    foreach (var typeId in typeIds)
                    {
                        group.IncomingEvent(typeId, deviceId, @event);
                    }
                }
            }

            // For an OnEnrollment event with at least one type id, the caller's array is reversed
            // in place before types are notified. Types {3,7,9} are therefore called in the order
            // 9, 7, 3. Groups above have already seen the original order, and the caller sees the
            // reversed array afterwards.
            if (@event == EnrollmentRuleTriggerType.OnEnrollment.ToString() && typeIds?.Length > 0)
            {
                Array.Reverse(typeIds);
            }

            foreach (var typeId in typeIds)
            {
                if (deviceTypes.TryGetValue(typeId, out var type))
                {
                    type.IncomingEvent(deviceId, @event);
                }
            }
        }

        /// <summary>
        /// Registers expressions before events, and condition parts before selection parts. Each
        /// step creates any missing device, type or group entity it needs through the Get methods.
        /// </summary>
        public void CreateRuleFilter(IRuleEntity ruleEntity, IManagementRuleContext ruleContext)
        {
            AddRuleExpressions(ruleEntity, ruleContext);
            AddRuleSelectionExpressions(ruleEntity, ruleContext);
            AddRuleEvents(ruleEntity, ruleContext);
            AddRuleSelectionEvents(ruleEntity, ruleContext);
        }

        #endregion Public methods

        #region Private methods

        #region RuleEvaluation

        /// <summary>
        /// Rules whose condition has no event context, or whose event context is not entity-based,
        /// register no event. Only Ids[0] of the entity context is used. A context that matches
        /// several cases is handled by the first one, so IGroupTypeContext is tested before
        /// IGroupContext.
        /// </summary>
        private void AddRuleEvents(IRuleEntity ruleEntity, IManagementRuleContext ruleContext)
        {
            if (!(ruleContext.ConditionContext?.EventContext is IEntityEventContext eventContext))
            {
                return;
            }

            var entityContext = eventContext.EntityContext;

            switch (entityContext)
            {
                case IDeviceContext device:
                    var returnDevice = GetDevice(device.Ids[0]);
                    returnDevice.AddRuleEvent(ruleEntity, eventContext.Event);
                    break;

                case ITypeContext type:
                    var returnType = GetDeviceType(type.Ids[0]);
                    returnType.AddRuleEvent(ruleEntity, eventContext.Event);
                    break;

                // The group entity stores the event under the group-type's TypeId, so it fires
                // only for devices of that type within the group.
                case IGroupTypeContext groupType:
                    var returnGroupType = GetDeviceGroup(groupType.Ids[0]);
                    returnGroupType.AddRuleEvent(ruleEntity, groupType.TypeId, eventContext.Event);
                    break;

                case IGroupContext group:
                    var returnGroup = GetDeviceGroup(group.Ids[0]);
                    returnGroup.AddRuleEvent(ruleEntity, eventContext.Event);
                    break;
            }
        }

        /// <summary>
        /// Only type and group-type selections can carry events here; device and plain group
        /// selection contexts fall through the switch unhandled. Selections without an event
        /// context are skipped, and the Selection itself is passed along so the entity can scope
        /// the event to it.
        /// </summary>
        private void AddRuleSelectionEvents(IRuleEntity ruleEntity, IManagementRuleContext ruleContext)
        {
            if ((ruleContext.SelectionContexts == null))
            {
                return;
            }

            foreach (var selectionContext in ruleContext.SelectionContexts)
            {
                if (selectionContext.EventContext == null)
                {
                    continue;
                }

                var selectionEntityContext = selectionContext.SelectionEntityContext;

                switch (selectionEntityContext)
                {
                    case ITypeContext type:
                        var returnType = GetDeviceType(type.Ids[0]);
                        returnType.AddRuleEvent(ruleEntity, selectionContext.EventContext.Event, selectionContext.Selection);
                        break;
                    case IGroupTypeContext groupType:
                        var returnGroupType = GetDeviceGroup(groupType.Ids[0]);
                        returnGroupType.AddRuleEvent(ruleEntity, groupType.TypeId, selectionContext.EventContext.Event, selectionContext.Selection);
                        break;
                }
            }
        }

        /// <summary>
        /// ContextTraversal extracts every property expression from the condition's expression
        /// tree. Each one is registered on the entity it refers to, keyed by the rule's Id rather
        /// than by the rule entity. This lets a single rule register expressions on several
        /// devices, types or groups.
        /// </summary>
        private void AddRuleExpressions(IRuleEntity ruleEntity, IManagementRuleContext ruleContext)
        {
            if (ruleContext.ConditionContext?.ExpressionContext == null)
            {
                return;
            }

            var propertyContextExpressions = ContextTraversal.GetPropertyExpressionContexts(ruleContext.ConditionContext.ExpressionContext);
            foreach (var propertyContextExpression in propertyContextExpressions)
            {
                var entityContext = propertyContextExpression.EntityContext;

                switch (entityContext)
                {
                    case IDeviceContext device:
                        var returnDevice = GetDevice(device.Ids[0]);
                        returnDevice.AddRuleExpression(ruleEntity.Id, propertyContextExpression);
                        break;

                    case ITypeContext type:
                        var returnType = GetDeviceType(type.Ids[0]);
                        returnType.AddRuleExpression(ruleEntity.Id, propertyContextExpression);
                        break;

                    case IGroupTypeContext groupType:
                        var returnGroupType = GetDeviceGroup(groupType.Ids[0]);
                        returnGroupType.AddRuleExpression(ruleEntity.Id, groupType.TypeId, propertyContextExpression);
                        break;

                    case IGroupContext group:
                        var returnGroup = GetDeviceGroup(group.Ids[0]);
                        returnGroup.AddRuleExpression(ruleEntity.Id, propertyContextExpression);
                        break;
                }
            }
        }

        /// <summary>
        /// Unlike AddRuleSelectionEvents, this runs for every type or group-type selection, whether
        /// or not it has an event context. The whole selection context is passed to the entity
        /// rather than individual expressions.
        /// </summary>
        private void AddRuleSelectionExpressions(IRuleEntity ruleEntity, IManagementRuleContext ruleContext)
        {
            if (ruleContext.SelectionContexts == null)
            {
                return;
            }

            foreach (var selectionContext in ruleContext.SelectionContexts)
            {
                var selectionEntityContext = selectionContext.SelectionEntityContext;

                switch (selectionEntityContext)
                {
                    case ITypeContext type:
                        var returnType = GetDeviceType(type.Ids[0]);
                        returnType.AddRuleExpressions(ruleEntity, selectionContext);
                        break;

                    case IGroupTypeContext groupType:
                        var returnGroupType = GetDeviceGroup(groupType.Ids[0]);
                        returnGroupType.AddRuleExpressions(ruleEntity, groupType.TypeId, selectionContext);
                        break;
                }
            }
        }

        #endregion RuleEvaluation

        #region  EntityCreation

        /// <summary>
        /// Get-or-create: a repeated id returns the same Device, so registrations from several
        /// rules accumulate on one instance. New devices receive this filter as their owner.
        /// </summary>
        private Device GetDevice(int deviceId)
        {
            if (!devices.TryGetValue(deviceId, out var returnDevice))
            {
                returnDevice = new Device(deviceId, this);
                devices.Add(deviceId, returnDevice);
            }

            return returnDevice;
        }

        /// <summary>
        /// Same get-or-create pattern. New types receive this filter and the shared trigger
        /// factory.
        /// </summary>
        private DeviceType GetDeviceType(int deviceTypeId)
        {
            if (!deviceTypes.TryGetValue(deviceTypeId, out var returnType))
            {
                returnType = new DeviceType(deviceTypeId, null, this, triggerFactory);
                deviceTypes.Add(deviceTypeId, returnType);
            }

            return returnType;
        }

        /// <summary>
        /// Same get-or-create pattern. Plain group and group-type contexts with the same id share
        /// one DeviceGroup, distinguished inside it by TypeId.
        /// </summary>
        private DeviceGroup GetDeviceGroup(int deviceGroupId)
        {
            if (!deviceGroups.TryGetValue(deviceGroupId, out var returnGroup))
            {
                returnGroup = new DeviceGroup(deviceGroupId, this, triggerFactory);
                deviceGroups.Add(deviceGroupId, returnGroup);
            }

            return returnGroup;
        }

        #endregion EntityCreation

        #endregion Private methods

        #region Properties implementation

        /// <summary>
        /// Gets Rule Validation
        /// </summary>
        public IRuleValidationHelper RuleValidationHelper { get; }

        /// <summary>
        /// Gets Rule Expression Evaluation
        /// </summary>
        public IRuleEvaluationHelper RuleEvaluationHelper { get; }

        #endregion Properties implementation

        #region Events implementation

        /// <summary>
        /// Rule delete event publish
        /// </summary>
        public event EventHandler<RuleDeletionEventArgs> RuleDeletionEvent;

        #endregion Events implementation
    }
}

using log4net;
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;
using Dratavo.IoT.ManagementServer.Rules.Context.Actions;
using Dratavo.IoT.ManagementServer.Rules.Context.Actions.OnEntities;
using Dratavo.IoT.ManagementServer.Rules.Context.Actions.OnSelections;
using Dratavo.IoT.ManagementServer.Rules.Context.Entities;
using Dratavo.IoT.ManagementServer.Rules.Context.Selections;
using Dratavo.IoT.ManagementServer.Rules.Engine.Helpers;
using Dratavo.IoT.RuleEngine.Rule;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace Dratavo.IoT.ManagementServer.Rules.Engine
{
    /// <summary>
    /// One automation rule. The constructor builds the trigger, the referenced entity lists, the
    /// per-selection action groups and the firing delegates. FireRule then runs the delegates and,
    /// for the selected device, that selection's actions.
    /// </summary>
    internal class RuleEntity : IRuleEntity
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly List<IDeviceContext> devices = new List<IDeviceContext>();
        private readonly List<ITypeContext> deviceTypes = new List<ITypeContext>();
        private readonly List<IGroupContext> deviceGroups = new List<IGroupContext>();
        private readonly List<IGroupTypeContext> deviceGroupTypes = new List<IGroupTypeContext>();
        private readonly List<Action> actions = new List<Action>();
        private readonly Dictionary<string, List<ISelectionActionContext>> selectionActions = new Dictionary<string, List<ISelectionActionContext>>();
        private readonly object selectionTriggerLock = new object();
        private readonly Dratavo.IoT.ManagementServer.Rules.Context.IManagementRuleContext ruleContext;

        private IRule trigger;
        /// <summary>
        /// Set only when the condition has neither a schedule nor an event.
        /// </summary>
        private IExpressionTriggerHandler expressionTriggerHandler;
        private string selectedDeviceName;
        private int selectedDeviceId;
        private bool wasTransitionLastEvalTrue;
        /// <summary>
        /// Devices currently evaluated true for a transition selection rule.
        /// </summary>
        private HashSet<int> wasEvalTrueDeviceIds = new HashSet<int>();
        private RuleHistory ruleHistory;

        internal RuleEntity(
            int id,
            IActionFiringHelper actionFiringHelper,
            IActionCreationHelper actionCreationHelper,
            ITriggerFactory triggerFactory,
            Dratavo.IoT.ManagementServer.Rules.Context.IManagementRuleContext context,
            string timeZoneId = null,
            List<TimeInterval> timeIntervals = null)
        {
            Id = id;
            TimeZoneId = timeZoneId;
            TimeIntervals = timeIntervals;
            ActionFiringHelper = actionFiringHelper;
            ActionCreationHelper = actionCreationHelper;
            ruleContext = context;

            // Id, TimeZoneId and TimeIntervals are assigned above because trigger creation reads
            // them.
            SetupTriggers(triggerFactory);
            CollectEntities();
            GroupSelectionActionContexts();
            SetupRuleFiringActions();
        }

        public List<TimeInterval> TimeIntervals { get; }

        public string TimeZoneId { get; }

        public int Id { get; }

        public IActionFiringHelper ActionFiringHelper { get; }

        public IActionCreationHelper ActionCreationHelper { get; }

        public IReadOnlyList<IDeviceContext> Devices => devices;

        public IReadOnlyList<ITypeContext> DeviceTypes => deviceTypes;

        public IReadOnlyList<IGroupContext> DeviceGroups => deviceGroups;

        public IReadOnlyList<IGroupTypeContext> DeviceGroupTypes => deviceGroupTypes;

        public void Evaluate()
        {
            // Selection rules are evaluated through SelectionTriggerFired, so this periodic path
            // skips them.
            if (ruleContext.SelectionContexts == null)
            {
                expressionTriggerHandler?.Evaluate(out _);

                // The transition flag is persisted only when it changes, not on every evaluation.
                if (wasTransitionLastEvalTrue != trigger.WasTransitionLastEvalTrue)
                {
                    wasTransitionLastEvalTrue = trigger.WasTransitionLastEvalTrue;
                    ActionFiringHelper.UpdateRuleLastTransitionLastEval(Id, trigger.WasTransitionLastEvalTrue);
                }
            }
        }

        /// <summary>
        /// This function will start all of the trigger associations within this TriggerGroup and set the initial transition value
        /// </summary>
        /// <param name="initialTransitionEvalValue">The initial value of WasTransitionLastEvalTrue</param>
        /// <param name="evalTrueDeviceIds">Case of "Any Device MEETS": A list of the device ids that were deemed to be <see langword="true"/> initially</param>
        public void Start(bool initialTransitionEvalValue = false, IEnumerable<int> evalTrueDeviceIds = null)
        {
            wasTransitionLastEvalTrue = initialTransitionEvalValue;
            // A null list means no device starts out as true.
            wasEvalTrueDeviceIds = evalTrueDeviceIds == null ? new HashSet<int>() : evalTrueDeviceIds.ToHashSet();
            trigger?.Start(initialTransitionEvalValue);
        }

        /// <summary>
        /// Stops the TriggerGroup
        /// </summary>
        public void Stop()
        {
            trigger?.Stop();
        }

        /// <summary>
        /// This function is called when the editor deletes the TriggerGroup
        /// </summary>
        public void Delete()
        {
            trigger?.Delete();
        }

        public void SelectionTriggerFired(string selection, int deviceId)
        {
            // Serializes selection firings because selectedDeviceName and selectedDeviceId are
            // shared instance fields that InvokeSelectionActions reads. Without the lock, two
            // devices firing at once could run one device's actions against the other's id.
            lock (selectionTriggerLock)
            {
                if (ruleContext.IsTransitionRule)
                {
                    // For transition rules a device fires only on a false-to-true change. It stays
                    // suppressed until SelectionTriggerHandleFailure removes it from the set.
                    if (wasEvalTrueDeviceIds.Contains(deviceId))
                    {
                        Log.Debug($"Selection rule evaluation for device {deviceId} was passed but no transition");
                        return;
                    }

                    wasEvalTrueDeviceIds.Add(deviceId);
                    ActionFiringHelper.EnqueueRuleUpdate(Id, wasEvalTrueDeviceIds, DateTimeOffset.UtcNow);
                }

                // These fields must be set before firing because InvokeSelectionActions picks the
                // action group and target device from them.
                selectedDeviceName = selection;
                selectedDeviceId = deviceId;
                if (expressionTriggerHandler == null)
                {
                    FireRule();
                }
                else
                {
                    expressionTriggerHandler.Evaluate(out _);
                }

                // Cleared so that a later FireRule from a schedule, event or Evaluate path finds
                // no selection and skips selection actions. selectedDeviceId is left as is, but it
                // is only read while the name is non-null.
                selectedDeviceName = null;
            }
        }

        public void SelectionTriggerHandleFailure(int deviceId)
        {
            Log.Debug($"Selection rule evaluation was failed for device {deviceId}");

            // Remove returns false when the device was not already true, so only a true-to-false
            // change is persisted, with a null timestamp.
            lock (selectionTriggerLock)
            {
                if (ruleContext.IsTransitionRule && wasEvalTrueDeviceIds.Remove(deviceId))
                {
                    ActionFiringHelper.EnqueueRuleUpdate(Id, wasEvalTrueDeviceIds, null);
                }
            }
        }

        public void EventFired()
        {
            if (expressionTriggerHandler == null)
            {
                FireRule();
            }
            else
            {
                expressionTriggerHandler.Evaluate(out _);
            }
        }

        internal void TriggerFired(object sender, EventArgs e)
        {
            FireRule();
        }

        private void FireRule()
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            Log.Info($"Firing rule:{Id}");

            // The delegates read ruleHistory when invoked, so the history entry must exist before
            // the loop runs.
            if (actions.Count > 0)
            {
                ruleHistory = ActionFiringHelper.LogRuleExecution(Id, actions.Count);
            }
            ActionFiringHelper.UpdateRuleLastFired(Id);

            foreach (Action a in actions)
            {
                a.Invoke();
            }

            if (ruleContext.SelectionContexts != null)
            {
                InvokeSelectionActions();
            }

            Log.Debug($"Fired rule:{Id} in {sw.ElapsedMilliseconds} ms");
        }

        private void ExpressionTriggerFired(RuleFiredEventArgs e)
        {
            FireRule();
        }

        private void InvokeSelectionActions()
        {
            // Nothing runs when no device is selected or the selection has no action group.
            if (selectedDeviceName == null ||
                !selectionActions.TryGetValue(selectedDeviceName, out var actions))
            {
                return;
            }

            // Selection actions get their own history entry, replacing the one from the entity
            // actions. Its count is the number of actions for this selection only.
            ruleHistory = ActionFiringHelper.LogRuleExecution(Id, actions.Count);
            foreach (ISelectionActionContext actionContext in actions)
            {
                switch (actionContext)
                {
                    case ISelectionActionCallContext selectionActionCallContext:
                        {
                            // ToDictionary throws ArgumentException if two inputs share an
                            // Assignee.
                            Dictionary<string, string> actionInputValues = selectionActionCallContext.ActionInputContexts.ToDictionary(assignment => assignment.Assignee, assignment => assignment.Value);
                            Dratavo.IoT.ProtocolDefinitions.Models.Actions.Action action = ActionCreationHelper.CreateAction(selectionActionCallContext.Action, actionInputValues);
                            ActionFiringHelper.FireDeviceAction(Id, new[] { selectedDeviceId }, ruleHistory?.Id, selectionActionCallContext.StoreActionStateUpdate, action);
                        }
                        break;
                    case ISelectionPropertySetterContext selectionPropertySetterContext:
                    {
                        string property = selectionPropertySetterContext.AssignmentContext.Assignee;
                        string value = selectionPropertySetterContext.AssignmentContext.Value;
                        ActionFiringHelper.FireDevicePropertySetter(Id, new[] { selectedDeviceId }, property, value);
                    }
                        break;
                }
            }
        }

        private void SetupTriggers(ITriggerFactory triggerFactory)
        {
            if (ruleContext.ConditionContext != null)
            {
                trigger = triggerFactory.CreateTrigger(
                    Id.ToString(),
                    ruleContext,
                    TimeZoneId,
                    TimeIntervals);

                // For an expression-only condition the handler decides when to fire. Schedule and
                // event triggers fire directly through RuleFired. Without a ConditionContext no
                // trigger exists, and the rule fires only through EventFired or
                // SelectionTriggerFired.
                if (ruleContext.ConditionContext.ScheduleContext == null && ruleContext.ConditionContext.EventContext == null)
                {
                    expressionTriggerHandler = new ExpressionTriggerHandler(trigger);
                    expressionTriggerHandler.ExpressionTriggerFired += ExpressionTriggerFired;
                }
                else
                {
                    trigger.RuleFired += TriggerFired;
                }
            }
        }

        private void SetupRuleFiringActions()
        {
            // All SendEmailByTemplateId actions on device types are merged into one call over
            // every type id. The inputs and StoreActionStateUpdate come from the last such
            // context. Example: email actions on types 4, 7 and 9 give one FireDeviceTypeAction
            // with [4, 7, 9], using the type-9 action's inputs.
            List<int> emailTypeIdList = new List<int>();
            Dratavo.IoT.ProtocolDefinitions.Models.Actions.Action emailAction = new Dratavo.IoT.ProtocolDefinitions.Models.Actions.Action();
            bool emailStoreActionStateUpdate = false;
            string sendEmailByTemplateId = "Global_SendEmailByTemplateId";
            foreach (IBaseActionContext actionContext in ruleContext.ActionContexts)
            {
                if (actionContext is IEntityActionCallContext context && context.Action == sendEmailByTemplateId && context.EntityContext is ITypeContext)
                {
                    emailStoreActionStateUpdate = context.StoreActionStateUpdate;
                    // Only the first id of each type context is taken.
                    emailTypeIdList.Add(context.EntityContext.Ids[0]);
                    Dictionary<string, string> actionInputValues = context.ActionInputContexts.ToDictionary(assignment => assignment.Assignee, assignment => assignment.Value);
                    emailAction = ActionCreationHelper.CreateAction(context.Action, actionInputValues);
                }
            }
            // The placeholder built above is kept when no email context matched. A non-null Id is
            // taken to mean a merged email action was created.
            if (emailAction.Id != null)
            {
                SetupFiringActionCallForEmail(emailStoreActionStateUpdate, emailAction, emailTypeIdList);
            }

            // The merged email delegate is added before this loop, so it always runs before the
            // other actions, whatever its position in ActionContexts.
            foreach (IBaseActionContext actionContext in ruleContext.ActionContexts)
            {
                switch (actionContext)
                {
                    case IEntityActionCallContext context:
                        {
                            if (context.Action == sendEmailByTemplateId && context.EntityContext is ITypeContext)
                            {
                                // Skips email actions already folded into the merged call. Inside
                                // the switch, continue moves on to the next context.
                                continue;
                            }
                            // ToDictionary throws ArgumentException if two inputs share an
                            // Assignee.
                            Dictionary<string, string> actionInputValues = context.ActionInputContexts.ToDictionary(assignment => assignment.Assignee, assignment => assignment.Value);
                            Dratavo.IoT.ProtocolDefinitions.Models.Actions.Action action = ActionCreationHelper.CreateAction(context.Action, actionInputValues);
                            SetupFiringActionCall(context, action);
                            break;
                        }
                    case IEntityPropertySetterContext context:
                        SetupFiringPropertySetter(context);
                        break;
                }
            }
        }

        private void GroupSelectionActionContexts()
        {
            if (ruleContext.SelectionContexts != null)
            {
                foreach (var context in ruleContext.SelectionContexts)
                {
                    // Every declared selection gets a list, even one without actions. Repeated
                    // selection names share one list.
                    if (!selectionActions.TryGetValue(context.Selection, out _))
                    {
                        selectionActions.Add(context.Selection, new List<ISelectionActionContext>());
                    }
                }

                foreach (IBaseActionContext baseActionContext in ruleContext.ActionContexts)
                {
                    // Selection actions whose selection is not declared in SelectionContexts are
                    // dropped.
                    if (baseActionContext is ISelectionActionContext context &&
                        selectionActions.TryGetValue(context.Selection, out List<ISelectionActionContext> selectionActionCalls))
                    {
                        selectionActionCalls.Add(context);
                    }
                }
            }
        }

        /// <summary>
        /// Sets up the anonymous firing function for action
        /// </summary>
        /// <param name="context">The ActionContext for the action call</param>
        /// <param name="action">Action to be invoked</param>
        private void SetupFiringActionCall(IEntityActionCallContext context, Dratavo.IoT.ProtocolDefinitions.Models.Actions.Action action)
        {
            // Entity kinds not listed here add no delegate, so such actions never fire.
            switch (context.EntityContext)
            {
                case IDeviceContext deviceContext:
                    actions.Add(() =>
                        ActionFiringHelper.FireDeviceAction(Id, deviceContext.Ids.ToArray(), ruleHistory?.Id, context.StoreActionStateUpdate, action));
                    break;
                case ITypeContext typeContext:
                    {
                        List<int> deviceTypeIdList = new List<int>();
                        // Only the first type id is used.
                        deviceTypeIdList.Add(typeContext.Ids[0]);
                        actions.Add(() =>
                            ActionFiringHelper.FireDeviceTypeAction(Id, deviceTypeIdList, ruleHistory?.Id, context.StoreActionStateUpdate, action));
                        break;
                    }
                case IGroupTypeContext groupTypeContext:
                    actions.Add(() =>
                        ActionFiringHelper.FireDeviceGroupAction(Id, groupTypeContext.Ids[0], groupTypeContext.TypeId, ruleHistory?.Id, context.StoreActionStateUpdate, action));
                    break;
            }
        }

        private void SetupFiringActionCallForEmail(bool storeStateUpdate, Dratavo.IoT.ProtocolDefinitions.Models.Actions.Action action, List<int> emailTypeIdList)
        {
            actions.Add(() => ActionFiringHelper.FireDeviceTypeAction(Id, emailTypeIdList, ruleHistory?.Id, storeStateUpdate, action));         
        }

        /// <summary>
        /// Sets up the anonymous firing function for property setter
        /// </summary>
        /// <param name="context">The ActionContext for the property setter</param>
        private void SetupFiringPropertySetter(IEntityPropertySetterContext context)
        {
            string property = context.AssignmentContext.Assignee;
            string value = context.AssignmentContext.Value;
            switch (context.EntityContext)
            {
                case IDeviceContext deviceContext:
                    actions.Add(() =>
                        ActionFiringHelper.FireDevicePropertySetter(Id, deviceContext.Ids.ToArray(), property, value));
                    break;
                case ITypeContext typeContext:
                    actions.Add(() =>
                        ActionFiringHelper.FireDeviceTypePropertySetter(Id, typeContext.Ids[0], property, value));
                    break;
                case IGroupTypeContext groupTypeContext:
                    actions.Add(() => ActionFiringHelper.FireDeviceGroupPropertySetter(Id, groupTypeContext.Ids[0], groupTypeContext.TypeId, property, value));
                    break;
            }
        }

        private void CollectEntities()
        {
            List<IEntityContext> entityContexts = new List<IEntityContext>();
            // Entities are not deduplicated. One referenced by both the condition and an action
            // appears twice in its list.
            if (ruleContext.ConditionContext?.ExpressionContext != null)
            {
                entityContexts.AddRange(ruleContext.ConditionContext.ExpressionContext.GetExpressionEntityContexts());
            }
            if (ruleContext.SelectionContexts != null)
            {
                entityContexts.AddRange(ruleContext.SelectionContexts.Select(context => context.SelectionEntityContext));
            }
            entityContexts.AddRange(ruleContext.ActionContexts
                .Where(x => x is IEntityActionContext)
                .Select(x => ((IEntityActionContext)x).EntityContext));

            // A context matching several interfaces goes only into the list of the first matching
            // case.
            foreach (var context in entityContexts)
            {
                switch (context)
                {
                    case IDeviceContext deviceContext:
                        devices.Add(deviceContext);
                        break;
                    case ITypeContext typeContext:
                        deviceTypes.Add(typeContext);
                        break;
                    case IGroupTypeContext groupTypeContext:
                        deviceGroupTypes.Add(groupTypeContext);
                        break;
                    case IGroupContext groupContext:
                        deviceGroups.Add(groupContext);
                        break;
                }
            }
        }
    }
}

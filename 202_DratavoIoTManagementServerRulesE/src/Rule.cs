/*
 * Turns one management rule context into a runnable rule that can be started, stopped, deleted and
 * fired. The constructor builds the trigger, sorts the referenced entities into the exposed lists,
 * groups selection-bound actions by selection name and turns entity actions into a list of
 * delegates. Expression triggers, schedule or event triggers, selection firings and external
 * events all end in FireRule. FireRule runs every delegate and, for selection rules, the actions
 * bound to the device stored by SelectionTriggerFired. The selected device fields are shared state
 * between SelectionTriggerFired and InvokeSelectionActions, so they are guarded by a lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Dratavo.IoT.ManagementServer.Rules.Context;
using Dratavo.IoT.ManagementServer.Rules.Context.Actions;
using Dratavo.IoT.ManagementServer.Rules.Context.Actions.OnEntities;
using Dratavo.IoT.ManagementServer.Rules.Context.Actions.OnSelections;
using Dratavo.IoT.ManagementServer.Rules.Context.Entities;
using Dratavo.IoT.ManagementServer.Rules.Context.Selections;
using Dratavo.IoT.ManagementServer.Rules.Engine.Helpers;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using Dratavo.IoT.RuleEngine;
using Dratavo.IoT.RuleEngine.ExpressionEvaluator;
using Dratavo.IoT.RuleEngine.Rule;
using Dratavo.IoT.RuleEngine.RuleContext;

namespace Dratavo.IoT.ManagementServer.Rules.Engine
{
    internal class Rule : IRule
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The four entity lists are filled once by CollectEntities. Nothing removes duplicates, so
        /// an entity named in both the condition and an action appears twice.
        /// </summary>
        private readonly List<IDeviceContext> devices = new List<IDeviceContext>();
        private readonly List<ITypeContext> deviceTypes = new List<ITypeContext>();
        private readonly List<IGroupContext> deviceGroups = new List<IGroupContext>();
        private readonly List<IGroupTypeContext> deviceGroupTypes = new List<IGroupTypeContext>();
        /// <summary>
        /// Built at construction. The first delegate is always the merged email call, which
        /// SetupRuleFiringActions adds even when the rule has no email action.
        /// </summary>
        private readonly List<System.Action> actions = new List<System.Action>();
        private readonly IManagementRuleContext ruleContext;
        /// <summary>
        /// Maps a selection name to the selection actions aimed at it. Keys come only from
        /// SelectionContexts.
        /// </summary>
        private readonly Dictionary<string, List<ISelectionActionContext>> selectionActions = new Dictionary<string, List<ISelectionActionContext>>();

        /// <summary>
        /// Stays null when the rule has no ConditionContext, so every lifecycle call on it is
        /// null-guarded.
        /// </summary>
        private Dratavo.IoT.RuleEngine.Rule.IRule trigger;
        /// <summary>
        /// Set only when the condition is a pure expression with neither a schedule nor an event.
        /// </summary>
        private IExpressionTriggerHandler expressionTriggerHandler;
        /// <summary>
        /// Holds a value only while SelectionTriggerFired runs. It is reset to null afterwards, but
        /// selectedDeviceId keeps its last value.
        /// </summary>
        private string selectedDeviceName;
        private int selectedDeviceId;
        /// <summary>
        /// A cached copy of the trigger's transition flag, so the helper is told only when the flag
        /// changes.
        /// </summary>
        private bool wasTransitionLastEvalTrue;
        private readonly object selectionTriggerLock = new object();

        internal Rule(int id, IActionFiringHelper actionFiringHelper, IActionCreationHelper actionCreationHelper, ITriggerFactory triggerFactory, IManagementRuleContext context)
        {
            Id = id;
            ActionFiringHelper = actionFiringHelper;
            ActionCreationHelper = actionCreationHelper;
            ruleContext = context;

            SetupTriggers(triggerFactory);
            CollectEntities();
            GroupSelectionActionContexts();
            SetupRuleFiringActions();
        }

        public int Id { get; }
        public IActionFiringHelper ActionFiringHelper { get; }
        public IActionCreationHelper ActionCreationHelper { get; }
        public IReadOnlyList<IDeviceContext> Devices => devices;
        public IReadOnlyList<ITypeContext> DeviceTypes => deviceTypes;
        public IReadOnlyList<IGroupContext> DeviceGroups => deviceGroups;
        public IReadOnlyList<IGroupTypeContext> DeviceGroupTypes => deviceGroupTypes;

        /// <summary>
        /// Runs only for rules without selections. Example: the cached flag is false and the
        /// trigger now reports true, so the cache becomes true and
        /// UpdateRuleLastTransitionLastEval(Id, true) is sent; a later call that still sees true
        /// sends nothing.
        /// </summary>
        public void Evaluate()
        {
            if (ruleContext.SelectionContexts == null)
            {
                // This is done only in evaluation context, not in selection context.
                expressionTriggerHandler?.Evaluate();

                // Check for WasTransitionLastEvalTrue was true in the last evaluation of the trigger
                if (trigger != null && wasTransitionLastEvalTrue != trigger.WasTransitionLastEvalTrue)
                {
                    wasTransitionLastEvalTrue = trigger.WasTransitionLastEvalTrue;
                    ActionFiringHelper.UpdateRuleLastTransitionLastEval(Id, trigger.WasTransitionLastEvalTrue);
                }
            }
        }

        public void Start(bool initialTransitionEvalValue = false)
        {
            // Seeds the cache, so the first Evaluate reports a change relative to this starting
            // value rather than to false.
            wasTransitionLastEvalTrue = initialTransitionEvalValue;
            trigger?.Start(initialTransitionEvalValue);
        }

        public void Stop()
        {
            trigger?.Stop();
        }

        public void Delete()
        {
            trigger?.Delete();
        }

        /// <summary>
        /// The lock stops a concurrent selection from overwriting the name and id while FireRule
        /// reads them in InvokeSelectionActions.
        /// </summary>
        public void SelectionTriggerFired(string selection, int deviceId)
        {
            lock (selectionTriggerLock)
            {
                selectedDeviceName = selection;
                selectedDeviceId = deviceId;
                if (expressionTriggerHandler == null)
                {
                    FireRule();
                }
                else
                {
                    expressionTriggerHandler.Evaluate();
                }

                // Clearing the name makes later firings through other paths skip
                // InvokeSelectionActions, because it checks for null.
                selectedDeviceName = null;
            }
        }

        /// <summary>
        /// Dispatches the same way as SelectionTriggerFired but sets no selected device, so
        /// selection actions do not run from here.
        /// </summary>
        public void EventFired()
        {
            if (expressionTriggerHandler == null)
            {
                FireRule();
            }
            else
            {
                expressionTriggerHandler.Evaluate();
            }
        }

        /// <summary>
        /// Subscribed to RuleFired for conditions that have a schedule or an event.
        /// </summary>
        internal void TriggerFired(object sender, EventArgs e)
        {
            FireRule();
        }

        private void FireRule()
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            Log.Info($"Firing rule:{Id}");
            // Subtracts one so the always-present email delegate is not counted. Example: with
            // three delegates it logs 2, and with only the email delegate it logs nothing.
            if (actions.Count > 1)
            {
                ActionFiringHelper.LogRuleExecution(Id, actions.Count - 1);
            }

            ActionFiringHelper.UpdateRuleLastFired(Id);
            // Delegates run in the order they were built: the email call first, then the other
            // entity actions in ActionContexts order.
            foreach (var action in actions)
            {
                action();
            }

            if (ruleContext.SelectionContexts != null)
            {
                InvokeSelectionActions();
            }
            Log.Debug($"Fired rule:{Id} in {stopwatch.ElapsedMilliseconds} ms");
        }

        private void ExpressionTriggerFired(RuleFiredEventArgs e)
        {
            FireRule();
        }

        /// <summary>
        /// Unlike entity actions, the action is built anew on each firing. It targets only the
        /// selected device.
        /// </summary>
        private void InvokeSelectionActions()
        {
            if (selectedDeviceName != null && selectionActions.TryGetValue(selectedDeviceName, out var actionsList))
            {
                var rulesTriggered = 0;
                foreach (var actionContext in actionsList)
                {
                    switch (actionContext)
                    {
                        case ISelectionActionCallContext file:
                            {
                                // ToDictionary throws if two inputs share the same Assignee.
                                var dictionary = file.ActionInputContexts.ToDictionary(assignment => assignment.Assignee, assignment => assignment.Value);
                                var action = ActionCreationHelper.CreateAction(file.Action, dictionary);

                                ActionFiringHelper.FireDeviceAction(Id, new[] { selectedDeviceId }, file.StoreActionStateUpdate, action);
                                break;
                            }
                        case ISelectionPropertySetterContext parameter:
                            {
                                var propertyName = parameter.AssignmentContext.Assignee;
                                var value = parameter.AssignmentContext.Value;

                                ActionFiringHelper.FireDevicePropertySetter(Id, new[] { selectedDeviceId }, propertyName, value);
                                break;
                            }
                    }

                    // Counts every context in the list, including any that match neither case.
                    ++rulesTriggered;
                }

                // Logs even when the list is empty, in which case it logs 0.
                ActionFiringHelper.LogRuleExecution(Id, rulesTriggered);
            }
        }

        /// <summary>
        /// Without a ConditionContext there is neither a trigger nor a handler, so EventFired and
        /// SelectionTriggerFired call FireRule directly.
        /// </summary>
        private void SetupTriggers(ITriggerFactory triggerFactory)
        {
            if (ruleContext.ConditionContext != null)
            {
                trigger = triggerFactory.CreateTrigger(Id.ToString(), ruleContext);
                if (ruleContext.ConditionContext.ScheduleContext == null && ruleContext.ConditionContext.EventContext == null)
                {
                    // A pure expression condition is wrapped in an ExpressionTriggerHandler, whose
                    // event then leads to FireRule.
                    expressionTriggerHandler = new ExpressionTriggerHandler(trigger);
                    expressionTriggerHandler.ExpressionTriggerFired += ExpressionTriggerFired;
                }
                else
                {
                    trigger.RuleFired += TriggerFired;
                }
            }
        }

        /// <summary>
        /// Works in two passes. The first merges all email calls aimed at type contexts into one
        /// delegate, and the second builds delegates for everything else.
        /// </summary>
        private void SetupRuleFiringActions()
        {
            var emailTypeIdList = new List<int>();
            Dratavo.IoT.ProtocolDefinitions.Models.Actions.Action emailAction = new Dratavo.IoT.ProtocolDefinitions.Models.Actions.Action();
            bool storeActionStateUpdate = false;
            string emailActionName = "Global_SendEmailByTemplateId"; // Handling email separately
            foreach (var context in ruleContext.ActionContexts)
            {
                // Each matching call adds its first type id, but the inputs and the store flag of
                // the last match win. Example: email calls on types 4 and 9 give the list [4, 9],
                // with the action built from the second call's inputs.
                if (context is IEntityActionCallContext callContext && callContext.Action == emailActionName && callContext.EntityContext is ITypeContext)
                {
                    storeActionStateUpdate = callContext.StoreActionStateUpdate;
                    emailTypeIdList.Add(callContext.EntityContext.Ids[0]);
                    var dictionary = callContext.ActionInputContexts.ToDictionary(assignment => assignment.Assignee, assignment => assignment.Value);
                    emailAction = ActionCreationHelper.CreateAction(callContext.Action, dictionary);
                }
            }

            // Setup email action call
            SetupFiringActionCallForEmail(storeActionStateUpdate, emailAction, emailTypeIdList);

            foreach (var context in ruleContext.ActionContexts)
            {
                switch (context)
                {
                    case IEntityActionCallContext callContext:
                        {
                            // Skips calls already merged in the first pass. The test matches the
                            // one in the first pass exactly.
                            if (callContext.Action == emailActionName && callContext.EntityContext is ITypeContext)
                            {
                                // Skip the already handled email action
                                continue;
                            }
                            var dictionary = callContext.ActionInputContexts.ToDictionary(assignment => assignment.Assignee, assignment => assignment.Value);
                            var action = ActionCreationHelper.CreateAction(callContext.Action, dictionary);

                            SetupFiringActionCall(callContext, action);
                            break;
                        }
                    case IEntityPropertySetterContext parameter:
                        SetupFiringPropertySetter(parameter);
                        break;
                }
            }
        }

        /// <summary>
        /// Keys are created for each distinct selection first, so an action whose Selection names
        /// no declared selection is silently dropped.
        /// </summary>
        private void GroupSelectionActionContexts()
        {
            if (ruleContext.SelectionContexts == null) return;
            foreach (var selectionContext in ruleContext.SelectionContexts)
            {
                if (!selectionActions.TryGetValue(selectionContext.Selection, out _))
                {
                    selectionActions.Add(selectionContext.Selection, new List<ISelectionActionContext>());
                }
            }

            foreach (var context in ruleContext.ActionContexts)
            {
                if (context is ISelectionActionContext selectionActionContext && selectionActions.TryGetValue(selectionActionContext.Selection, out var selectionActionList))
                {
                    selectionActionList.Add(selectionActionContext);
                }
            }
        }

        /// <summary>
        /// Only the first id of a type or group-type context is used. Other entity kinds, such as
        /// IGroupContext, get no delegate.
        /// </summary>
        private void SetupFiringActionCall(IEntityActionCallContext context, Dratavo.IoT.ProtocolDefinitions.Models.Actions.Action action)
        {
            switch (context.EntityContext)
            {
                case IDeviceContext deviceContext:
                    {
                        // The lambda captures the context, so its Ids are read and copied when the
                        // rule fires, not when the delegate is built.
                        actions.Add(() => ActionFiringHelper.FireDeviceAction(Id, deviceContext.Ids.ToArray(), context.StoreActionStateUpdate, action));
                        break;
                    }
                case ITypeContext typeContext:
                    {
                        var deviceTypeIdList = new List<int>();
                        deviceTypeIdList.Add(typeContext.Ids[0]);
                        actions.Add(() => ActionFiringHelper.FireDeviceTypeAction(Id, deviceTypeIdList, context.StoreActionStateUpdate, action));
                        break;
                    }
                case IGroupTypeContext groupTypeContext:
                    actions.Add(() => ActionFiringHelper.FireDeviceGroupAction(Id, groupTypeContext.Ids[0], groupTypeContext.TypeId, context.StoreActionStateUpdate, action));
                    break;
            }
        }

        // This method is used to setup actions for Email SMS.
        private void SetupFiringActionCallForEmail(bool storeStateUpdate, Dratavo.IoT.ProtocolDefinitions.Models.Actions.Action action, List<int> emailTypeIdList)
        {
            // The lambda captures the list itself, so every firing sends the same type ids.
            actions.Add(() => ActionFiringHelper.FireDeviceTypeAction(Id, emailTypeIdList, storeStateUpdate, action));
        }

        /// <summary>
        /// Property and value are read once here and captured. The entity cases match
        /// SetupFiringActionCall.
        /// </summary>
        private void SetupFiringPropertySetter(IEntityPropertySetterContext context)
        {
            var property = context.AssignmentContext.Assignee;
            var value = context.AssignmentContext.Value;
            switch (context.EntityContext)
            {
                case IDeviceContext deviceContext:
                    {
                        actions.Add(() => ActionFiringHelper.FireDevicePropertySetter(Id, deviceContext.Ids.ToArray(), property, value));
                        break;
                    }
                case ITypeContext typeContext:
                    actions.Add(() => ActionFiringHelper.FireDeviceTypePropertySetter(Id, typeContext.Ids[0], property, value));
                    break;
                case IGroupTypeContext groupTypeContext:
                    actions.Add(() => ActionFiringHelper.FireDeviceGroupPropertySetter(Id, groupTypeContext.Ids[0], groupTypeContext.TypeId, property, value));
                    break;
            }
        }

        /// <summary>
        /// Gathers entity contexts from the condition expression, the selections and the entity
        /// actions, in that order.
        /// </summary>
        private void CollectEntities()
        {
            // Collect entities
            var entities = new List<IEntityContext>();
            if (ruleContext.ConditionContext?.ExpressionContext != null)
            {
                entities.AddRange(ContextTraversal.GetExpressionEntityContexts(ruleContext.ConditionContext.ExpressionContext));
            }

            if (ruleContext.SelectionContexts != null)
            {
                entities.AddRange(ruleContext.SelectionContexts.Select(context => context.SelectionEntityContext));
            }

            entities.AddRange(ruleContext.ActionContexts.Where(x => x is IEntityActionContext).Select(x => ((IEntityActionContext)x).EntityContext));

            foreach (var context in entities)
            {
                // A context matching several interfaces goes only to the first matching case.
                // IGroupTypeContext is tested before IGroupContext.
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

    /// <summary>
    /// The public contract Rule implements. The entity lists expose what the rule references, and
    /// the methods drive its lifecycle and firing paths.
    /// </summary>
    public interface IRule
    {
        int Id { get; }

        IReadOnlyList<IDeviceContext> Devices { get; }

        IReadOnlyList<ITypeContext> DeviceTypes { get; }

        IReadOnlyList<IGroupContext> DeviceGroups { get; }

        IReadOnlyList<IGroupTypeContext> DeviceGroupTypes { get; }

        void Evaluate();

        void Start(bool initialTransitionEvalValue = false);

        void Stop();

        void Delete();

        void SelectionTriggerFired(string selection, int deviceId);

        void EventFired();
    }
}

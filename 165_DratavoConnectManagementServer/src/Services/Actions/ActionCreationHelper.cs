using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.ManagementServer.Rules.Engine2;
using Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.SemanticEngine.Models.Operations;
using System;
using System.Collections.Generic;
using System.Linq;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;
using ActionInput = Dratavo.Connect.ProtocolDefinitions.Models.Actions.ActionInput;

namespace Dratavo.Connect.ManagementServer.Services.Actions
{
    /// <summary>
    /// Definition of a helper for creating/cloning actions objects of type <see cref="Action"/>.
    /// </summary>
    public static class ActionCreationHelper
    {
        /// <summary>
        /// Marker value: when passed as a single string input, the input is created with an empty
        /// value list instead of holding this text.
        /// </summary>
        public const string EmptyListActionInput = "$$$EMPTY_LIST$$$";

        /// <summary>
        /// Creates an <see cref="Action"/> based on the given input parameters: action id and a list of key-value pairs
        /// where the key acts as the input name and the value acts as the input value.
        /// </summary>
        /// <param name="actionId">ID of the action.</param>
        /// <param name="inputs">Key-value pairs where the key acts as the input name and the value acts as the input value.</param>
        public static Action CreateAction(string actionId, string name, IReadOnlyDictionary<string, string> inputs, Priorities? priority = null)
        {
            // Each input is added under its own name as both dictionary key and input id, and none
            // are marked optional.
            var action = new Action{Id = actionId, Priority=priority, Name =name};
            foreach (var kvp in inputs)
            {
                AddActionInput(action, kvp.Key, kvp.Key, kvp.Value);
            }

            return action;
        }

        public static Action CreateAction(string actionId, string name, Priorities? priority = null)
        {
            var action = new Action { Id = actionId, Priority = priority, Name = name };
            return action;
        }

        /// <summary>
        /// Clones the <see cref="Action"/> but updates the inputs with the given inputs.
        /// </summary>
        /// <param name="actionId">Id of the new cloned action obect.</param>
        /// <param name="inputs">Inputs to the action</param>
        /// <param name="protocolAction">Protocol action</param>
        /// <returns>Cloned and updated <see cref="Action"/>.</returns>
        public static Action CloneAndUpdateAction(string actionId, IReadOnlyDictionary<string, IEnumerable<string>> inputs, Action protocolAction, Priorities? priority = null)
        {
            var action = CopyAction(protocolAction);
            action.Id = actionId;
            // A priority already on the protocol action wins; the argument is only a fallback when
            // that priority is null.
            action.Priority = action.Priority ?? priority;
            foreach (var kvp in inputs)
            {
                // Every key in inputs must exist on the protocol action, or the indexer throws. A
                // key is also added to the copy, which starts with no inputs, so duplicates cannot
                // occur.
                var isOptional = protocolAction.Inputs[kvp.Key].Optional;
                AddActionInput(action, kvp.Key, kvp.Key, kvp.Value, isOptional);
            }
    
            return action;
        }

        public static Action CloneAndUpdateAction(string actionId, IReadOnlyDictionary<string, string> inputs, Action protocolAction, Priorities? priority = null)
        {
            var action = CopyAction(protocolAction);
            action.Id = actionId;
            action.Priority = action.Priority ?? priority;
            foreach (var kvp in inputs)
            {
                var isOptional = protocolAction.Inputs[kvp.Key].Optional;
                AddActionInput(action, kvp.Key, kvp.Key, kvp.Value, isOptional);
            }
    
            return action;
        }

        /// <summary>
        /// Creates an <see cref="Action"/> based on the given input parameters: action id, a list of key-value pairs
        /// where the key acts as the input name and the IEnumerable list acts as the input values.
        /// </summary>
        /// <param name="actionId">ID of the action.</param>
        /// <param name="inputs">Key-value pairs where the key acts as the input name and the IEnumerable list acts as the input values.</param>
        /// <param name="optionalDict">Dictionary of input values that are optional</param>
        public static Action CreateAction(string actionId, string name, IReadOnlyDictionary<string, IEnumerable<string>> inputs, IReadOnlyDictionary<string, bool> optionalDict = null, Priorities? priority = null)
        {
            var action = new Action {Id = actionId, Priority = priority, Name = name};
            // Iterates over a snapshot made by ToList, so the input dictionary is enumerated only
            // once here.
            foreach (var kvp in inputs.ToList())
            {
                var isOptional = false;
                if (optionalDict != null)
                {
                    // Keys missing from optionalDict leave isOptional false, because TryGetValue
                    // sets the default on a miss.
                    optionalDict.TryGetValue(kvp.Key, out isOptional);
                }
                AddActionInput(action, kvp.Key, kvp.Key, kvp.Value, isOptional);
            }

            return action;
        }

        /// <summary>
        /// Creates an <see cref="Action"/> based on the given input parameters: action id, a list of key-value pairs
        /// where the key acts as the input name and ID,  and the value acts as the input value.
        /// </summary>
        /// <param name="actionId">ID of the action.</param>
        /// <param name="inputs">Key-value pairs where the key acts as the input name and the value acts as the input value.</param>
        /// <param name="optionalDict">Dictionary of input values that are optional</param>
        public static Action CreateAction(string actionId, string name, IReadOnlyDictionary<string, string> inputs, IReadOnlyDictionary<string, bool> optionalDict = null, Priorities? priority = null)
        {
            var action = new Action { Id = actionId, Priority = priority, Name = name};
            foreach (var kvp in inputs)
            {
                var isOptional = false;
                if (optionalDict != null)
                {
                    optionalDict.TryGetValue(kvp.Key, out isOptional);
                }
                AddActionInput(action, kvp.Key, kvp.Key, kvp.Value, isOptional);
            }

            return action;
        }

        /// <summary>
        /// Creates an <see cref="Action"/> based on the given input parameters: action semantic operation, a list of key-value pairs
        /// where the key acts as the input name and ID,  and the value acts as the input value.
        /// </summary>
        /// <param name="semanticOperation">Semantic operation.</param>
        /// <param name="inputs">Key-value pairs where the key acts as the input name and the value acts as the input value.</param>
        /// <param name="optionalDict">Dictionary of input values that are optional</param>
        public static Action CreateAction(ISemanticOperation semanticOperation, IReadOnlyDictionary<string, string> inputs, IReadOnlyDictionary<string, bool> optionalDict = null, Priorities? priority = null)
        {
            // Only the semantic fields listed here are copied from the operation; other action
            // fields keep their defaults.
            var action = new Action
            {
                Id = semanticOperation.Id,
                Priority = priority,
                Name = semanticOperation.Name,
                ActionSemanticType = semanticOperation.ActionSemanticType,
                IsLongRunning = semanticOperation.IsLongRunning,
                IsPingAction = semanticOperation.IsPingAction
            };
            foreach (var kvp in inputs)
            {
                var isOptional = false;
                if (optionalDict != null)
                {
                    optionalDict.TryGetValue(kvp.Key, out isOptional);
                }
                AddActionInput(action, kvp.Key, kvp.Key, kvp.Value, isOptional);
            }

            return action;
        }

        /// <summary>
        /// Clones the semantic parent <see cref="Action"/> and instantiates a child <see cref="Action"/> based on the given parent action and input parameters.  When
        /// the inputOverrides dictionary does not contain keys which exist in the parent action then the child actions inputs
        /// for these keys will have their values set to the parents action input values.  If there are keys in the inputOverrides
        /// dictionary which do not exist in the parent action then they will not exist in the resulting child action. Effectively
        /// the child Action inputs is the intersection of: action inputs in the parent and the given input overrides dictionary.
        /// </summary>
        /// <param name="parentAction"><see cref="Action"/> representing the semantic parent.</param>
        /// <param name="inputOverrides"><see cref="IEnumerable{String}"/> of strings representing the inputs to the action.</param>
        /// <param name="priority"><see cref="Priorities"/> representing the priority of the action.</param>
        public static Action CloneAndUpdateAction(Action parentAction, IReadOnlyDictionary<string, IEnumerable<string>> inputOverrides, Priorities? priority = null)
        {
            var childAction = CopyAction(parentAction);
            childAction.Priority = childAction.Priority ?? priority;

            // Only the parent's inputs are looped over, so override keys not on the parent are
            // ignored and parent inputs without an override keep their values.
            foreach (var kvp in parentAction.Inputs)
            {
                // An override that is present replaces the parent's values completely; it is not
                // merged with them. An empty override list gives an input with no values.
                var input = inputOverrides.TryGetValue(kvp.Key, out var overrides) ? overrides : null;
                AddActionInput(childAction, kvp.Value, kvp.Key, input);
            }
            
            return childAction;
        }

        public static Action CloneAction(Action protocolAction)
        {
            var action = CopyAction(protocolAction);

            // Input lists are rebuilt as new lists, so the clone does not share value lists with
            // the source action.
            foreach (var kvp in protocolAction.Inputs)
            {
                var isOptional = kvp.Value.Optional;
                AddActionInput(action, kvp.Key, kvp.Key, kvp.Value.Values.Value, isOptional);
            }
            return action;
        }

        /// <summary>
        /// This function is required as topology has a different entity for ActionFlow.
        /// As opposed to mapping all the fields of two entities is manually.
        /// In a yaml document, there is no topology changes, therefore this is called only in the scenario when we publish the top level entity and its children.
        /// </summary>
        public static ActionFlow ParseFlow(ActionFlowView flow)
        {
            // A null flow, or a flow without OnFail, yields null rather than an empty ActionFlow.
            if (flow?.OnFail != null)
            {
                var failFlow = flow.OnFail;
                // Unknown reactions fall back to Interrupt. A null GoToIndex or RetryAttemptLimit
                // becomes 0 through GetValueOrDefault.
                var onFail = failFlow.Reaction switch
                {
                    ActionFailReaction.Interrupt => (IFailFlowReaction)ActionFlowReactionInterrupt.Instance,
                    ActionFailReaction.Continue => ActionFlowReactionContinue.Instance,
                    ActionFailReaction.GoTo => new ActionFlowReactionGoTo(failFlow.GoToIndex.GetValueOrDefault()),
                    ActionFailReaction.Retry => new ActionFlowReactionRetry(failFlow.RetryAttemptLimit.GetValueOrDefault(), failFlow.RetryFailReaction switch
                    {
                        ActionRetryFailReaction.Interrupt => ActionFlowReactionInterrupt.Instance,
                        ActionRetryFailReaction.Continue => ActionFlowReactionContinue.Instance,
                        ActionRetryFailReaction.GoTo => new ActionFlowReactionGoTo(failFlow.GoToIndex.GetValueOrDefault()),
                        _ => ActionFlowReactionInterrupt.Instance
                    }),
                    _ => ActionFlowReactionInterrupt.Instance
                };
                return new ActionFlow(onFail);
            }

            return null;
        }

        /// <summary>
        /// Reverse of ParseFlow. Unlike ParseFlow it throws for unknown reaction types instead of
        /// falling back.
        /// </summary>
        public static ActionFlowView CreateFlowView(ActionFlow flow)
        {
            if (flow?.OnFail != null)
            {
                var flowToView = new ActionFlowView
                {
                    OnFail = flow.OnFail switch
                    {
                        ActionFlowReactionContinue => new ActionFailFlowView { Reaction = ActionFailReaction.Continue },
                        ActionFlowReactionGoTo reactionGoTo => new ActionFailFlowView
                            { Reaction = ActionFailReaction.GoTo, GoToIndex = reactionGoTo.GoToIndex },
                        ActionFlowReactionInterrupt => new ActionFailFlowView { Reaction = ActionFailReaction.Interrupt },
                        ActionFlowReactionRetry actionFlowReactionRetry => new ActionFailFlowView
                        {
                            Reaction = ActionFailReaction.Retry,
                            RetryAttemptLimit = actionFlowReactionRetry.RetryAttemptLimit,
                            RetryFailReaction = actionFlowReactionRetry.OnFail switch
                            {
                                ActionFlowReactionContinue => ActionRetryFailReaction.Continue,
                                ActionFlowReactionGoTo => ActionRetryFailReaction.GoTo,
                                ActionFlowReactionInterrupt => ActionRetryFailReaction.Interrupt,
                                _ => throw new ArgumentOutOfRangeException()
                            },
                            GoToIndex = (actionFlowReactionRetry.OnFail as ActionFlowReactionGoTo)?.GoToIndex,
                        },
                        _ => throw new ArgumentOutOfRangeException()
                    }
                };
                return flowToView;
            }

            return null;

        }

        /// <summary>
        /// This function helps in creating an action with the given inputs as a list of values and adding as an input.
        /// </summary>
        /// <param name="action">Interface instance of the action</param>
        /// <param name="values">List of String values for the inputs</param>
        /// <param name="optional">Yes/No for input is optional</param>
        private static void AddActionInput(IAction action, string key, string id, IEnumerable<string> values, bool optional)
        {
            // Add throws if the key already exists; the indexer set in the parent-based overload
            // replaces instead.
            action.Inputs.Add(key, new ActionInput { Id = id, Values = new ListOfValues(), Optional = optional });
            
            action.Inputs[key].Values.Value.AddRange(values);
        }

        /// <summary>
        /// This function helps in creating an action with the given inputs as a list of values and adding as an input.
        /// </summary>
        /// <param name="action">action entity</param>
        private static void AddActionInput(Action action, ActionInput parentInput, string inputKey, IEnumerable<string> overrides = null)
        {
            var actionInput = new ActionInput { Id = parentInput.Id, Values = new ListOfValues(), Optional = parentInput.Optional}; 
            
            if (overrides != null)
            {
                actionInput.Values.Value.AddRange(overrides);
            }
            else
            {
                actionInput.Values.Value.AddRange(parentInput.Values.Value);
            }
            
            // The indexer overwrites the input CopyAction may have left, so repeated keys do not
            // throw.
            action.Inputs[inputKey] = actionInput;
        }

        private static void AddActionInput(IAction action, string key, string id, string value, bool optional = false)
        {
            action.Inputs.Add(key, new ActionInput { Id = id, Values = new ListOfValues(), Optional = optional });
            if (value != EmptyListActionInput)
            {
                action.Inputs[key].Values.Value.Add(value);
            }
        }
        
        /// <summary>
        /// Shallow copy of scalar fields. Inputs are not copied and Overrides is shared by
        /// reference; callers add inputs afterwards.
        /// </summary>
        private static Action CopyAction(Action action)
        {
            var clone = new Action
            {
                Id = action.Id,
                Priority = action.Priority,
                Name = action.Name,
                Hint = action.Hint,
                Severity = action.Severity,
                IsEvent = action.IsEvent,
                IsAbstract = action.IsAbstract,
                IsInherited = action.IsInherited,
                HasConversion = action.HasConversion,
                Hidden = action.Hidden,
                InstanceIdRequired = action.InstanceIdRequired,
                IsActionAbstract = action.IsActionAbstract,
                IsLongRunning = action.IsLongRunning,
                IsPingAction = action.IsPingAction,
                Overrides = action.Overrides,
                ActionSemanticType = action.ActionSemanticType
            };
            return clone;
        }
    }
}

/*
 * Strips and restores secret input values in action configurations and rule actions; an input
 * whose SecretPresent is null is not secret. Before views are sent out, the Remove methods empty
 * the Values of each secret input and leave SecretPresent telling whether a value existed. When an
 * edited list comes back, ruleinput_Filter (rule actions, in place) and actioninput_Filter (action
 * configurations, as JSON) put the stored input back where the edit sent none, and flag newly
 * typed secrets as present. The set_Secret methods mark every secret input as present, whatever
 * its values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using MethodBase = System.Reflection.MethodBase;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.Configurations;
using Dratavo.IoT.ManagementServer.WebEntities.RuleEntities;
using Serilog;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public static class MaskPasswordHelper
    {
        /// <summary>
        /// Used only to log the invalid-input case in the two filter methods.
        /// </summary>
        private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Masks in place every action of every configuration; the items, their Actions and each
        /// Inputs map must be non-null or the loops throw.
        /// </summary>
        public static void RemoveSensitiveInformation_Enum(IEnumerable<ActionConfigurationView> items)
        {
            foreach (var item in items)
            {
                foreach (var action in item.Actions)
                {
                    RemoveSensitiveInputs(action.Inputs);
                }
            }
        }


        /// <summary>
        /// Works in place on each InputView. A secret input with no values gets SecretPresent
        /// false, and one with values keeps its flag; both end with an empty Values list, so a
        /// client can tell that a stored secret exists without seeing it. Example: Values ["pw"]
        /// with SecretPresent true ends as Values [] with true, while Values [] with SecretPresent
        /// null is left untouched.
        /// </summary>
        public static void RemoveSensitiveInputs(IDictionary<string, InputView> inputs)
        {

            foreach (var input in inputs)
            {
                if (input.Value.SecretPresent != null)
                {
                    if (input.Value.Values.Count == 0)
                    {
                        input.Value.SecretPresent = false;
                    }
                    input.Value.Values = new List<string>();
                }
            }

        }
        /// <summary>
        /// Applies the same masking as RemoveSensitiveInputs to the Inputs of each rule action in
        /// the list.
        /// </summary>
        public static void Remove_Input(List<ConditionActionView> conditionViews)
        {
            foreach (var actionView in conditionViews)
            {
                foreach (var conditionView in actionView.Inputs)
                {
                    if (conditionView.Value.SecretPresent != null)
                    {
                        if (conditionView.Value.Values.Count == 0)
                        {
                            conditionView.Value.SecretPresent = false;
                        }
                        conditionView.Value.Values = new List<string>();
                    }
                }
            }
        }
        /// <summary>
        /// Masks the actions of whichever of the four rule kinds the wrapper holds; null members
        /// are skipped, and more than one may be set.
        /// </summary>
        public static void Remove_SensitiveInformation(InputRuleWrapperView rule)
        {
            if (rule.InputActionRuleView != null)
            {
                Remove_Input(rule.InputActionRuleView.Actions);
            }
            if (rule.InputComplianceRuleView != null)
            {
                Remove_Input(rule.InputComplianceRuleView.Actions);
            }
            if (rule.InputEnrollmentRuleView != null)
            {
                Remove_Input(rule.InputEnrollmentRuleView.Actions);
            }
            if (rule.InputIndividualAutomationRuleView != null)
            {
                Remove_Input(rule.InputIndividualAutomationRuleView.Actions);
            }
        }
        /// <summary>
        /// Merges an edited rule with the stored one, keyed by ActionId and its occurrence, so the
        /// second action with an ActionId is matched with the second stored one. An empty secret
        /// input with SecretPresent true means "keep the stored value", so the old input object
        /// replaces it.
        /// </summary>
        public static void ruleinput_Filter(List<ConditionActionView> old_ActionViews, List<ConditionActionView> new_ActionViews)
        {
            // The occurrence index is the number of keys already stored with that ActionId, so
            // actions A, B, A get the keys (A,0), (B,0) and (A,1).
            var old_inputs = new Dictionary<(string, int), IDictionary<string, InputView>>();
            var new_inputs = new Dictionary<(string, int), IDictionary<string, InputView>>();

            foreach (var item in old_ActionViews)
            {
                old_inputs[(item.ActionId, old_inputs.Keys.Count(k => k.Item1 == item.ActionId))] = item.Inputs;
            }

            foreach (var actionView in new_ActionViews)
            {
                new_inputs[(actionView.ActionId, new_inputs.Keys.Count(k => k.Item1 == actionView.ActionId))] = actionView.Inputs;
            }

            // Each Inputs map here is the same map held by new_ActionViews, so the merged result
            // is visible to the caller in place.
            foreach (var newOuter in new_inputs)
            {
                var actionId = newOuter.Key;

                foreach (var newInner in newOuter.Value)
                {
                    // Plain inputs, and secret inputs that arrive with values and SecretPresent
                    // true, match no branch and stay as sent.
                    if (newInner.Value.Values.Count == 0 && newInner.Value.SecretPresent == null)
                    {
                        continue;
                    }
                    if (newInner.Value.Values.Count == 0 && newInner.Value.SecretPresent != null && newInner.Value.SecretPresent == true)
                    {
                        // A new action with no stored counterpart at the same position keeps its
                        // empty input.
                        if (!old_inputs.ContainsKey(actionId))
                        {
                            continue;
                        }
                        newOuter.Value[newInner.Key] = old_inputs[actionId][newInner.Key];
                        continue;
                    }
                    // A value typed for a secret that had none before is kept and flagged as
                    // present.
                    if (newInner.Value.Values.Count != 0 && newInner.Value.SecretPresent != null && newInner.Value.SecretPresent == false)
                    {
                        newOuter.Value[newInner.Key].SecretPresent = true;
                        continue;
                    }
                    // Empty values with SecretPresent false are treated as invalid: the stored
                    // input is restored when the action exists, and the error is logged in either
                    // case.
                    if (newInner.Value.Values.Count == 0 && newInner.Value.SecretPresent != null && newInner.Value.SecretPresent == false)
                    {
                        if (old_inputs.ContainsKey(actionId))
                        {
                            newOuter.Value[newInner.Key] = old_inputs[actionId][newInner.Key];
                        }
                        Log.Error("FE sending invalid value");
                    }
                }
            }
        }

        /// <summary>
        /// Runs the same four-way merge as ruleinput_Filter on JSON lists of action configurations.
        /// Actions are matched by ActionConfigurationId in "D" form (hyphen-separated digits) or,
        /// when that is null, by ActionId, and the edited list is returned as JSON.
        /// </summary>
        public static string actioninput_Filter(string old_input, string new_inputs)
        {
            var old_entity = JsonSerializer.Deserialize<List<ActionConfigurationActionView>>(old_input);
            var new_entity = JsonSerializer.Deserialize<List<ActionConfigurationActionView>>(new_inputs);

            var new_input = new Dictionary<string, ActionConfigurationActionView>();
            var old_inputs = new Dictionary<string, ActionConfigurationActionView>();

            // new_input is filled from the stored list; if two stored actions share a key, the
            // later one wins.
            foreach (var item in old_entity)
            {
                new_input[item.ActionConfigurationId?.ToString("D") ?? item.ActionId] = item;
            }

            foreach (var actionView in new_entity)
            {
                old_inputs[actionView.ActionConfigurationId?.ToString("D") ?? actionView.ActionId] = actionView;
            }

            foreach (var newOuter in new_entity)
            {
                string actionId = newOuter.ActionConfigurationId?.ToString("D") ?? newOuter.ActionId;

                // newInner is the action's own Inputs map, so replacements made here change
                // new_entity, which is the list that gets serialized.
                var newInner = newOuter.Inputs;
                foreach (var newInput in newInner)
                {
                    if (newInput.Value.Values.Count == 0 && newInput.Value.SecretPresent == null)
                    {
                        continue;
                    }
                    if (newInput.Value.Values.Count == 0 && newInput.Value.SecretPresent != null && newInput.Value.SecretPresent == true)
                    {
                        if (!new_input.ContainsKey(actionId))
                        {
                            continue;
                        }
                        newInner[newInput.Key] = new_input[actionId].Inputs[newInput.Key];
                        continue;
                    }
                    if ((newInput.Value.Values.Count != 0) && (newInput.Value.SecretPresent != null) && newInput.Value.SecretPresent == false)
                    {
                        newInput.Value.SecretPresent = true;
                        continue;
                    }
                    if (newInput.Value.Values.Count == 0 && newInput.Value.SecretPresent != null && newInput.Value.SecretPresent == false)
                    {
                        if (new_input.ContainsKey(actionId))
                        {
                            newInner[newInput.Key] = new_input[actionId].Inputs[newInput.Key];
                        }
                        Log.Error("FE sending invalid value");
                    }
                }
            }

            // The output is rebuilt from the edited list, so every action is kept.
            old_entity.Clear();

            foreach (var item in new_entity)
            {
                old_entity.Add(item);
            }

            return JsonSerializer.Serialize(old_entity);
        }

        /// <summary>
        /// Marks every secret input (SecretPresent not null) as holding a secret, then returns the
        /// list as JSON. Actions without an ActionConfigurationId each get a fresh key, so all of
        /// them survive.
        /// </summary>
        public static string set_SecretAction(string input)
        {

            var entity = JsonSerializer.Deserialize<List<ActionConfigurationActionView>>(input);

            var digentity = new Dictionary<Guid, ActionConfigurationActionView>();

            foreach (var item in entity)
            {
                // Actions that share an ActionConfigurationId collapse to one entry, the last one
                // in the list; for example the ids X, X, null yield two actions.
                digentity[item.ActionConfigurationId ?? Guid.NewGuid()] = item;
            }
            foreach (var actionView in digentity)
            {
                foreach (var conditionView in actionView.Value.Inputs)
                {
                    if (conditionView.Value.SecretPresent != null)
                    {
                        conditionView.Value.SecretPresent = true;
                    }
                }

            }

            // The input list is refilled from the dictionary, so the JSON holds the deduplicated
            // actions.
            entity.Clear();


            foreach (var item in digentity)
            {
                entity.Add(item.Value);
            }

            return JsonSerializer.Serialize(entity);

        }
        /// <summary>
        /// Marks every secret input of each action as holding a secret, also when an ActionId is
        /// duplicated.
        /// </summary>
        public static void set_SecretRule(List<ConditionActionView> ActionViews)
        {
            // Uses the same (ActionId, occurrence) keys as ruleinput_Filter, so each duplicated
            // ActionId keeps its own entry and all of them are marked; the updates land in the
            // Inputs maps of ActionViews.
            var actionInputs = new Dictionary<(string, int), IDictionary<string, InputView>>();

            foreach (var actionView in ActionViews)
            {
                actionInputs[(actionView.ActionId, actionInputs.Keys.Count(k => k.Item1 == actionView.ActionId))] = actionView.Inputs;
            }

            foreach (var actionInput in actionInputs)
            {
                var actionId = actionInput.Key;

                foreach (var variableInput in actionInput.Value)
                {
                    if (variableInput.Value.SecretPresent != null)
                    {
                        variableInput.Value.SecretPresent = true;
                    }
                }
            }
        }
    }
}

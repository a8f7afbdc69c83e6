/*
 * Strips secret input values out of action and rule views, and merges edited views with stored
 * ones so that inputs sent back empty can take their stored input again. Each input has a Values
 * list and a nullable SecretPresent flag, and inputs whose flag is null are never touched. The
 * Remove methods empty Values in place and leave SecretPresent true only where it was already true
 * and Values held something. Rule actions are merged by ruleinput_Filter, and action
 * configurations, given as JSON strings, by actioninput_Filter. The set_Secret methods set every
 * non-null flag to true.
 */
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ManagementServer.WebEntities.Configurations;
using Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using ILogger = Serilog.ILogger;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public static class MaskPasswordHelper
    {
        /// <summary>
        /// Applies RemoveSensitiveInputs to the inputs of every action in every configuration,
        /// changing the views in place.
        /// </summary>
        public static void RemoveSensitiveInformation_Enum(IEnumerable<ActionConfigurationView> items)
        {
            foreach (var item in items)
            foreach (var actionLst in item.Actions)
                RemoveSensitiveInputs(actionLst.Inputs);
        }

        public static void RemoveSensitiveInputs(IDictionary<string, InputView> inputs)
        {
            foreach (var i in inputs)
                if (i.Value.SecretPresent.HasValue)
                {
                    // An empty list sets the flag to false, and otherwise the flag keeps its
                    // value. For example, true with one value stays true, while the value itself
                    // is discarded on the next line.
                    if (i.Value.Values.Count == 0)
                        i.Value.SecretPresent = false;
                    // Values is replaced by a new empty list, so the old list object itself is
                    // left unchanged.
                    i.Value.Values = new List<string>();
                }
        }

        /// <summary>
        /// Does the same masking as RemoveSensitiveInputs, applied to the inputs of each condition
        /// action.
        /// </summary>
        public static void Remove_Input(List<ConditionActionView> conditionViews)
        {
            foreach (var view in conditionViews)
                foreach (var i in view.Inputs)
                    if (i.Value.SecretPresent.HasValue)
                    {
                        if (i.Value.Values.Count == 0)
                            i.Value.SecretPresent = false;
                        i.Value.Values = new List<string>();
                    }
        }

        /// <summary>
        /// Masks the actions of whichever of the four rule views are set. A rule with none of them
        /// set is left as it is.
        /// </summary>
        public static void Remove_SensitiveInformation(InputRuleWrapperView rule)
        {
            if (rule.InputActionRuleView != null)
                Remove_Input(rule.InputActionRuleView.Actions);
            if (rule.InputComplianceRuleView != null)
                Remove_Input(rule.InputComplianceRuleView.Actions);
            if (rule.InputEnrollmentRuleView != null)
                Remove_Input(rule.InputEnrollmentRuleView.Actions);
            if (rule.InputIndividualAutomationRuleView != null)
                Remove_Input(rule.InputIndividualAutomationRuleView.Actions);
        }

        /// <summary>
        /// Named after the declaring type found by reflection. It is used only to log the
        /// empty-and-false input case in the two filter methods.
        /// </summary>
        private static readonly ILogger Log =
            new LazyLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Merges returned rule actions with the stored ones, matched by ActionId and its
        /// occurrence, so the second action with an ActionId is matched with the second stored one.
        /// </summary>
        public static void ruleinput_Filter(List<ConditionActionView> old_ActionViews,
            List<ConditionActionView> new_ActionViews)
        {
            // Both maps key each action's inputs by (ActionId, occurrence), where occurrence
            // counts the earlier keys with the same ActionId. For example, actions A, B, A give
            // (A,0), (B,0), (A,1).
            var conditionActionView_inputs_old =
                new Dictionary<(string, int), IDictionary<string, InputView>>();
            var conditionActionView_inputs_new =
                new Dictionary<(string, int), IDictionary<string, InputView>>();
            foreach (var old_ActionView in old_ActionViews)
                conditionActionView_inputs_old[(old_ActionView.ActionId, conditionActionView_inputs_old.Keys.Count(k => k.Item1 == old_ActionView.ActionId))] = old_ActionView.Inputs;
            foreach (var new_ActionView in new_ActionViews)
                conditionActionView_inputs_new[(new_ActionView.ActionId, conditionActionView_inputs_new.Keys.Count(k => k.Item1 == new_ActionView.ActionId))] = new_ActionView.Inputs;

            // Changes are written into the new actions' own input dictionaries, so the caller's
            // new_ActionViews carry the merged result, and the old list is only read.
            foreach (var map in conditionActionView_inputs_new)
            {
                var actionId = map.Key;
                foreach (var inputs in map.Value)
                {
                    // An empty input flagged true is swapped for the stored input with the same
                    // key. If no stored action has this (ActionId, occurrence), the input stays
                    // empty.
                    if (inputs.Value.Values.Count == 0 && inputs.Value.SecretPresent != null &&
                        inputs.Value.SecretPresent.Value)
                    {
                        if (conditionActionView_inputs_old.ContainsKey(actionId))
                            map.Value[inputs.Key] =
                                conditionActionView_inputs_old[actionId][inputs.Key];
                        continue;
                    }

                    // Values sent with a false flag are kept, and the flag is raised to true.
                    if (inputs.Value.Values.Count != 0 && inputs.Value.SecretPresent != null &&
                        inputs.Value.SecretPresent == false)
                    {
                        map.Value[inputs.Key].SecretPresent = true;
                        continue;
                    }

                    // An empty input with a false flag gets the stored input back when one exists,
                    // and an error is logged either way.
                    if (inputs.Value.Values.Count == 0 && inputs.Value.SecretPresent != null &&
                        inputs.Value.SecretPresent == false)
                    {
                        if (conditionActionView_inputs_old.ContainsKey(actionId))
                            map.Value[inputs.Key] =
                                conditionActionView_inputs_old[actionId][inputs.Key];
                        Log.Error("FE sending invalid value");
                    }
                }
            }
        }

        public static string actioninput_Filter(string old_input, string new_inputs)
        {
            // Both strings are JSON arrays of ActionConfigurationActionView, read with
            // System.Text.Json.
            var old_ins = JsonSerializer.Deserialize<List<ActionConfigurationActionView>>(old_input);
            var new_ins = JsonSerializer.Deserialize<List<ActionConfigurationActionView>>(new_inputs);

            var old_map = new Dictionary<string, ActionConfigurationActionView>();

            // Old actions are keyed by their ActionConfigurationId as a string, or by ActionId
            // when that is null. On a duplicate key the later action wins.
            foreach (var old_in in old_ins) old_map[old_in.ActionConfigurationId?.ToString() ?? old_in.ActionId] = old_in;

            foreach (var actionconfiviews in new_ins)
            {
                // The new action is looked up by the same key rule, so a new action without a
                // configuration id matches a stored one only by ActionId.
                var configid = actionconfiviews.ActionConfigurationId?.ToString() ?? actionconfiviews.ActionId;
                var newinputs = actionconfiviews.Inputs;

                foreach (var input in newinputs)
                {
                    // These are the same three cases as in ruleinput_Filter. Empty and true
                    // restores the stored input, values with false become true, and empty and
                    // false restores and logs an error.
                    if (input.Value.Values.Count == 0 && input.Value.SecretPresent != null &&
                        input.Value.SecretPresent.Value)
                    {
                        if (old_map.ContainsKey(configid))
                            newinputs[input.Key] = old_map[configid].Inputs[input.Key];
                        continue;
                    }

                    if (input.Value.Values.Count != 0 && input.Value.SecretPresent != null &&
                        input.Value.SecretPresent == false)
                    {
                        input.Value.SecretPresent = true;
                        continue;
                    }

                    if (input.Value.Values.Count == 0 && input.Value.SecretPresent != null &&
                        input.Value.SecretPresent == false)
                    {
                        if (old_map.ContainsKey(configid))
                            newinputs[input.Key] = old_map[configid].Inputs[input.Key];
                        Log.Error("FE sending invalid value");
                    }
                }
            }

            // The edited list is returned as it is, so every action is kept.
            return JsonSerializer.Serialize(new_ins);
        }

        /// <summary>
        /// Sets every input with a non-null SecretPresent to true across a JSON action list, and
        /// returns the list serialized again.
        /// </summary>
        public static string set_SecretAction(string input)
        {
            var actions = JsonSerializer.Deserialize<List<ActionConfigurationActionView>>(input);
            // Actions sharing one ActionConfigurationId collapse into the last of them, since each
            // one overwrites the entry before it.
            var actionConfigId_inputs = new Dictionary<System.Guid, ActionConfigurationActionView>();

            // Actions without an ActionConfigurationId each get a fresh key, so all of them
            // survive the rebuild below.
            foreach (var action in actions)
                actionConfigId_inputs[action.ActionConfigurationId ?? System.Guid.NewGuid()] = action;

            foreach (var actionconfiviews in actionConfigId_inputs)
            foreach (var actionInput in actionconfiviews.Value.Inputs)
                if (actionInput.Value.SecretPresent != null)
                    actionInput.Value.SecretPresent = true;

            // The list is rebuilt from the dictionary values, so the duplicates dropped above do
            // not come back.
            actions.Clear();
            foreach (var actionConfigId_input in actionConfigId_inputs)
                actions.Add(actionConfigId_input.Value);

            return JsonSerializer.Serialize(actions);
        }
        /// <summary>
        /// Sets SecretPresent to true on every input whose flag is non-null, across all the given
        /// actions, in place.
        /// </summary>
        public static void set_SecretRule(List<ConditionActionView> ActionViews)
        {
            var conditionActionView_inputs =
                new Dictionary<(string, int), IDictionary<string, InputView>>();
            // Keys follow the (ActionId, occurrence) scheme of ruleinput_Filter, so each repeated
            // ActionId gets its own entry and none is skipped.
            foreach (var ActionView in ActionViews)
                conditionActionView_inputs[(ActionView.ActionId, conditionActionView_inputs.Keys.Count(k => k.Item1 == ActionView.ActionId))] = ActionView.Inputs;

            foreach (var conditionActionView_input in conditionActionView_inputs)
            foreach (var input in conditionActionView_input.Value)
                if (input.Value.SecretPresent != null)
                    input.Value.SecretPresent = true;
        }
    }
}

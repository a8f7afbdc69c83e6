/*
 * Turns a protocol action definition into the form view the web side shows for that action.
 * CreateActionForm copies the action's own fields, then passes each input through
 * CreateActionFormInput and collects the results in the order the action's input collection
 * enumerates them. Both methods are static and keep no state between calls. A null action, or any
 * null input, throws and no form is returned.
 */
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceViews.Forms;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using System;
using System.Collections.Generic;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;


namespace Dratavo.Connect.ManagementServer.Services.DeviceViews.Builders
{
    public class ActionFormBuilder
    {
        /// <summary>
        /// A null exclusionRuleTypes gives an empty list, so callers can read ExclusionRuleTypes
        /// without a null check.
        /// </summary>
        public static ActionFormView CreateActionForm(Action action, IEnumerable<RuleType> exclusionRuleTypes = null, bool allowedAsUserAction = true)
        {
            if (action is null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            var actionFormView = new ActionFormView
            {
                ActionId = action.Id,
                ActionName = action.Name,
                Hint = action.Hint,
                Severity = action.Severity,
                IsInherited = action.IsInherited,
                HasConversion = action.HasConversion,
                Hidden = action.Hidden,
                InstanceIdRequired = action.InstanceIdRequired,
                ExclusionRuleTypes = exclusionRuleTypes?.ToList() ?? new List<RuleType>(),
                AllowedAsUserAction = allowedAsUserAction,
                Inputs = new List<ActionFormInputView>(),
                IsActionAbstract = action.IsActionAbstract,
                Overrides = action.Overrides,
                ActionSemanticType = ActionSemanticTypeHelper.ConvertToActionSemanticTypeView(action.ActionSemanticType),
            };

            // Only the value of each input pair is used; the key is ignored.
            foreach (var pair in action.Inputs)
            {
                // A null input here throws ArgumentNullException and aborts the whole form.
                var inputView = CreateActionFormInput(pair.Value);

                actionFormView.Inputs.Add(inputView);
            }

            return actionFormView;
        }

        private static ActionFormInputView CreateActionFormInput(ActionInput input)
        {
            if (input is null)
            {
                throw new ArgumentNullException(nameof(input));
            }

            // Only the first default value is kept: a default list of [5, 7] shows 5. A null or
            // empty list gives null.
            var inputView = new ActionFormInputView
            {
                InputId = input.Id,
                InputName = input.Name,
                Hint = input.Hint,
                DefaultValue = input.Type.DefaultValue is null || input.Type.DefaultValue.Count == 0
                     ? null
                     : input.Type.DefaultValue[0],
                Type = input.Type.Type,
                UnitOfMeasure = input.Type.UnitOfMeasure,
                PreferredMetricUnits = input.Type.PreferredMetricUnits,
                PreferredImperialUnits = input.Type.PreferredImperialUnits,
                Optional = input.Optional,
                Secret = input.Secret,
                MaxStringLength = input.Type.MaxStringLength,
                StepSize = input.Type.StepSize,
            };

            // The semantic type is set only when a real type is present. A missing value or
            // Not_Set leaves the view's property at its initial value.
            if (input.ArgSemanticType.HasValue
                && input.ArgSemanticType.Value != Dratavo.Connect.SemanticEngine.Parser.ArgSemanticType.Not_Set)
            {
                inputView.ArgSemanticType = ArgSemanticTypeHelper.ConvertToArgSemanticTypeView(input.ArgSemanticType);
            }

            // Enum and Range views are built only when the input type has those values, so either
            // may stay unset.
            if (input.Type.EnumValues != null)
            {
                inputView.Enum = new EnumView(input.Type.EnumValues);
            }

            if (input.Type.RangeValues != null)
            {
                inputView.Range = new RangeView(input.Type.RangeValues);
            }

            return inputView;
        }
    }
}

/*
 * Creates ActionInput models in one of two ways. From a semantic operation input, it hands type,
 * constraint and default handling to the replaceable ActionTypeFactory and starts with an empty
 * value list. From loose transaction fields, it builds a non-list input type itself, with an
 * optional range or enumeration and a default value.
 */
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using Dratavo.IoT.ProtocolDefinitions.Models.Data;
using Dratavo.IoT.SemanticEngine.Models.Operations;

namespace Dratavo.IoT.ProtocolDefinitions.Loader.Profiles;

public class ActionInputFactory : IActionInputFactory
{
    public ActionInputFactory()
    {
        this.ActionTypeFactory = new ActionTypeFactory();
    }

    public IActionTypeFactory ActionTypeFactory { get; set; }

    public ActionInput Create(IOperationInput operationInput)
    {
        return new ActionInput
        {
            Id = operationInput.Name,
            Name = operationInput.Name,
            ResourceReference = operationInput.DatapointReference,
            Hint = operationInput.Hint,
            Type = this.ActionTypeFactory.Create(operationInput),
            Values = new ListOfValues(),
            Optional = operationInput.Optional,
            Secret = operationInput.Secret,
            ArgSemanticType = operationInput.ArgSemanticType,
        };
    }

    public ActionInput Create(string id, PropertyType dataType, Constraint constraint, string defaultValue, string hint, bool optional, bool secret)
    {
        var actionInput = new ActionInput
        {
            Id = id,
            Name = id,
            Hint = hint,
            Optional = optional,
            Secret = secret,
            Type = new ActionInputType
            {
                Type = dataType,
                IsList = false,
            },
        };

        // A range wins over an enumeration: a constraint that carries both records only MinValue
        // and MaxValue, and a null constraint records neither.
        if (constraint?.Range != null)
        {
            actionInput.Type.RangeValues = new Models.Data.Range
            {
                MaxValue = constraint.Range.max,
                MinValue = constraint.Range.min,
            };
        }
        else if (constraint?.Enumeration != null)
        {
            actionInput.Type.EnumValues = new Models.Data.Enum();
            actionInput.Type.EnumValues.Values.AddRange(constraint.Enumeration.Value);
            // Labels are copied only when present, so an enumeration without labels leaves Labels
            // untouched.
            if (constraint.Enumeration.Label.Count > 0)
            {
                actionInput.Type.EnumValues.Labels.AddRange(constraint.Enumeration.Label.Select(x => x.labelValue));
            }
        }

        // A null default adds nothing to DefaultValue.
        if (defaultValue != null)
        {
            actionInput.Type.DefaultValue.Add(defaultValue);
        }

        return actionInput;
    }
}

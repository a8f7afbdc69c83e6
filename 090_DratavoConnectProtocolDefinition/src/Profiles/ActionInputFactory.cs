using System.Linq;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Models.Data;
using Dratavo.Connect.SemanticEngine.Models.Operations;
using ActionInput = Dratavo.Connect.ProtocolDefinitions.Models.Actions.ActionInput;
using Range = Dratavo.Connect.ProtocolDefinitions.Models.Data.Range;

namespace Dratavo.Connect.ProtocolDefinitions.Loader.Profiles;

/// <summary>
/// Builds action inputs either from semantic operation inputs or from raw transaction arguments.
/// </summary>
public class ActionInputFactory : IActionInputFactory
{
    public ActionInputFactory()
    {
        ActionTypeFactory = new ActionTypeFactory();
    }

    /// <summary>
    /// Gets or sets the action type factory.
    /// </summary>
    /// <value>
    /// The action type factory.
    /// </value>
    public IActionTypeFactory ActionTypeFactory { get; set; }

    /// <summary>
    /// Creates the specified operation input.
    /// </summary>
    /// <param name="operationInput">The operation input.</param>
    /// <returns></returns>
    public ActionInput Create(IOperationInput operationInput)
    {
        // Id and Name both come from the input's name. Values always starts empty.
        return new ActionInput
        {
            Id = operationInput.Name,
            Name = operationInput.Name,
            ResourceReference = operationInput.DatapointReference,
            Hint = operationInput.Hint,
            Type = ActionTypeFactory.Create(operationInput),
            Values = new ListOfValues(),
            Optional = operationInput.Optional,
            Secret = operationInput.Secret,
            ArgSemanticType = operationInput.ArgSemanticType
        };
    }

    /// <summary>
    /// Creates the specified name.
    /// </summary>
    /// <param name="id">The name.</param>
    /// <param name="dataType">Type of the data.</param>
    /// <param name="constraint">The constraint.</param>
    /// <param name="defaultValue">The default value.</param>
    /// <param name="hint">The hint.</param>
    /// <param name="optional">if set to <c>true</c> [optional].</param>
    /// <param name="secret">If set to <c>true</c> [secret].</param>
    /// <returns></returns>
    public ActionInput Create(string id, PropertyType dataType, Constraint constraint, string defaultValue, string hint, bool optional, bool secret)
    {
        var actionInput = new ActionInput
        {
            Id = id,
            Name = id,
            Hint = hint,
            Optional = optional,
            Secret = secret,
            Type = new ActionInputType {Type = dataType, IsList = false}
        };

        // Range wins over enumeration. A constraint that has both keeps only the range.
        if (constraint?.Range != null)
            actionInput.Type.RangeValues = new Range {MaxValue = constraint.Range.max, MinValue = constraint.Range.min};
        else if (constraint?.Enumeration != null)
        {
            actionInput.Type.EnumValues = new Models.Data.Enum();
            actionInput.Type.EnumValues.Values.AddRange(constraint.Enumeration.Value);
            // Labels are added only when present, so the Labels list can be shorter than the
            // Values list.
            if (constraint.Enumeration.Label.Count > 0)
            {
                actionInput.Type.EnumValues.Labels.AddRange(constraint.Enumeration.Label.Select(x => x.labelValue));
            }
        }

        // A null default adds nothing, while an empty string still becomes a default value.
        if (defaultValue != null)
            actionInput.Type.DefaultValue.Add(defaultValue);

        return actionInput;
    }
}

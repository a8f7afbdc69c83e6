/*
 * Converts a semantic operation input into an ActionInputType that describes what value an action
 * argument accepts. Create fills the type and list flag, units, enum or range constraint,
 * conditional values and step size. It also sets the default value, the string and file limits and
 * the hide condition, each taken from the input or its data type. Only simple types and arrays of
 * simple types are accepted; other data types throw NotSupportedException.
 */
using System;
using System.Linq;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.SemanticEngine.Models.Data;
using Dratavo.Connect.SemanticEngine.Models.Operations;

namespace Dratavo.Connect.ProtocolDefinitions.Loader.Profiles;

public class ActionTypeFactory : IActionTypeFactory
{
    public ActionTypeFactory()
    {
        // Default enum and range factories, both replaceable through their properties.
        EnumFactory = new EnumFactory();
        RangeFactory = new RangeFactory();
    }

    /// <summary>
    /// Gets or sets the enum factory.
    /// </summary>
    /// <value>
    /// The enum factory.
    /// </value>
    public IEnumFactory EnumFactory { get; set; }

    /// <summary>
    /// Gets or sets the range factory.
    /// </summary>
    /// <value>
    /// The range factory.
    /// </value>
    public IRangeFactory RangeFactory { get; set; }

    /// <summary>
    /// Creates the specified operation input.
    /// </summary>
    /// <param name="input">The operation input.</param>
    /// <returns></returns>
    public ActionInputType Create(IOperationInput input)
    {
        var actionInputType = new ActionInputType();
        // InitType must run before InitStepSize, because the integer default step reads the Type
        // that InitType sets.
        InitType(actionInputType, input.DataType);
        InitConstraint(actionInputType, input.SimpleTypeConstraint);
        InitConditionalConstraint(actionInputType, input.ConditionalConstraint);
        InitStepSize(actionInputType, input.DataType.StepSize);

        if (input.DefaultValue != null)
        {
            // DefaultValue is a list and the single default is appended to it; a null default
            // leaves the list as created.
            actionInputType.DefaultValue.Add(input.DefaultValue);
        }

        if (input.DataType.MaxStringLength.HasValue)
        {
            actionInputType.MaxStringLength = input.DataType.MaxStringLength;
        }

        if (input.DataType.MaxFileSizeKb.HasValue)
        {
            actionInputType.MaxFileSizeKb = input.DataType.MaxFileSizeKb;
        }

        if (input.HideCondition != null)
        {
            actionInputType.HideCondition = input.HideCondition;
        }

        return actionInputType;
    }

    private void InitConditionalConstraint(ActionInputType actionInputType, ConditionalConstraint conditionalConstraint)
    {
        // A null constraint, or one with no conditions, leaves ConditionValues untouched instead
        // of setting an empty list.
        if (conditionalConstraint == null || conditionalConstraint.Condition.Count == 0)
            return;

        actionInputType.ConditionValues = new();
        foreach (var condition in conditionalConstraint.Condition)
        {
            // Conditions keep their source order, and each is converted by the static
            // ConditionFactory.
            actionInputType.ConditionValues.Add(ConditionFactory.Create(condition));
        }
    }

    private void InitConstraint(ActionInputType actionInputType, ISimpleTypeConstraint constraint)
    {
        // An enum constraint is checked first and wins over a range. Any other constraint kind, or
        // null, sets neither EnumValues nor RangeValues. Labels may be null, which EnumFactory
        // treats as no labels, and RangeFactory receives the maximum before the minimum.
        if (constraint is ISimpleTypeEnumConstraint enumConstraint)
            actionInputType.EnumValues = EnumFactory.Create(enumConstraint.AvailableValues.ToList(), enumConstraint.AvailableLabels?.ToList());
        else if (constraint is ISimpleTypeRangeConstraint rangeConstraint)
            actionInputType.RangeValues = RangeFactory.Create(rangeConstraint.MaxValue, rangeConstraint.MinValue);
    }

    /// <summary>
    /// Initializes the data type.
    /// </summary>
    /// <param name="actionInputType">The action input type.</param>
    private void InitType(ActionInputType actionInputType, IDataType dataType)
    {
        // Units are copied for every data type, before the switch can throw.
        actionInputType.UnitOfMeasure = dataType.UnitOfMeasure;
        actionInputType.PreferredMetricUnits = dataType.PreferredMetricUnits;
        actionInputType.PreferredImperialUnits = dataType.PreferredImperialUnits;

        switch (dataType)
        {
            case ISimpleDataType simple:
                actionInputType.IsList = false;
                actionInputType.Type = simple.PropertyType;
                break;
            case IArrayDataType complex:
            {
                actionInputType.IsList = true;
                // An array becomes a list of its element's property type. For example, an array of
                // integers gives IsList true and Type integer, while an array of structs throws.
                if (complex.DataType is ISimpleDataType arrayType)
                    actionInputType.Type = arrayType.PropertyType;
                else
                    throw new NotSupportedException("actionInputType does not support list with complex type!");
                break;
            }
            // Struct, dictionary and any other data type are rejected, so such inputs cannot
            // become action arguments.
            default:
                throw new NotSupportedException("actionInputType does not support struct or dictionary type");
        }
    }

    /// <summary>
    /// Inits the default step size.
    /// </summary>
    /// <param name="actionInputType">The action input type.</param>
    /// <param name="stepSize"></param>
    private void InitStepSize(ActionInputType actionInputType, double? stepSize)
    {
        // Integers without an explicit step get 1, and every other case takes the given step,
        // which may be null. For example, an integer with step 0.5 keeps 0.5, and a float with
        // none keeps null.
        if (!stepSize.HasValue && actionInputType.Type == PropertyType.integer)
            actionInputType.StepSize = 1;
        else
            actionInputType.StepSize = stepSize;
    }
}

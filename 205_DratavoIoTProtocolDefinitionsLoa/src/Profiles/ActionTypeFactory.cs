/*
 * Converts an operation input's data type into an ActionInputType. It records units and whether
 * the input is a list of simple values. It then adds enumeration or range constraints through the
 * replaceable EnumFactory and RangeFactory, and conditional constraints through ConditionFactory.
 * Last come a step size, a default value, size limits and a hide condition. Structs, dictionaries
 * and lists of non-simple elements are rejected with NotSupportedException, so callers get only
 * types that a single value or a flat list can hold.
 */
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using Dratavo.IoT.SemanticEngine.Models.Data;
using Dratavo.IoT.SemanticEngine.Models.Operations;

namespace Dratavo.IoT.ProtocolDefinitions.Loader.Profiles;

public class ActionTypeFactory : IActionTypeFactory
{
    public ActionTypeFactory()
    {
        this.EnumFactory = new EnumFactory();
        this.RangeFactory = new RangeFactory();
    }

    public IEnumFactory EnumFactory { get; set; }

    public IRangeFactory RangeFactory { get; set; }

    public ActionInputType Create(IOperationInput input)
    {
        var actionInputType = new ActionInputType();

        // InitType must run before InitStepSize, because the step-size default depends on the Type
        // that InitType sets.
        this.InitType(actionInputType, input.DataType);
        this.InitConstraint(actionInputType, input.SimpleTypeConstraint);
        this.InitConditionalConstraint(actionInputType, input.ConditionalConstraint);
        this.InitStepSize(actionInputType, input.DataType.StepSize);
        if (input.DefaultValue != null)
        {
            actionInputType.DefaultValue.Add(input.DefaultValue);
        }

        // Limits are copied only when set, so an unset limit leaves the target's own value in
        // place.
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
        // A missing or empty condition list leaves ConditionValues unassigned instead of setting
        // an empty list.
        if (conditionalConstraint == null || conditionalConstraint.Condition.Count == 0)
        {
            return;
        }

        actionInputType.ConditionValues = new List<ICondition>();
        foreach (var c in conditionalConstraint.Condition)
        {
            actionInputType.ConditionValues.Add(ConditionFactory.Create(c));
        }
    }

    private void InitConstraint(ActionInputType actionInputType, ISimpleTypeConstraint constraint)
    {
        // A constraint of any other kind, including null, adds no enum or range values.
        if (constraint is ISimpleTypeEnumConstraint enumConstraint)
        {
            // Labels may be absent and are then passed on as null.
            actionInputType.EnumValues = this.EnumFactory.Create(enumConstraint.AvailableValues.ToList(), enumConstraint.AvailableLabels?.ToList());
        }
        else if (constraint is ISimpleTypeRangeConstraint rangeConstraint)
        {
            // RangeFactory takes the maximum before the minimum.
            actionInputType.RangeValues = this.RangeFactory.Create(rangeConstraint.MaxValue, rangeConstraint.MinValue);
        }
    }

    private void InitType(ActionInputType actionInputType, IDataType dataType)
    {
        actionInputType.UnitOfMeasure = dataType.UnitOfMeasure;
        actionInputType.PreferredMetricUnits = dataType.PreferredMetricUnits;
        actionInputType.PreferredImperialUnits = dataType.PreferredImperialUnits;

        if (dataType is ISimpleDataType simple)
        {
            actionInputType.IsList = false;
            actionInputType.Type = simple.PropertyType;
        }
        else if (dataType is IArrayDataType arrayDataType)
        {
            actionInputType.IsList = true;
            // A list keeps its element's property type as Type, and IsList tells it apart from a
            // single value.
            if (arrayDataType.DataType is ISimpleDataType type)
            {
                actionInputType.Type = type.PropertyType;
            }
            else
            {
                throw new NotSupportedException("actionInputType does not support list with complex type!");
            }
        }
        else
        {
            throw new NotSupportedException("actionInputType does not support struct or dictionary type");
        }
    }

    /// <summary>
    /// Examples: a Double with no step size gets 1, a Double with 0.5 keeps 0.5, and any other type
    /// keeps whatever was given, null included.
    /// </summary>
    private void InitStepSize(ActionInputType actionInputType, double? stepSize)
    {
        // Ideally all numeric types should have step size but considering for now only floating point.
        if (!stepSize.HasValue && actionInputType.Type == PropertyType.Double)
        {
            actionInputType.StepSize = 1;
        }
        else
        {
            actionInputType.StepSize = stepSize;
        }
    }
}

/*
 * Model of one operation argument built from a parser Arg. Its constraint, data type and hide rule
 * are turned into model objects through ConstraintFactory, DataTypeFactory and HideCondition,
 * while the other fields are copied as they are. The parameterless constructor serves JSON and
 * also lets EntityOperationInput create inputs that carry only a data point reference.
 */
using System.Text.Json.Serialization;
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.SemanticEngine.Models.Data;
using Dratavo.IoT.SemanticEngine.Models.Hide;
using Dratavo.IoT.SemanticEngine.Parser;
using Constraint = Dratavo.IoT.Common.Definitions.DataTypes.Constraint;

namespace Dratavo.IoT.SemanticEngine.Models.Operations;

public class OperationInput : IOperationInput
{
    [JsonConstructor]
    public OperationInput()
    {
        // for JSON deserialization
    }

    public OperationInput(Arg arg)
    {
        // A constraint is built only when the Arg has one. ConstraintFactory throws if the
        // constraint has neither a range nor an enumeration.
        SimpleTypeConstraint = arg.Constraint != null ? ConstraintFactory.Create(arg.Constraint) : null;
        DatapointReference = arg.datapointReference;
        Name = arg.name;
        Hint = arg.hint;
        Optional = arg.optional;
        Secret = arg.secret;
        ArgSemanticType = arg.ArgSemanticType;
        // The Arg's data type must set one of the kinds DataTypeFactory knows, or construction
        // throws ArgumentException.
        DataType = DataTypeFactory.Create(arg.DataType);
        ConditionalConstraint = arg.ConditionalConstraint;
        HideCondition = arg.Hide != null ? new HideCondition(arg.Hide) : null;
        Links = arg.Links;
    }

    public ISimpleTypeConstraint SimpleTypeConstraint { get; }

    [JsonInclude]
    public string Name { get; private set; }

    public string DatapointReference { get; set; }

    [JsonInclude]
    public string Hint { get; private set; }

    public IDataType DataType { get; }

    [JsonInclude]
    public string Description { get; private set; }

    public string DefaultValue { get; set; }

    public bool Optional { get; set; }

    public bool Secret { get; set; }

    public ArgSemanticType ArgSemanticType { get; set; }

    public ConditionalConstraint ConditionalConstraint { get; set; }

    public IHideCondition HideCondition { get; set; }

    public List<string>? Links { get; set; }
}

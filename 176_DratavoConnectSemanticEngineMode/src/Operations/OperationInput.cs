/*
 * Model of one operation argument, built from a parser Arg by copying its fields and converting
 * its constraint, data type and hide rules through the model factories. The parameterless
 * constructor serves JSON deserialization and also the bare data point references created by
 * EntityOperationInput.
 */
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.SemanticEngine.Models.Data;
using Dratavo.Connect.SemanticEngine.Models.Hide;
using Dratavo.Connect.SemanticEngine.Parser;

using System.Text.Json.Serialization;

namespace Dratavo.Connect.SemanticEngine.Models.Operations;

public class OperationInput : IOperationInput
{
  [JsonConstructor]
  public OperationInput()
  {
  }

  public OperationInput(Arg arg)
  {
    // The constraint and the hide condition are optional and stay null when absent. The data type,
    // however, is always passed to DataTypeFactory, which throws if none of its variants is set.
    SimpleTypeConstraint = arg.Constraint is null ? null : ConstraintFactory.Create(arg.Constraint);
    DatapointReference = arg.datapointReference;
    Name = arg.name;
    Hint = arg.hint;
    Optional = arg.optional;
    Secret = arg.secret;
    ArgSemanticType = arg.ArgSemanticType;
    DataType = DataTypeFactory.Create(arg.DataType);
    ConditionalConstraint = arg.ConditionalConstraint;
    HideCondition = arg.Hide is null ? null : new HideCondition(arg.Hide);
    Links = arg.Links;
  }

  public ISimpleTypeConstraint? SimpleTypeConstraint { get; }
  [JsonInclude]
  public string Name { get; private set; }
  public string DatapointReference { get; set; }
  [JsonInclude]
  public string? Hint { get; private set; }
  public IDataType DataType { get; }
  [JsonInclude]
  public string? Description { get; private set; }
  public string DefaultValue { get; set; }
  public bool Optional { get; set; }
  public bool Secret { get; set; }
  public ArgSemanticType ArgSemanticType { get; set; }
  public ConditionalConstraint? ConditionalConstraint { get; set; }
  public IHideCondition? HideCondition { get; set; }
  public List<string>? Links { get; set; }
}

/*
 * Turns parser conditions and constraints into model objects. Range is checked before Enumeration,
 * so a parser object carrying both becomes a range variant, and one carrying neither throws
 * ArgumentException.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.SemanticEngine.Parser;

namespace Dratavo.Connect.SemanticEngine.Models.Data;

public static class ConditionFactory
{
  public static ICondition Create(Condition condition)
  {
    // The expression is validated first, so an invalid one throws even when a range or an
    // enumeration is present.
    if (!LogicalExpressionEvaluator.IsValidExpression(condition.expression))
    {
      throw new ArgumentException("The conditional expression " + condition.expression + " is invalid.");
    }

    if (condition.Range is not null)
    {
      return new RangeCondition(condition.expression, condition.Range);
    }

    if (condition.Enumeration is not null)
    {
      return new EnumCondition(condition.expression, condition.Enumeration);
    }

    throw new ArgumentException("Unexcepted parser condition!");
  }
}

/// <summary>
/// No expression is involved here, only the value limits of a simple type.
/// </summary>
public static class ConstraintFactory
{
  public static ISimpleTypeConstraint Create(Constraint constraint)
  {
    if (constraint.Range is not null)
    {
      return new SimpleTypeRangeConstraint(constraint.Range);
    }

    if (constraint.Enumeration is not null)
    {
      return new SimpleTypeEnumConstraint(constraint.Enumeration);
    }

    throw new ArgumentException("Unexcepted parser constraint!");
  }
}

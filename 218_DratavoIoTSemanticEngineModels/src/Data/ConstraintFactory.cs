/*
 * Turns a parser constraint into a range or enumeration constraint on a simple type. Range wins
 * when both are present, and a constraint with neither throws ArgumentException.
 */
using Constraint = Dratavo.IoT.Common.Definitions.DataTypes.Constraint;

namespace Dratavo.IoT.SemanticEngine.Models.Data
{
    public static class ConstraintFactory
    {
        public static ISimpleTypeConstraint Create(Constraint constraint)
        {
            if (constraint.Range != null)
            {
                return new SimpleTypeRangeConstraint(constraint.Range);
            }
            else if (constraint.Enumeration != null)
            {
                return new SimpleTypeEnumConstraint(constraint.Enumeration);
            }

            throw new ArgumentException("Unexcepted parser constraint!");
        }
    }
}

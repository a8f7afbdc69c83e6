/*
 * Simple data type built from a parsed simple type. The base DataType handles the common fields,
 * the type and array flag are copied, and ConstraintFactory builds a constraint only when the
 * parsed type has one.
 */
using Dratavo.IoT.SemanticEngine.Parser;

namespace Dratavo.IoT.SemanticEngine.Models.Data
{
    public class SimpleDataType : DataType, ISimpleDataType
    {
        public SimpleDataType(SimpleType simpleType, Parser.DataType dataType) : base(dataType)
        {
            PropertyType = simpleType.type;
            SimpleTypeConstraint = simpleType.Constraint != null ? ConstraintFactory.Create(simpleType.Constraint) : null;
            IsArray = simpleType.isArray;
        }

        public ISimpleTypeConstraint SimpleTypeConstraint { get; }

        public Common.Definitions.DataTypes.PropertyType PropertyType { get; }

        public bool IsArray { get; }
    }
}

/*
 * Models a primitive data type. The base class takes the shared fields from the parsed data type,
 * and this class adds the primitive kind, the array flag and an optional constraint.
 */
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.SemanticEngine.Parser;

namespace Dratavo.Connect.SemanticEngine.Models.Data
{
    /// <inheritdoc />
    public class SimpleDataType : DataType, ISimpleDataType
    {
        public SimpleDataType(SimpleType simpleType, Parser.DataType dataType) : base(dataType)
        {
            PropertyType = simpleType.type;
            // A missing constraint stays null; otherwise the factory picks the concrete constraint
            // model.
            SimpleTypeConstraint = (simpleType.Constraint != null) ? ConstraintFactory.Create(simpleType.Constraint) : null;
            IsArray = simpleType.isArray;
        }

        /// <inheritdoc />
        public ISimpleTypeConstraint SimpleTypeConstraint { get; }
        
        /// <inheritdoc />
        public PropertyType PropertyType { get; }
        
        /// <inheritdoc />
        public bool IsArray { get; }
    }
}

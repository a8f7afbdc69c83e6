/*
 * Simple data type that adds a value constraint, the property type and an array flag.
 */
using Dratavo.IoT.Common.Definitions.DataTypes;

namespace Dratavo.IoT.SemanticEngine.Models.Data
{
    public interface ISimpleDataType : IDataType
    {
        ISimpleTypeConstraint SimpleTypeConstraint { get; }

        PropertyType PropertyType { get; }

        bool IsArray { get; }
    }
}

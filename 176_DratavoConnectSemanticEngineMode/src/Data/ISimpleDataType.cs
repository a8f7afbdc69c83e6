using Dratavo.Connect.Common.Definitions.DataTypes;

namespace Dratavo.Connect.SemanticEngine.Models.Data
{
    /// <summary>
    /// Summary of a datatype, which is defined in a device definition file.
    /// </summary>
    public interface ISimpleDataType : IDataType
    {
        /// <summary>
        /// Primitive data type defined
        /// </summary>
        ISimpleTypeConstraint SimpleTypeConstraint { get; }

        /// <summary>
        /// Primitive data type defined
        /// </summary>
        PropertyType PropertyType { get; }

        /// <summary>
        /// Returns whether isArray or not. If it is an array then the actual data is delimited by ':'
        /// </summary>
        bool IsArray { get; }
    }
}

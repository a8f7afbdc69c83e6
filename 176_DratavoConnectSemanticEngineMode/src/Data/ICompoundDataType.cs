using Dratavo.Connect.Common.Definitions.DataTypes;

namespace Dratavo.Connect.SemanticEngine.Models.Data
{
    /// <summary>
    /// A simple type whose values are structured objects (file, file store, location, data file).
    /// </summary>
    public interface ICompoundDataType : IDataType
    {
        /// <summary>
        /// The compound property type
        /// </summary>
        PropertyType PropertyType { get; }

        /// <summary>
        /// Whether the value is an array of such objects
        /// </summary>
        bool IsArray { get; }
    }
}

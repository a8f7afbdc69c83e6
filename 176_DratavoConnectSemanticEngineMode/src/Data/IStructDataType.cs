using System.Collections.Generic;

namespace Dratavo.Connect.SemanticEngine.Models.Data
{
    /// <summary>
    /// Summary of a datatype, which is defined in a device definition file.
    /// </summary>
    public interface IStructDataType : IDataType
    {
        /// <summary>
        /// List of properties
        /// </summary>
        List<IDataType> Properties { get; }
    }
}

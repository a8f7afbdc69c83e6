/*
 * Data type made up of an ordered list of member data types.
 */
using System.Collections.Generic;

namespace Dratavo.IoT.SemanticEngine.Models.Data
{
    public interface IStructDataType : IDataType
    {
        List<IDataType> Properties { get; }
    }
}

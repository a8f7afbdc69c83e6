/*
 * Data type that wraps another data type for its elements.
 */
namespace Dratavo.IoT.SemanticEngine.Models.Data
{
    public interface IArrayDataType : IDataType
    {
        IDataType DataType { get; }
    }
}

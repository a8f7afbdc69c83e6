/*
 * Data type that pairs a key data type with a value data type.
 */
namespace Dratavo.IoT.SemanticEngine.Models.Data
{
    public interface IDictionaryDataType : IDataType
    {
        IDataType KeyDataType { get; }

        IDataType ValueDataType { get; }
    }
}

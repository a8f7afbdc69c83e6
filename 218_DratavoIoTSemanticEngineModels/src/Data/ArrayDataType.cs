/*
 * Describes an array type by its element type. The parser constructor copies the shared fields
 * through the base class and builds the element type with DataTypeFactory, so arrays of arrays or
 * of structs are handled recursively.
 */
using System.Text.Json.Serialization;
using Dratavo.IoT.SemanticEngine.Parser;

namespace Dratavo.IoT.SemanticEngine.Models.Data
{
    public class ArrayDataType : DataType, IArrayDataType
    {
        [JsonConstructor]
        public ArrayDataType(DataType dataType) : base()
        {
            DataType = dataType;
        }

        public ArrayDataType(Parser.Array array, Parser.DataType type) : base(type)
        {
            DataType = DataTypeFactory.Create(array.DataType);
        }

        public IDataType DataType { get; }
    }
}

/*
 * Describes a dictionary type by its key and value types. The parser constructor builds both of
 * them through DataTypeFactory, so nested dictionaries, arrays or structs are created recursively.
 */
using System.Text.Json.Serialization;
using Dratavo.IoT.SemanticEngine.Parser;

namespace Dratavo.IoT.SemanticEngine.Models.Data
{
    public class DictionaryDataType : DataType, IDictionaryDataType
    {
        [JsonConstructor]
        public DictionaryDataType(DataType keyDataType, DataType valueDataType) : base()
        {
            KeyDataType = keyDataType;
            ValueDataType = valueDataType;
        }

        public DictionaryDataType(Dict dictionary, Parser.DataType type) : base(type)
        {
            KeyDataType = DataTypeFactory.Create(dictionary.Key.DataType);
            ValueDataType = DataTypeFactory.Create(dictionary.Value.DataType);
        }

        public IDataType KeyDataType { get; }

        public IDataType ValueDataType { get; }
    }
}

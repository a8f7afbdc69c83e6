/*
 * Models a dictionary whose key and value types are built recursively through DataTypeFactory from
 * the parser's key and value definitions, while the base constructor reads the shared fields.
 */
using Dratavo.Connect.SemanticEngine.Parser;

using System.Text.Json.Serialization;

namespace Dratavo.Connect.SemanticEngine.Models.Data;

public class DictionaryDataType : DataType, IDictionaryDataType
{
  [JsonConstructor]
  public DictionaryDataType(DataType keyDataType, DataType valueDataType)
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

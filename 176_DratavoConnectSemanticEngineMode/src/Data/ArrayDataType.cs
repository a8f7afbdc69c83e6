using Dratavo.Connect.SemanticEngine.Parser;

using System.Text.Json.Serialization;

namespace Dratavo.Connect.SemanticEngine.Models.Data;

/// <summary>
/// Array whose element type is DataType.
/// </summary>
public class ArrayDataType : DataType, IArrayDataType
{
  [JsonConstructor]
  public ArrayDataType(DataType dataType)
  {
    this.DataType = dataType;
  }

  // data types pulled from semantic files have array type defined as a subtype
  // hence we need the other constructor
  public ArrayDataType(Parser.Array array, Parser.DataType type) : base(type)
  {
    // The element type is created recursively, so nested arrays are supported.
    this.DataType = DataTypeFactory.Create(array.DataType);
  }

  public IDataType DataType { get; }
}

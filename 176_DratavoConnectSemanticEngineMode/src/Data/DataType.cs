/*
 * Base for the model data types. The protected constructor copies naming, unit and display fields
 * from a parser data type and parses its textual limits into numbers, falling back to defaults
 * when they are missing or malformed. DataTypeFactory picks the subclass from whichever of
 * SimpleType, Struct, Array or DictionaryType is set, checked in that order, and container
 * subclasses call back into it for their inner types.
 */
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.SemanticEngine.Parser;

using System.Globalization;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.SemanticEngine.Models.Data;

public abstract class DataType : IDataType
{
  private const uint defaultMaxStringLength = 1000;
  private const uint defaultMaxFileSizeInKb = 500;

  [JsonConstructor]
  public DataType()
  {
  }

  protected DataType(Parser.DataType type)
  {
    Name = type.name;
    UnitOfMeasure = type.unitOfMeasure;
    DisplayPrecision = type.displayPrecision;
    PreferredMetricUnits = type.metricUnit;
    PreferredImperialUnits = type.imperialUnit;
    // A missing or non-numeric maxStringLength, such as "abc", yields 1000.
    MaxStringLength = uint.TryParse(type.maxStringLength, out var maxLength) ? maxLength : defaultMaxStringLength;
    MaxFileSizeKb = DetermineMaxFileSize(type);
    // Parsed with invariant culture and thousands separators allowed, so "1,000.5" gives 1000.5.
    // Anything unparsable leaves StepSize null rather than taking a default.
    StepSize = double.TryParse(type.stepSize, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var stepSize) ? stepSize : null;
  }

  public string Name { get; }
  public string UnitOfMeasure { get; }
  public string DisplayPrecision { get; }
  public string PreferredMetricUnits { get; }
  public string PreferredImperialUnits { get; }
  public uint? MaxStringLength { get; }
  public uint? MaxFileSizeKb { get; }
  public double? StepSize { get; }

  private uint? DetermineMaxFileSize(Parser.DataType type)
  {
    // Only file types get a size limit, so for all other types MaxFileSizeKb stays null. A file
    // type with no readable limit gets 500.
    if (type?.SimpleType is null || type.SimpleType.type != PropertyType.@file)
    {
      return null;
    }

    return uint.TryParse(type.maxFileSizeKb, out var fileSize) ? fileSize : defaultMaxFileSizeInKb;
  }
}

public static class DataTypeFactory
{
  public static IDataType Create(Parser.DataType parserType)
  {
    if (parserType.SimpleType is not null)
    {
      if (CompoundDataType.IsCompoundDataType(parserType.SimpleType))
      {
        return new CompoundDataType(parserType.SimpleType, parserType);
      }

      return new SimpleDataType(parserType.SimpleType, parserType);
    }

    if (parserType.Struct is not null)
    {
      return new StructDataType(parserType.Struct, parserType);
    }

    if (parserType.Array is not null)
    {
      return new ArrayDataType(parserType.Array, parserType);
    }

    if (parserType.DictionaryType is not null)
    {
      return new DictionaryDataType(parserType.DictionaryType, parserType);
    }

    throw new ArgumentException("Unexcepted parser datatype");
  }
}

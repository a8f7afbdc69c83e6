/*
 * Wraps a parser simple type whose kind is file, filestore, geolocation or datafile as a data
 * type, and maps that kind to a new template object. IsCompoundDataType is the test
 * DataTypeFactory uses to pick this class over SimpleDataType. The two switches list the same four
 * kinds, so they must be kept in step.
 */
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.SemanticEngine.Parser;

namespace Dratavo.Connect.SemanticEngine.Models.Data;

public class CompoundDataType : DataType, ICompoundDataType, ISimpleDataType
{
  public CompoundDataType(SimpleType compoundType, Parser.DataType dataType) : base(dataType)
  {
    // The kind and the array flag come from the simple type, while the name, units and limits come
    // from the base constructor reading the full parser type.
    PropertyType = compoundType.type;
    IsArray = compoundType.isArray;
  }

  public PropertyType PropertyType { get; private set; }
  public ISimpleTypeConstraint? SimpleTypeConstraint { get; }
  public bool IsArray { get; }

  public CompoundType GetCompoundTypeTemplate()
  {
    return GetCompoundTypeTemplate(PropertyType);
  }

  public static CompoundType GetCompoundTypeTemplate(PropertyType type)
  {
    switch (type)
    {
      case PropertyType.@file:
        return new FileType();
      case PropertyType.filestore:
        return new FileStoreType();
      case PropertyType.geolocation:
        return new GeoLocation();
      case PropertyType.datafile:
        return new DataFileType();
    }

    return null;
  }

  public static bool IsCompoundDataType(SimpleType simpleType)
  {
    return IsCompoundDataType(simpleType.type);
  }

  public static bool IsCompoundDataType(PropertyType type)
  {
    switch (type)
    {
      case PropertyType.@file:
      case PropertyType.filestore:
      case PropertyType.geolocation:
      case PropertyType.datafile:
        return true;
    }

    return false;
  }
}

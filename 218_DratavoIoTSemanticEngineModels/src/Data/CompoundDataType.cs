/*
 * Describes the built-in compound property kinds (File, FileStore, GeoLocation and DataFile) from
 * a parser simple type, keeping its property kind and array flag. DataTypeFactory calls the static
 * IsCompoundDataType check to route these kinds here instead of to SimpleDataType.
 * GetCompoundTypeTemplate turns the stored kind into a fresh template object for that kind.
 */
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.Common.Definitions.FileStoreModels;
using Dratavo.IoT.SemanticEngine.Parser;

namespace Dratavo.IoT.SemanticEngine.Models.Data
{
    public class CompoundDataType : DataType, ICompoundDataType
    {
        public PropertyType PropertyType { get; private set; }

        public ISimpleTypeConstraint SimpleTypeConstraint { get; }

        public bool IsArray { get; }

        public CompoundDataType(SimpleType compoundType, Parser.DataType dataType) : base(dataType)
        {
            PropertyType = compoundType.type;
            IsArray = compoundType.isArray;
        }

        public CompoundType GetCompoundTypeTemplate()
        {
            return GetCompoundTypeTemplate(PropertyType);
        }

        /// <summary>
        /// Builds a new instance on every call, so callers can change it without touching other
        /// callers. Any kind outside the four compound ones gives null.
        /// </summary>
        public static CompoundType GetCompoundTypeTemplate(PropertyType type)
        {
            switch (type)
            {
                case PropertyType.File:
                    return new FileType();
                case PropertyType.FileStore:
                    return new FileStoreType();
                case PropertyType.GeoLocation:
                    return new GeoLocation();
                case PropertyType.DataFile:
                    return new DataFileType();
                default:
                    return null;
            }
        }

        public static bool IsCompoundDataType(SimpleType simpleType)
        {
            return IsCompoundDataType(simpleType.type);
        }

        /// <summary>
        /// These four cases match the ones in GetCompoundTypeTemplate, so any kind accepted here
        /// also gets a non-null template.
        /// </summary>
        public static bool IsCompoundDataType(PropertyType type)
        {
            switch (type)
            {
                case PropertyType.File:
                case PropertyType.FileStore:
                case PropertyType.GeoLocation:
                case PropertyType.DataFile:
                    return true;
                default:
                    return false;
            }
        }
    }
}

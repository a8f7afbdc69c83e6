/*
 * Picks the model data type class for a parser data type from whichever kind slot is set. It
 * checks SimpleType, Struct, Array and DictionaryType in that order, and the first non-null slot
 * wins. Array and dictionary types call back into this factory for their nested types.
 */
using Dratavo.IoT.SemanticEngine.Parser;

namespace Dratavo.IoT.SemanticEngine.Models.Data
{
    public static class DataTypeFactory
    {
        public static IDataType Create(Parser.DataType parserType)
        {
            if (parserType.SimpleType != null)
            {
                // Compound kinds are checked before the general simple case so that File,
                // FileStore, GeoLocation and DataFile get CompoundDataType rather than
                // SimpleDataType.
                if (CompoundDataType.IsCompoundDataType(parserType.SimpleType))
                {
                    return new CompoundDataType(parserType.SimpleType, parserType);
                }

                return new SimpleDataType(parserType.SimpleType, parserType);
            }
            else if (parserType.Struct != null)
            {
                return new StructDataType(parserType.Struct, parserType);
            }
            else if (parserType.Array != null)
            {
                return new ArrayDataType(parserType.Array, parserType);
            }
            else if (parserType.DictionaryType != null)
            {
                return new DictionaryDataType(parserType.DictionaryType, parserType);
            }

            throw new ArgumentException("Unexcepted parser datatype");
        }
    }
}

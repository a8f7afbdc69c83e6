/*
 * Struct data type whose members DataTypeFactory builds one at a time, in order, from the parsed
 * struct's data types.
 */
using System.Collections.Generic;
using Dratavo.IoT.SemanticEngine.Parser;

namespace Dratavo.IoT.SemanticEngine.Models.Data
{
    public class StructDataType : DataType, IStructDataType
    {
        public StructDataType(Struct @struct, Parser.DataType type) : base(type)
        {
            // The list is sized up front to the number of parsed members.
            Properties = new List<IDataType>(@struct.DataType.Count);

            foreach (var property in @struct.DataType)
            {
                Properties.Add(DataTypeFactory.Create(property));
            }
        }

        public List<IDataType> Properties { get; private set; }
    }
}

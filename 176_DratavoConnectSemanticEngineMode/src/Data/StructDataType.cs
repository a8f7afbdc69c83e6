/*
 * Models a struct type as a list of member data types, built in definition order through the data
 * type factory.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.SemanticEngine.Models.Data
{
    /// <inheritdoc />
    public class StructDataType : DataType, IStructDataType
    {
        public StructDataType(Parser.Struct @struct, Parser.DataType type) : base(type)
        {
            // Capacity is preset to the member count because each member adds exactly one entry.
            Properties = new List<IDataType>(@struct.DataType.Count);
            foreach (var property in @struct.DataType)
            {
                Properties.Add(DataTypeFactory.Create(property));
            }
        }

        /// <inheritdoc />
        public List<IDataType> Properties { get; private set; }
    }
}

/*
 * Writes the key and then the value through DratavoBinarySerializer, and reads them back in the
 * same order to rebuild the pair; changing either order would swap keys and values.
 */
using System.Collections.Generic;
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Serialization.Converters
{
    internal class KeyValuePairConverter<TK, TV> : IDratavoCustomSerializer<KeyValuePair<TK, TV>>
    {
        public void Serialize(DratavoStreamWriter writer, KeyValuePair<TK, TV> value)
        {
            DratavoBinarySerializer.WriteObject(writer, value.Key);
            DratavoBinarySerializer.WriteObject(writer, value.Value);
        }

        public KeyValuePair<TK, TV> Deserialize(DratavoStreamReader reader)
        {
            var key = DratavoBinarySerializer.ReadObject<TK>(reader);
            var value = DratavoBinarySerializer.ReadObject<TV>(reader);
            return new KeyValuePair<TK, TV>(key, value);
        }
    }
}

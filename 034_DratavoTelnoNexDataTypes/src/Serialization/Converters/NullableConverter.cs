/*
 * Writes a Boolean presence flag and then the value only when the flag is true. Null becomes a
 * single false, while 5 becomes true followed by 5; reading a false flag returns null.
 */
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Serialization.Converters
{
    internal class NullableConverter<T> : IDratavoCustomSerializer<T?> where T : struct
    {
        public void Serialize(DratavoStreamWriter writer, T? value)
        {
            writer.Write(value.HasValue);
            if (value.HasValue)
            {
                DratavoBinarySerializer.WriteObject(writer, value.Value);
            }
        }

        public T? Deserialize(DratavoStreamReader reader)
        {
            return reader.ReadBoolean() ? DratavoBinarySerializer.ReadObject<T>(reader) : default(T?);
        }
    }
}

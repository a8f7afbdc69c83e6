using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Serialization
{
    /// <summary>
    /// Writes and reads one value of T; the binary serializer calls it for members of a type
    /// registered with CustomSerializerManager or marked with DratavoCustomSerializerAttribute.
    /// </summary>
    public interface IDratavoCustomSerializer<T>
    {
        void Serialize(DratavoStreamWriter writer, T value);

        T Deserialize(DratavoStreamReader reader);
    }
}

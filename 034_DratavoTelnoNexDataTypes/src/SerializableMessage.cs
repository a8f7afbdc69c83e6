/*
 * Base class for messages whose payload is written and read by DratavoBinarySerializer rather than
 * by hand. Both overrides pass GetType(), so the serializer is given the concrete derived message
 * type rather than this base.
 */
using Dratavo.Comm.Protocol;
using Dratavo.TelnoNex.DataTypes.Serialization;

namespace Dratavo.TelnoNex.DataTypes
{
    /// <summary>
    /// Base for messages that support custom serialize/deserialize.
    /// </summary>
    public class SerializableMessage : Message
    {
        #region Constructors

        protected SerializableMessage(int type)
            : base(type)
        {
        }

        #endregion

        #region Methods

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            DratavoBinarySerializer.Serialize(writer, this, GetType());
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            DratavoBinarySerializer.Deserialize(reader, this, GetType());
        }

        #endregion
    }
}

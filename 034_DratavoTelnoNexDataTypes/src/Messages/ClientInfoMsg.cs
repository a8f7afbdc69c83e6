using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
    /// <summary>
    /// The writer and reader use the same order: server id, user name, host name.
    /// </summary>
    public class ClientInfoMsg : Message
    {
        [MessageLog]
        public int ServerId { get; set; }
        [MessageLog]
        public string UserName { get; set; }
        [MessageLog]
        public string HostName { get; set; }

        #region Constructor

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ClientInfoMsg() : base((int)MessageType.ClientInfo)
        {
        }

        #endregion

        #region Message overrides

        /// <summary>
        /// Serializes the message specific fields
        /// </summary>
        /// <param name="writer">Writer to where the fields should be serialized.</param>
        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.Write(ServerId);
            writer.WriteDratavoString(UserName);
            writer.WriteDratavoString(HostName);
        }

        /// <summary>
        /// Deserializes the message specific fields.
        /// </summary>
        /// <param name="reader">Reader from where the fields should be deserialized.</param>
        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            ServerId = reader.ReadInt32();
            UserName = reader.ReadDratavoString();
            HostName = reader.ReadDratavoString();
        }

        #endregion
    }
}

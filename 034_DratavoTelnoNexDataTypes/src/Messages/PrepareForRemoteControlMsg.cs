/*
 * Asks for a device to be prepared for remote control, and carries a token back in the response.
 * One class serves both directions, and IsResponse picks which fields travel. Requests send the
 * device id, permission bits and user session id; responses send only the token. The constructor
 * raises the message to high priority.
 */
using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.JsonConverters;
using System.Text.Json.Serialization;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
    public class PrepareForRemoteControlMsg : Message
    {
        public PrepareForRemoteControlMsg() : base(51)
        {
            Priority = MessageHeader.MessagePriority.High;
        }

        [MessageLog]
        public string DeviceId { get; set; }

        [MessageLog]
        public uint Permissions { get; set; }

        /// <summary>
        /// The session id and the token go through SecretStringJsonConverter when written as JSON,
        /// unlike the logged DeviceId and Permissions.
        /// </summary>
        [JsonConverter(typeof(SecretStringJsonConverter))]
        public string UserSessionId { get; set; }

        [JsonConverter(typeof(SecretStringJsonConverter))]
        public string Token { get; set; }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            // Writer and reader must branch on IsResponse the same way, because the response
            // layout shares no fields with the request.
            if (IsResponse)
            {
                writer.WriteDratavoString(Token);
                return;
            }

            writer.WriteDratavoString(DeviceId);
            writer.Write(Permissions);
            writer.WriteDratavoString(UserSessionId);
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            if (IsResponse)
            {
                Token = reader.ReadDratavoString();
                return;
            }

            DeviceId = reader.ReadDratavoString();
            Permissions = reader.ReadUInt32();
            UserSessionId = reader.ReadDratavoString();
        }
    }
}

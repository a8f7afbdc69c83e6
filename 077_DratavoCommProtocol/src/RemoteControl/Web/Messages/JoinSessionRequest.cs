
/*
 * Builds an admin message asking to join a session, with the user id and then the name written
 * after a command byte.
 */
namespace Dratavo.Comm.Protocol.RemoteControl.Web.Messages
{
    internal sealed class JoinSessionRequest : PocketCommMsg
    {
        public int UserId { get; set; }
        public string UserName { get; set; }

        public JoinSessionRequest() : base(MessageType.PC_ADMIN)
        {}

        protected override void SerializePayload()
        {
            using (var writer = GetPayloadWriter())
            {
                // This message and MultiviewInfoMessage share PC_ADMIN, so this leading byte sets
                // them apart.
                writer.Write((byte)AdminCmd.JoinSessionRequest);
                writer.Write(UserId);
                writer.Write(UserName);
            }
        }
    }
}

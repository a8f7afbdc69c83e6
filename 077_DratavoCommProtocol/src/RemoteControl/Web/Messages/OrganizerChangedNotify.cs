/*
 * A PC_ADMIN notification whose payload is the OrganizerChanged admin command byte followed by the
 * int UserId, written in that order.
 */
namespace Dratavo.Comm.Protocol.RemoteControl.Web.Messages
{
    internal sealed class OrganizerChangedNotify : PocketCommMsg
    {
        public int UserId { get; set; }
        public OrganizerChangedNotify() : base(MessageType.PC_ADMIN)
        {
            
        }

        protected override void SerializePayload()
        {
            using (DratavoStreamWriter writer = GetPayloadWriter())
            {
                writer.Write((byte)AdminCmd.OrganizerChanged);
                writer.Write(UserId);
            }
        }
    }
}

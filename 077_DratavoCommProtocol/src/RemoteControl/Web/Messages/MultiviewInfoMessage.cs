
/*
 * Builds an admin message carrying multiview info: a command byte, then user id, permissions,
 * organizer and controller in that fixed order.
 */
namespace Dratavo.Comm.Protocol.RemoteControl.Web.Messages
{
    internal sealed class MultiviewInfoMessage : PocketCommMsg
    {
        public int UserId { get; set; }
        public long Permissions { get; set; }
        public int Organizer { get; set; }
        public int Controller { get; set; }

        public MultiviewInfoMessage() : base(MessageType.PC_ADMIN)
        {
        }
        protected override void SerializePayload()
        {
            // The using declaration disposes the writer when the method ends, after every field is
            // written.
            using var writer = GetPayloadWriter();
            writer.Write((byte)AdminCmd.MultiviewInfo);
            writer.Write(UserId);
            // Permissions is a long, unlike the int fields around it.
            writer.Write(Permissions);
            writer.Write(Organizer);
            writer.Write(Controller);
        }
    }
}

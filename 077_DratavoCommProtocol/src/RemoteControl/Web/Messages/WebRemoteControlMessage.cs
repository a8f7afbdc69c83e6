/*
 * Base for web remote control messages: it reports signature 216 instead of the pocket signature
 * and is created with message type 100, the session init id.
 */
namespace Dratavo.Comm.Protocol.RemoteControl.Web.Messages
{
    public class WebRemoteControlMessage : PocketCommMsg
    {
        public const byte WebRemoteControlMessageSignature = 216;

        public const int InitSessionMessageId = 100;

        public WebRemoteControlMessage() : base((MessageType)InitSessionMessageId)
        {
        }

        public override int Signature => WebRemoteControlMessageSignature;
    }
}

/*
 * Base for messages with signature 213. It takes a raw int type code and wraps Payload in a writer
 * or reader that is disposed after the call. That writer or reader is passed to virtual overloads,
 * which subclasses override and which do nothing by default.
 */
using Dratavo.Comm.Protocol;

namespace Dratavo.RemoteControl.Server.Protocol.Messages
{
    public class WebMessage : PocketMessage
    {
        public const byte WebMessageSignature = 213;

        public override int Signature => WebMessageSignature;

        public WebMessage(int type)
            : base(type)
        {
        }

        protected override void SerializePayload()
        {
            using (var writer = new DratavoStreamWriter(Payload))
            {
                SerializePayload(writer);
            }
        }

        protected override void DeserializePayload()
        {
            using (var reader = new DratavoStreamReader(Payload))
            {
                DeserializePayload(reader);
            }
        }

        protected virtual void SerializePayload(DratavoStreamWriter writer)
        {
            // No payload by default;
        }

        protected virtual void DeserializePayload(DratavoStreamReader reader)
        {
            // No payload by default;
        }
    }
}

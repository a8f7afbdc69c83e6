/*
 * Base for messages in this family. It stamps each one with signature 215 and an SACmd type code.
 * It also bridges the parameterless payload hooks of PocketMessage to reader and writer overloads
 * over Payload, which subclasses override. The reader or writer is disposed when each call
 * returns.
 */
using Dratavo.Comm.Protocol;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.ValraNix
{
    public class ValraNixMessage : PocketMessage
    {
        public const byte ValraNixMessageSignature = 215;

        /// <summary>
        /// Without an argument the type is SacUndef.
        /// </summary>
        public ValraNixMessage(SACmd type = SACmd.SacUndef) : base((int)type)
        {
        }

        public override int Signature => ValraNixMessageSignature;

        /// <summary>
        /// Every subclass that does not override this returns an empty string.
        /// </summary>
        public override string ToString()
        {
            return string.Empty;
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

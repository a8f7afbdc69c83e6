/*
 * Extends the base start-remote-control message so that an optional init request can travel inside
 * the base message's ExtraData, and an init response can be read back out of it. On serialization
 * the request goes into a temporary buffer, that buffer is wrapped with a leading field id byte,
 * and the result becomes ExtraData before the base payload is written. On deserialization the base
 * payload is read first, and only then is ExtraData unpacked.
 */
using System;
using System.IO;
using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.RemoteControl.Web.Messages;
using Dratavo.TelnoNex.DataTypes.Messages;
using Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.CommManager
{
    public class StartRemoteControlMsg : TelnoNex.DataTypes.Messages.StartRemoteControlMsg
    {
        public InitRequest OptionalInitRequest { get; set; }

        public InitResponse OptionalInitResponse { get; set; }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            // ExtraData is cleared first, so a message without a request carries no buffer left
            // from an earlier call.
            base.ExtraData = null;
            if (OptionalInitRequest != null)
            {
                byte[] buffer = null;

                ////first serialize init request data.
                using (var writerTemp = new DratavoStreamWriter())
                {
                    OptionalInitRequest.Serialize(writerTemp);
                    buffer = ((MemoryStream)writerTemp.BaseStream).ToArray();
                }

                ////now add the serialized init request with its field id
                using (var writerTemp = new DratavoStreamWriter())
                {
                    writerTemp.Write((Byte)1);    // this is 1st field, so set it 1
                    writerTemp.WriteBlob(buffer);

                    var stream = (MemoryStream)writerTemp.BaseStream;
                    base.ExtraData = stream.ToArray();
                }
            }

            // ExtraData is fully built before the base payload is written, which is the last step.
            base.SerializePayload(writer);
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // ExtraData is inspected only after the base deserialization has run.
            base.DeserializePayload(reader);

            OptionalInitResponse = null;
            if (ExtraData != null && ExtraData.Length > 0)
            {
                byte[] bufferTemp = null;
                using (var readerTemp = new DratavoStreamReader(new MemoryStream(ExtraData)))
                {
                    // The envelope is accepted only when the id byte is 1 and the Int32 that
                    // follows it is 0; any other pair leaves OptionalInitResponse null and ignores
                    // the rest of ExtraData.
                    var fieldID = readerTemp.ReadByte();
                    var fieldLen = readerTemp.ReadInt32();
                    if (fieldID == 1 && fieldLen == 0)
                    {
                        bufferTemp = readerTemp.ReadBlob();
                    }
                }

                // A missing or zero-length blob also leaves OptionalInitResponse null.
                if (bufferTemp != null && bufferTemp.Length > 0)
                {
                    using (var readerTemp = new DratavoStreamReader(new MemoryStream(bufferTemp)))
                    {
                        OptionalInitResponse = new InitResponse();
                        OptionalInitResponse.Deserialize(readerTemp);
                    }
                }
            }
        }
    }
}

using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.RemoteControl;
using Dratavo.Comm.Protocol.RemoteControl.Web.Messages;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl
{
    /// <summary>
    /// Outgoing session-start request. The payload is entirely the client init data.
    /// </summary>
    public class InitRcMessageRequest : RemoteControlMessage
    {
        public InitRcMessageRequest()
            : base(MessageType.PC_INIT) { }

        /// <summary>
        /// Client initialization data
        /// </summary>
        public InitRequest RequestData;

        /// <summary>
        /// Serializes payload from internal fields to writer
        /// </summary>
        /// <param name="writer">writer to serialize data into</param>
        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            // RequestData must be set before serializing, since it is used directly.
            RequestData.Serialize(writer);
        }

        /// <summary>
        /// De-serializes payload from reader to internal fields (the handler reads the console's request).
        /// </summary>
        /// <param name="reader">reader to deserialize data from</param>
        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            RequestData = new InitRequest();
            RequestData.Deserialize(reader);
        }
    }
}

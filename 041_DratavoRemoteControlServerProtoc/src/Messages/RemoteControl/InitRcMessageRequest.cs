using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.RemoteControl;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl
{
    /// <summary>
    /// Outgoing session-start request. The payload is entirely the client init data.
    /// </summary>
    public class InitRcMessageRequest : RemoteControlMessage
    {
        public InitRcMessageRequest()
            : base(MessageType.INIT_RC_SESSION) { }

        /// <summary>
        /// Client initialization data
        /// </summary>
        public InitRequestData RequestData;

        /// <summary>
        /// Serializes payload from internal fields to writer
        /// </summary>
        /// <param name="writer">writer to serialize data into</param>
        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            // RequestData must be set before serializing, since it is used directly.
            RequestData.Serialize(writer);
        }
    }
}

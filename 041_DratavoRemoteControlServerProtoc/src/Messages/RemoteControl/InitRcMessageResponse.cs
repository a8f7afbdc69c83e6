using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.RemoteControl;
using Dratavo.Comm.Protocol.RemoteControl.Web.Messages;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl
{
    /// <summary>
    /// Incoming reply to the session start, sharing the INIT_RC_SESSION type with the request.
    /// </summary>
    public class InitRcMessageResponse : RemoteControlMessage
    {
        public InitRcMessageResponse()
            : base(MessageType.PC_INIT) { }

        /// <summary>
        /// Server initialization data
        /// </summary>
        public InitResponse ResponseData;

        /// <summary>
        /// De-serializes payload from reader to internal fields
        /// </summary>
        /// <param name="reader">reader to deserialize data from</param>
        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            // A fresh instance is made on every read, so no data carries over from an earlier
            // message.
            ResponseData = new InitResponse();
            ResponseData.Deserialize(reader);
        }
    }
}

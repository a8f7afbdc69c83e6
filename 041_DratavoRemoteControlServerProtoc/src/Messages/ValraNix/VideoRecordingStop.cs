using Dratavo.Comm.Protocol;


namespace Dratavo.RemoteControl.Server.Protocol.Messages.ValraNix
{
    /// <summary>
    ///     Indicates that the agent has stopped video streaming.
    /// </summary>
    public class VideoRecordingStop : ValraNixMessage
    {
        /// <summary>
        /// This message has no payload.
        /// </summary>
        public VideoRecordingStop()
            : base(SACmd.SacVideoRecordingStop)
        {
        }
    }
}

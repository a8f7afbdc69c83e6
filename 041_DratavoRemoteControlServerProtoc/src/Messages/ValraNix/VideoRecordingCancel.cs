using Dratavo.Comm.Protocol;


namespace Dratavo.RemoteControl.Server.Protocol.Messages.ValraNix
{
    /// <summary>
    ///     Instructs the server to clear video states and stops receiving video.
    /// </summary>
    public class VideoRecordingCancel : ValraNixMessage
    {
        /// <summary>
        /// This message has no payload.
        /// </summary>
        public VideoRecordingCancel()
            : base(SACmd.SacVideoRecordingCancel)
        {
        }
    }
}

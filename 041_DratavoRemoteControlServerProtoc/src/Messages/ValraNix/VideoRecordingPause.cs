using Dratavo.Comm.Protocol;


namespace Dratavo.RemoteControl.Server.Protocol.Messages.ValraNix
{
    /// <summary>
    ///     Instructs the server to pause or resume streaming video.
    /// </summary>
    public class VideoRecordingPause : ValraNixMessage
    {
        /// <summary>
        /// This message has no payload; one message type serves for both pause and resume.
        /// </summary>
        public VideoRecordingPause()
            : base(SACmd.SacVideoRecordingPause)
        {
        }
    }
}

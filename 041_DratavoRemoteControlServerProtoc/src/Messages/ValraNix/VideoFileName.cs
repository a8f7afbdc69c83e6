/*
 * Outgoing message whose payload is only the video file name, written with the writer's Write
 * overload. Nothing is read back on receipt.
 */
using System;
using Dratavo.Comm.Protocol;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.ValraNix
{
    /// <summary>
    ///     Contains the filename to use for video.
    /// </summary>
    public class VideoFileName : ValraNixMessage
    {
        public VideoFileName()
            : base(SACmd.SacVideoFileName)
        {
        }

        public string VideoName { get; set; }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            writer.Write(VideoName);
        }
    }
}

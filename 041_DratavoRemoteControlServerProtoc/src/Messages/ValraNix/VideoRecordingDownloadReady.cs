/*
 * Outgoing notice that a recording can be downloaded. It writes the activity id as an Int32, then
 * the file id and file name strings, in that order. No reader is defined.
 */
using System;
using Dratavo.Comm.Protocol;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.ValraNix
{
    public class VideoRecordingDownloadReady : ValraNixMessage
    {
        public VideoRecordingDownloadReady()
            : base(SACmd.SacVideoRecordingDownloadReady)
        {
        }

        public int VideoRecordingActivityId { get; set; }

        public string FileId { get; set; }

        public string FileName { get; set; }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            writer.Write(VideoRecordingActivityId);
            writer.Write(FileId);
            writer.Write(FileName);
        }
    }
}

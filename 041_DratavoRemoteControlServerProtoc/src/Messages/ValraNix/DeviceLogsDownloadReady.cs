/*
 * Outgoing notice with an attachment URI and an attachment name. Only serialization is defined;
 * the inherited reader hook reads nothing, so a received instance keeps both properties null.
 */
using System;
using Dratavo.Comm.Protocol;


namespace Dratavo.RemoteControl.Server.Protocol.Messages.ValraNix
{
    /// <summary>
    ///     Indicates that the audit is extracted and ready to be downloaded.
    /// </summary>
    public class DeviceLogsDownloadReady : ValraNixMessage
    {
        public DeviceLogsDownloadReady()
            : base(SACmd.SacDeviceLogsDownloadReady)
        {
        }

        public string AttachmentUri { get; set; }

        public string AttachmentName { get; set; }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            // The URI comes before the name on the wire.
            writer.Write(AttachmentUri);
            writer.Write(AttachmentName);
        }
    }
}

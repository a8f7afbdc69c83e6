/*
 * Outgoing server status: the SAStatus value written as an Int32, followed by a message string. No
 * deserializer is defined.
 */
using System;
using Dratavo.Comm.Protocol;


namespace Dratavo.RemoteControl.Server.Protocol.Messages.ValraNix
{
    /// <summary>
    ///     Contains information about the host server.
    /// </summary>
    public class ServerStatus : ValraNixMessage
    {
        public ServerStatus()
            : base(SACmd.SacServerStatus)
        {
        }

        public SAStatus Status { get; set; }

        public string Message { get; set; }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            // The enum is cast to int, so four bytes are written regardless of the enum's own
            // size.
            writer.Write((int) Status);
            writer.Write(Message);
        }
    }
}

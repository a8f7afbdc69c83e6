/*
 * Defines the web init-session exchange, where both sides use message id 100: the request is only
 * read from the wire and the response is only written to it. The request reads its fields in a
 * fixed order and ends with two optional booleans. The response writes a fixed header and then
 * payload sections chosen by its return code and flags.
 */
using System;
using System.Collections.Generic;
using Dratavo.Comm.Protocol;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl.Web
{
    public class WebInitRCSessionMessageRequest : WebMessage
    {
        public const Int32 InitSessionMessageId = 100;

        public string DeviceId { get; set; }

        public string ValraNixDeviceId { get; set; }

        public string UserName { get; set; }

        public string Token { get; set; }

        public string UserToken { get; set; }

        public string Keys { get; set; }

        public ICollection<string> Hosts { get; set; }

        public Byte ClientVersionHigh { get; set; }

        public Byte ClientVersionLow { get; set; }

        public Boolean ForceOverride { get; set; }

        public Boolean DisableUserDisplay { get; set; }

        public Boolean DisableUserInteraction { get; set; }

        public WebInitRCSessionMessageRequest()
            : base(InitSessionMessageId)
        {
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // Fields must be read in exactly this order, because each read advances the stream.
            DeviceId = reader.ReadDratavoString();
            ValraNixDeviceId = reader.ReadDratavoString();
            UserName = reader.ReadDratavoString();
            Token = reader.ReadDratavoString();
            UserToken = reader.ReadDratavoString();
            Keys = reader.ReadDratavoString();
            // Hosts arrive as one comma-separated string, so "a,b" yields two entries and an empty
            // string yields a single empty entry.
            string hosts = reader.ReadDratavoString();
            Hosts = hosts.Split(',');
            ClientVersionHigh = reader.ReadByte();
            ClientVersionLow = reader.ReadByte();
            ForceOverride = reader.ReadBoolean();
            // The two trailing booleans are read only when at least two bytes remain. With Length
            // 40 and Position 39, both default to false and the last byte is left unread.
            if (reader.BaseStream.Position + 2 <= reader.BaseStream.Length)
            {
                DisableUserDisplay = reader.ReadBoolean();
                DisableUserInteraction = reader.ReadBoolean();
            }
            else
            {
                DisableUserDisplay = false;
                DisableUserInteraction = false;
            }
        }
    }

    public class WebInitRCSessionMessageResponse : WebMessage
    {
        /// <summary>
        /// These bit values are the same as PkkScreenInfo and PkkModelInfo.
        /// </summary>
        [Flags]
        public enum PayloadFlags
        {
            PayloadFlagsScreenInfo = 0x0001,
            PayloadFlagsModelInfo = 0x0002
        }

        public Byte ReturnCode { get; set; }

        public Byte VersionHigh { get; set; }

        public Byte VersionLow { get; set; }

        public PayloadFlags Flags { get; set; }

        public Int32 Width { get; set; }

        public Int32 Height { get; set; }

        public Int32 Rotation { get; set; }

        public Int32 OSType { get; set; }

        public String DeviceModel { get; set; }

        public String Keys { get; set; }

        public Int64 RemoteControlPermissions { get; set; }

        public WebInitRCSessionMessageResponse()
            : base(WebInitRCSessionMessageRequest.InitSessionMessageId)
        {
        }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            writer.Write(ReturnCode);
            writer.Write(VersionHigh);
            writer.Write(VersionLow);
            writer.Write((int)Flags);

            // Only a zero return code carries screen, model and OS data. With Flags 3 the order is
            // width, height, rotation, model string, then OS type; with a nonzero code only the
            // header, the flags and the permissions are written.
            if (ReturnCode == 0)
            {
                if (Flags.HasFlag(PayloadFlags.PayloadFlagsScreenInfo))
                {
                    writer.Write(Width);
                    writer.Write(Height);
                    writer.Write(Rotation);
                }

                if (Flags.HasFlag(PayloadFlags.PayloadFlagsModelInfo))
                {
                    writer.WriteDratavoString(DeviceModel);
                }

                writer.Write(OSType);
            }
            // Permissions are written on every path, after any payload sections.
            writer.Write(RemoteControlPermissions);
        }
    }
}

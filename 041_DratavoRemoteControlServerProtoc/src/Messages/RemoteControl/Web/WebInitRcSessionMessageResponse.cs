using System;
using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.RemoteControl;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl.Web
{
    /// <summary>
    /// Reply to the web session start. The fields present on the wire depend on ReturnCode and
    /// Flags.
    /// </summary>
    public class WebInitRcSessionMessageResponse : WebMessage
    {
        /// <summary>
        /// Helper flags enumeration for certain types of payload
        /// </summary>
        [Flags]
        public enum PayloadFlags
        {
            /// <summary>
            /// These bit values match the PKK_SCREEN_INFO and PKK_MODEL_INFO codes, 1 and 2.
            /// </summary>
            PayloadFlagsScreenInfo = (1 << 0),
            PayloadFlagsModelInfo = (1 << 1)
        }

        public WebInitRcSessionMessageResponse()
            : base(WebInitRcSessionMessageRequest.InitSessionMessageId) { }

        /// <summary>
        /// Return code
        /// </summary>
        public byte ReturnCode { get; set; }

        /// <summary>
        /// Agent version high
        /// </summary>
        public byte VersionHigh { get; set; }

        /// <summary>
        /// Agent version low
        /// </summary>
        public byte VersionLow { get; set; }

        /// <summary>
        /// Payload length flags
        /// </summary>
        public PayloadFlags Flags { get; set; }

        // Additional info
        /// <summary>
        /// Device screen width
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        ///Device screen height
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Device screen rotation
        /// </summary>
        public int Rotation { get; set; }

        /// <summary>
        /// Device model
        /// </summary>
        public string DeviceModel { get; set; }

        /// <summary>
        /// Device OS
        /// </summary>
        public int OsType { get; set; }

        /// <summary>
        /// Allowed permissions
        /// </summary>
        public string Keys { get; set; }

        /// <summary>
        /// Remote Control permissions
        /// </summary>
        public long RemoteControlPermissions { get; set; }

        /// <summary>
        /// Serializes payload from internal fields to writer
        /// </summary>
        /// <param name="writer">writer to serialize data into</param>
        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.Write(ReturnCode);
            writer.Write(VersionHigh);
            writer.Write(VersionLow);
            // Flags are always written as a 32-bit integer, even when the optional blocks are
            // skipped.
            writer.Write((int)Flags);
            // Screen, model and OS data are sent only on success. On failure, the version and
            // flags are followed directly by the permissions.
            if (ReturnCode == 0)
            {
                if (Flags.HasFlag(PayloadFlags.PayloadFlagsScreenInfo))
                {
                    // Three 32-bit integers: width, height, rotation.
                    writer.Write(Width);
                    writer.Write(Height);
                    writer.Write(Rotation);
                }

                if (Flags.HasFlag(PayloadFlags.PayloadFlagsModelInfo))
                {
                    writer.WriteDratavoString(DeviceModel);
                }

                writer.Write(OsType);
            }

            // Permissions are written in every case, as a 64-bit value ending the payload.
            writer.Write(RemoteControlPermissions);
        }
    }
}

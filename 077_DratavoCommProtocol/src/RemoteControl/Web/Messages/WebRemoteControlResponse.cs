/*
 * The reply to a web session init request, built from the device's InitResponse through
 * ConvertFrom and written as its payload. The return code, two version bytes and the flags word
 * come first. Screen size and rotation, device model and OS type are present only when ReturnCode
 * is Okay, and the first two only when their flag bits are set. Permissions and Keys always close
 * the payload, so a rejected reply still carries them. SerializePayload and DeserializePayload
 * must keep the same order.
 */
using System;

namespace Dratavo.Comm.Protocol.RemoteControl.Web.Messages
{
    internal sealed class WebRemoteControlResponse : WebRemoteControlMessage
    {
        /// <summary>
        /// Error codes are kept as one byte on the wire; values not listed still round-trip as
        /// their raw byte.
        /// </summary>
        public enum InitErrorCode : byte
        {
            Okay               = 0x00,  // no error
            VerError           = 0x03,  // version error
            LogOnRejected      = 0x06,   // user logon rejected - remote control denied
            AlreadyConnected   = 0x0A   // device already connected to a user
        }

        /// <summary>
        /// Declares which optional blocks follow the flags word, which is written as an int.
        /// </summary>
        [Flags]
        public enum PayloadFlags
        {
            PayloadFlagsScreenInfo   = 0x0001,
            PayloadFlagsModelInfo    = 0x0002,
        }

        public InitErrorCode ReturnCode { get; set; }
        /// <summary>
        /// Set only by ConvertFrom and not carried in the payload.
        /// </summary>
        public byte DecryptCode { get; private set; }
        public byte VersionHigh { get; set; }
        public byte VersionLow { get; set; }
        public PayloadFlags Flags { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int Rotation { get; set; }
        public int OsType { get; set; }
        public string DeviceModel { get; set; }
        public string Keys { get; set; }
        public long RemoteControlPermissions { get; set; }

        public void ConvertFrom(InitResponse response)
        {
            // The InitResponse return code is cast directly, so its numeric values must match
            // InitErrorCode.
            ReturnCode = (InitErrorCode)response.ReturnCode;
            VersionHigh = response.VerHi;
            VersionLow = response.VerLo;
            DecryptCode = response.DecryptionCode;
            AttachedSysInfo info = response.SysInfo;
            // Without system info, no flags are added and the screen, model and OS fields keep
            // their current values.
            if (info != null)
            {
                // Bits are OR-ed into Flags and never cleared here, so bits that are already set
                // stay set.
                if (info.Flags.HasFlag(PkkFlags.PkkScreenInfo))
                {
                    Flags |= PayloadFlags.PayloadFlagsScreenInfo;
                    Width = info.ScreenWidth;
                    Height = info.ScreenHeight;
                    Rotation = info.ScreenOrientation;
                }
                if (info.Flags.HasFlag(PkkFlags.PkkModelInfo))
                {
                    Flags |= PayloadFlags.PayloadFlagsModelInfo;
                    DeviceModel = info.DeviceModel;
                }
                // OsType is copied whenever system info exists, regardless of its flags.
                OsType = info.OsType;
            }
        }

        protected override void SerializePayload()
        {
            using(DratavoStreamWriter writer = GetPayloadWriter())
            {
                writer.Write((byte)ReturnCode);
                writer.Write(VersionHigh);
                writer.Write(VersionLow);

                writer.Write((int)Flags);
                
                // A reply that is not Okay writes no screen, model or OS data even if flag bits
                // are set; for example, LogOnRejected with Flags 0x0003 writes the flags and then
                // goes straight to the permissions.
                if (ReturnCode == InitErrorCode.Okay)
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
                    writer.Write(OsType);
                }
                writer.Write(RemoteControlPermissions);
                writer.Write(Keys);
            }
        }

        protected override void DeserializePayload()
        {
            using (DratavoStreamReader reader = GetPayloadReader())
            {
                ReturnCode = (InitErrorCode) reader.ReadByte();

                VersionHigh = reader.ReadByte();
                VersionLow = reader.ReadByte();

                Flags = (PayloadFlags)reader.ReadInt32();
                if (ReturnCode == InitErrorCode.Okay)
                {
                    if (Flags.HasFlag(PayloadFlags.PayloadFlagsScreenInfo))
                    {
                        Width = reader.ReadInt32();
                        Height = reader.ReadInt32();
                        Rotation = reader.ReadInt32();
                    }

                    if (Flags.HasFlag(PayloadFlags.PayloadFlagsModelInfo))
                    {
                        DeviceModel = reader.ReadDratavoString();
                    }

                    OsType = reader.ReadInt32();
                }

                RemoteControlPermissions = reader.ReadInt64();
                Keys = reader.ReadDratavoString();
            }
        }
    }
}

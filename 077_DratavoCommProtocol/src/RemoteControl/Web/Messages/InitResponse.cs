/*
 * Reads an init response from a DratavoStreamReader into read-only fields. It reads a fixed header
 * of size, return code, version bytes, decryption code and flags, then an optional string and an
 * optional attached sys info block, each read only when enough bytes remain.
 */
using Dratavo.Comm.Protocol.RemoteControl.Web.Messages;
using System;

namespace Dratavo.Comm.Protocol.RemoteControl.Web.Messages
{
    public sealed class InitResponse
    {
        public ushort Size { get; private set; }
        public byte ReturnCode { get; private set; }
        public byte VerLo { get; private set; }
        public byte DecryptionCode { get; private set; }
        public byte VerHi { get; private set; }
        public byte Flags { get; private set; }
        public string ExtraData { get; private set; }

        /// <summary>
        /// Get the Sys Info attached to this message
        /// </summary>
        public AttachedSysInfo SysInfo { get; set; }

        public void Deserialize(DratavoStreamReader reader)
        {
            Size = reader.ReadUInt16();
            ReturnCode = reader.ReadByte();
            VerLo = reader.ReadByte();
            // One byte between VerLo and DecryptionCode is read and discarded to keep the
            // following fields in step.
            reader.ReadByte();
            DecryptionCode = reader.ReadByte();
            VerHi = reader.ReadByte();
            Flags = reader.ReadByte();

            // Both version bytes come in bitwise inverted, so a read value of 0xFE becomes 0x01.
            VerHi = (byte)~VerHi;
            VerLo = (byte)~VerLo;

            // The optional tail is read only when more than four bytes remain; otherwise ExtraData
            // and SysInfo keep any earlier values.
            if (reader.BaseStream.Position + 4 < reader.BaseStream.Length)
            {
                ExtraData = reader.ReadDratavoString();

                SysInfo = null; //clear if a previous one was deserialized
                if (reader.BaseStream.Position + 4 < reader.BaseStream.Length)
                {
                    SysInfo = new AttachedSysInfo();
                    SysInfo.Deserialize(reader);
                }
            }
        }
    }
}

/*
 * Read-only holder for device skin layout values received with video setup. The values are set
 * only by Deserialize.
 */
using System;
using Dratavo.Comm.Protocol;


namespace Dratavo.RemoteControl.Server.Protocol.Messages.ValraNix
{
    public class VideoRecordingSkinData
    {
        public uint Top { get; private set; }

        public uint Bottom { get; private set; }

        public uint Left { get; private set; }

        public uint Right { get; private set; }

        public uint ImageWidth { get; private set; }

        public uint ImageHeight { get; private set; }

        public byte Rotation { get; private set; }

        public string DeviceSkinName { get; private set; }

        public int AutoRotate { get; private set; }

        public bool MismatchedSkin { get; private set; }

        public void Deserialize(DratavoStreamReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            // The wire order differs from the property declaration order: name, then top, left,
            // bottom, right, then width, height, a rotation byte, a boolean and an Int32. Any
            // change must match the sender exactly, since no field is tagged or length-checked.
            DeviceSkinName = reader.ReadDratavoString();
            Top = reader.ReadUInt32();
            Left = reader.ReadUInt32();
            Bottom = reader.ReadUInt32();
            Right = reader.ReadUInt32();
            ImageWidth = reader.ReadUInt32();
            ImageHeight = reader.ReadUInt32();
            Rotation = reader.ReadByte();
            MismatchedSkin = reader.ReadBoolean();
            AutoRotate = reader.ReadInt32();
        }
    }
}

using Dratavo.Comm.Protocol.RemoteControl.Web.Messages;

namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Device information a device attaches to its remote control replies: a flags word (int32)
    /// telling which parts follow, then the screen size and orientation (three int32) with
    /// <see cref="PkkFlags.PkkScreenInfo"/>, the device model (string) with
    /// <see cref="PkkFlags.PkkModelInfo"/> and the OS type (int32) with
    /// <see cref="PkkFlags.PkkSysInfo"/>.
    /// </summary>
    public sealed class AttachedSysInfo
    {
        public PkkFlags Flags { get; set; }
        public int ScreenWidth { get; set; }
        public int ScreenHeight { get; set; }
        public int ScreenOrientation { get; set; }
        public string DeviceModel { get; set; }
        public int OsType { get; set; }

        public void Deserialize(DratavoStreamReader reader)
        {
            Flags = (PkkFlags)reader.ReadInt32();
            if (Flags.HasFlag(PkkFlags.PkkScreenInfo))
            {
                ScreenWidth = reader.ReadInt32();
                ScreenHeight = reader.ReadInt32();
                ScreenOrientation = reader.ReadInt32();
            }
            if (Flags.HasFlag(PkkFlags.PkkModelInfo))
            {
                DeviceModel = reader.ReadDratavoString();
            }
            if (Flags.HasFlag(PkkFlags.PkkSysInfo))
            {
                OsType = reader.ReadInt32();
            }
        }
    }
}

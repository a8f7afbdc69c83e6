/*
 * Carries a client's IP, port, host name and user name, and writes or reads them as one
 * fixed-order record. Deserialize reads fields in exactly the order Serialize writes them, so any
 * field that is added or moved must change in both methods together.
 */
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes
{
    public sealed class ClientConnectionInfo
    {
        #region Properties

        public string IP;

        public uint Port;

        public string HostName;

        public string UserName;

        #endregion

        #region Methods

        public void Serialize(DratavoStreamWriter writer)
        {
            writer.WriteDratavoString(IP);
            writer.Write(Port);
            writer.WriteDratavoString(HostName);
            writer.WriteDratavoString(UserName);
        }

        public void Deserialize(DratavoStreamReader reader)
        {
            IP = reader.ReadDratavoString();
            Port = reader.ReadUInt32();
            HostName = reader.ReadDratavoString();
            UserName = reader.ReadDratavoString();
        }

        #endregion
    }
}

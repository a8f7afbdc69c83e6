/*
 * Server administration message made of a command code plus, for some commands, a uint and a byte
 * blob. Serialization writes the command as an int, then Value alone for UpdateUserCount,
 * RegisterManager and RegisterManagementService, Value followed by Data for SendTestEmail, and
 * nothing more for any other command. Deserialization repeats exactly the same branches, so the
 * two methods must change together whenever a command gains or loses fields.
 */
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
    public class ServerAdminMsg : Message
    {
        /// <summary>
        /// Implicit values from 0 (Unknown) to 20 (GetConnectionBalanceStatus) are sent as ints, so
        /// inserting a member shifts every later code on the wire.
        /// </summary>
        public enum ServerAdminType
        {
            Unknown,
            RegisterManager,
            UnregisterManager,
            GetOnlineDeviceList,
            EnableServer,
            DisableServer,
            ShutdownServer,
            DeleteServer,
            UpdateRegistrationInfo,
            GetServerStatus,
            GlobalSettingsChanged,
            ServerSettingsChanged,
            CheckDeviceStatus,
            RegisterManagementService,
            UpdateUserCount,
            CheckForUpdate,
            UpdateLicenseInfo,
            MaintainLog,
            MaintainAlert,
            SendTestEmail,
            GetConnectionBalanceStatus
        }

        /// <summary>
        /// The header type is MessageType.ServerAdmin (40).
        /// </summary>
        public ServerAdminMsg() : base((int)MessageType.ServerAdmin) { }

        [MessageLog]
        public ServerAdminType Command { get; set; }

        public uint Value { get; set; }

        public byte[] Data { get; set; }

        /// <summary>
        /// This override resets only Data after the base reset; Command and Value are not touched
        /// here.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            Data = null;
        }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.Write((int)Command);

            // For example, UpdateUserCount with Value 5 writes the int 14 and then the uint 5.
            if (Command == ServerAdminType.UpdateUserCount ||
                Command == ServerAdminType.RegisterManager ||
                Command == ServerAdminType.RegisterManagementService)
            {
                writer.Write(Value);
            }
            else if (Command == ServerAdminType.SendTestEmail)
            {
                writer.Write(Value);
                // SendTestEmail (19) is the only command whose payload carries Data.
                writer.WriteBlob(Data);
            }
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            // For commands outside the two branches, Value and Data are not assigned, so a reused
            // instance keeps its earlier values.
            Command = (ServerAdminType)reader.ReadInt32();
            if (Command == ServerAdminType.UpdateUserCount ||
                Command == ServerAdminType.RegisterManager ||
                Command == ServerAdminType.RegisterManagementService)
            {
                Value = reader.ReadUInt32();
            }
            else if (Command == ServerAdminType.SendTestEmail)
            {
                Value = reader.ReadUInt32();
                Data = reader.ReadBlob();
            }
        }
    }

}

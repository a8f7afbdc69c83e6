/*
 * Carries an OS image management command or status code with a token string and a key/value
 * ExtraInfo block. Clear resets all three. The payload is written and read in the same order: the
 * command as a 32-bit int, then the token, then ExtraInfo.
 */
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
    public class OsManagementMsg : Message
    {
        public enum OsManagementMsgType
        {
            Unknown,
            CaptureOsImageCommand,
            DeployOsImageCommand,
            TestOsImageRepoConnectivityCommand,
            CaptureOsImageStatus,
            DeployOsImageStatus,
            TestOsImageRepoConnectivityStatus,
            OsImagePostDeploymentShutdownCommand,
            OsImagePostDeploymentShutdownStatus
        }

        public OsManagementMsg() : base(39)
        { }

        [MessageLog]
        public OsManagementMsgType Command { get; set; }
        public string Token { get; set; }
        public DratavoKeyString ExtraInfo { get; set; }

        public override void Clear()
        {
            base.Clear();

            Command = OsManagementMsgType.Unknown;
            Token = null;
            ExtraInfo = null;
        }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            // The enum travels as its numeric value, so reordering or inserting members in
            // OsManagementMsgType changes what the peer decodes.
            writer.Write((int)Command);
            writer.Write(Token);
            writer.Write(ExtraInfo);
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            Command = (OsManagementMsgType)reader.ReadInt32();
            Token = reader.ReadDratavoString();
            ExtraInfo = reader.ReadKeyString();
        }
    }
}

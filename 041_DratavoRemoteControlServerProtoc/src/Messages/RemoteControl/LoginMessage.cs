using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.RemoteControl;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl
{
    /// <summary>
    /// Login reply. It is one return-code byte, followed by system info only on success.
    /// </summary>
    public class LoginMessage : RemoteControlMessage
    {
        public LoginMessage()
            : base(MessageType.PC_LOGIN) { }

        /// <summary>
        /// Login response status code (PCR_CODE)
        /// </summary>
        public byte ReturnCode { get; set; }

        /// <summary>
        /// Additional system information about client
        /// </summary>
        public AttachedSysInfo SysInfo { get; private set; }

        /// <summary>
        /// De-serializes payload from reader to internal fields
        /// </summary>
        /// <param name="reader">reader to deserialize data from</param>
        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            ReturnCode = reader.ReadByte();

            // On any code other than PCR_OK, the rest of the payload is ignored and SysInfo keeps
            // its previous value.
            if (ReturnCode == (byte)PCR_CODE.PCR_OK)
            {
                SysInfo = null;
                // System info is read only if more than four bytes remain after the code. For
                // example, with a length of 10 at position 1, 1 + 4 < 10, so it is read.
                if (reader.BaseStream.Position + (sizeof(uint)) < reader.BaseStream.Length)
                {
                    SysInfo = new AttachedSysInfo();
                    SysInfo.Deserialize(reader);
                }
            }
        }
    }
}

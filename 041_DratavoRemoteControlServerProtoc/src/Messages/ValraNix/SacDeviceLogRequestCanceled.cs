using Dratavo.Comm.Protocol;


namespace Dratavo.RemoteControl.Server.Protocol.Messages.ValraNix
{
    /// <summary>
    ///     Indicates that the audit is aborted.
    /// </summary>
    public class SacDeviceLogRequestCanceled : ValraNixMessage
    {
        /// <summary>
        /// This message has no payload; only its type identifies it.
        /// </summary>
        public SacDeviceLogRequestCanceled()
            : base(SACmd.SacDeviceLogRequestCanceled)
        {
        }
    }
}

namespace Dratavo.Connect.ManagementServer.Services.Database
{
    /// <summary>
    /// This is lookup result from DB
    /// </summary>
    public class ProtocolLookup
    {
        /// <summary>
        /// Fields are internal, so only code in this assembly can fill or read them.
        /// </summary>
        internal int protocolAdapterId;
        internal int protocolInstanceId;
        internal string protocolInstanceAddress;
    }
}

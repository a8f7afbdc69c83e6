namespace Dratavo.IoT.ManagementServer.WebEntities.ProtocolEntities
{
    /// <summary>
    /// Define the protocol connection status
    /// </summary>
    public enum ProtocolStatus
    {
        /// <summary>
        /// The broker is not connected to the protocol service
        /// </summary>
        Disconnected,

        /// <summary>
        /// The broker is connected to the protocol service
        /// </summary>
        Connected,

        /// <summary>
        /// The broker is connected to the protocol service, and it is initialized
        /// </summary>
        Initialized
    }
}

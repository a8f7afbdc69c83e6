namespace Dratavo.Comm
{
    /// <summary>
    /// Connection type
    /// </summary>
    public enum ConnectionType
    {
        /// <summary>
        /// TCP or derived types
        /// </summary>
        Tcp,
        /// <summary>
        /// Udp or derived types
        /// </summary>
        Udp,
        /// <summary>
        /// WebSocket or derived types
        /// </summary>
        WebSocket
    }
}

namespace Dratavo.IoT.Protocols.Utilities.PACommon.Connections
{

    /// <summary>
    /// Specifies connection data (protocol and ID).
    /// </summary>
    public class ConnectionInfo : IConnectionInfo
    {
        /// <summary>
        /// Identifier is used when port == -1.
        /// </summary>
        public const string DefaultConnectionId = "?:-1";

        /// <summary>
        /// Identifier for connection object.
        /// </summary>
        public string ConnectionId { get; private set; } = DefaultConnectionId;

        /// <summary>
        /// Ip address of client connected to our TCP endpoint.
        /// </summary>
        public string ServerAddr { get; private set; } = "?";

        /// <summary>
        /// Port number of client connected to our TCP endpoint.
        /// </summary>
        public int ServerPort { get; private set; } = -1;

        /// <summary>
        /// Default instance of connection info instance.
        /// </summary>
        public static ConnectionInfo Default { get; } = new ConnectionInfo();
    }

}

namespace Dratavo.Connect.Protocols.Utilities.PACommon.Connections
{
    /// <summary>
    /// Owns the endpoint connections and passes incoming messages to the IConnectionsMessageHandler
    /// it is given.
    /// </summary>
    public interface IConnectionsHandler
    {
        /// <summary>
        /// Update collection of endpoints. Treated to be a mission critical operation - will throw if fails.
        /// Returns new state of collection - true if changed, false either way
        /// </summary>
        /// <exception cref="Exception">Mission critical operation, will throw if fails</exception>
        bool UpdateConnectionsCollection(IEnumerable<ServerInfo> endpoints);
        /// <summary>
        /// The JSON text as received from the given connection.
        /// </summary>
        Task ProcessMessageAsync(IConnectionInfo connection, string json);

        void Init();
        void Start();
        void Close();

        /// <summary>
        /// This handler and IConnectionsMessageHandler each take the other through SetMsgHandler,
        /// so both sides must be wired.
        /// </summary>
        void SetMsgHandler(IConnectionsMessageHandler handler);
    }
}

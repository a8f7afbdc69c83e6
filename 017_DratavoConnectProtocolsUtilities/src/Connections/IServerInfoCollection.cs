namespace Dratavo.Connect.Protocols.Utilities.PACommon.Connections
{
    /// <summary>
    /// Set of server endpoints that raises events when its membership or its boss changes.
    /// </summary>
    public interface IServerInfoCollection
    {
        /// <summary>
        /// A human-readable collection name, for logging
        /// </summary>
        string FriendlyName { get; }

        /// <summary>
        /// this event will only be emitted if the leader really changed, when online peers added/removed
        /// </summary>
        event Action<ServerInfo> BossChanged;

        /// <summary>
        /// These event eill be emitted simply when non-empty updates to current list have been applied
        /// </summary>
        event Action<IEnumerable<ServerInfo>, IEnumerable<ServerInfo>> ServersListUpdated;

        /// <summary>
        /// Used while the collection is first built from configuration.
        /// </summary>
        void AddEndpoint(ServerInfo endpoint);
        IEnumerable<ServerInfo> Endpoints { get; }
        /// <summary>
        /// Applies a whole new endpoint list. ServersListUpdated fires only when the change is
        /// non-empty.
        /// </summary>
        bool UpdateCollection(IEnumerable<ServerInfo> endpoints);
    }
}

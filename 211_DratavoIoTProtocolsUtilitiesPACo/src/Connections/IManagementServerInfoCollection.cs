using System.Collections.Generic;

namespace Dratavo.IoT.Protocols.Utilities.PACommon.Connections
{
    /// <summary>
    /// Priority-ordered set of management server endpoints that raises events on leader changes and
    /// list updates.
    /// </summary>
    public interface IManagementServerInfoCollection
    {
        /// <summary>
        ///     Gets the collection of endpoints in priority order.
        /// </summary>
        IEnumerable<ManagementServerInfo> Endpoints { get; }

        /// <summary>
        ///     Notify when this server instance has been elected as boss.
        /// </summary>
        event System.Action<ManagementServerInfo> BossChanged;

        /// <summary>
        ///     Notify when Management server servers list has been updated.
        /// </summary>
        event System.Action<IEnumerable<ManagementServerInfo>, IEnumerable<ManagementServerInfo>> ManagementServersListUpdated;
        /// <summary>
        /// Adds a single endpoint to the collection; the interface alone does not fix its priority
        /// position or how duplicates are handled.
        /// </summary>
        void AddEndpoint(ManagementServerInfo endpoint);

        /// <summary>
        ///     Updates Management Server collection.
        /// </summary>
        /// <returns>True to indicator the collection has updated.</returns>
        bool UpdateCollection(IEnumerable<ManagementServerInfo> endpoints);
        /// <summary>
        /// Redeclared so every implementation is expected to give a readable form of the endpoint
        /// list.
        /// </summary>
        string ToString();
    }
}

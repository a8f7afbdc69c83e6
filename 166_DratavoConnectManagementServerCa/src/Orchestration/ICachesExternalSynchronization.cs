using System;

namespace Dratavo.Connect.ManagementServer.Cache.Orchestration
{
    /// <summary>
    /// Provides events for subsystems to respond to cache synchronization lifecycle events.
    /// Long running tasks should run without holding any locks. For instance, they could retrieve items that are safely locked by us first before entering the looping calculations
    /// </summary>
    public interface ICachesExternalSynchronization<TItem>
    {
        /// <summary>
        /// Raised after back buffers are synced to the database. Args contain the dirty DeviceId/UserId sets.
        /// </summary>
        event OnAfterSyncToDbDelegate<TItem> OnBackBuffersSynced;

        /// <summary>
        /// Raised after the front buffers are switched with back buffers.
        /// </summary>
        event Action OnBackBuffersSwitched;
    }
}

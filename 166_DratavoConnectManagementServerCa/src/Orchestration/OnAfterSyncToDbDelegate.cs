using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.Cache.Orchestration
{
    /// <summary>
    /// Notification delegate invoked after back buffers are synced to the database.
    /// The devices and users that were changed in the current cycle are given.
    /// </summary>
    public delegate void OnAfterSyncToDbDelegate<TItem>(IEnumerable<TItem> deviceIds, IEnumerable<TItem> userIds);
}

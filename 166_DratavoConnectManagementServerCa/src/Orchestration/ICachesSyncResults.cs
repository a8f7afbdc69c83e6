using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.Cache.Orchestration
{
    /// <summary>
    /// Provides access to the accumulated dirty results from a sync cycle.
    /// Passed to flush handlers so they can query which items were changed without holding references to the orchestrator.
    /// </summary>
    public interface ICachesSyncResults<TItem>
    {
        /// <summary>
        /// Returns the HashSet containing the accumulated results for the given tag.
        /// </summary>
        HashSet<TItem> GetResultHashSet(CacheContentTagId tagId);
    }
}

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Cache.Orchestration
{
    /// <summary>
    /// Orchestration role for the ICacheManager subsystem.
    /// Adds cache owner registration on top of the base external synchronization contract.
    /// </summary>
    public interface ICachesSyncOrchestrator<TItem> : ICachesExternalSynchronization<TItem>
    {
        /// <summary>
        /// Registers a cache owner with lock and switch delegates.
        /// </summary>
        void RegisterCachesOwner(
            string id,
            Func<ICachesSyncResults<TItem>, Task> flushBackBufferHandler,
            Func<IEnumerable<ICacheLockRef>> lockHandler,
            Action switchHandler);
    }
}

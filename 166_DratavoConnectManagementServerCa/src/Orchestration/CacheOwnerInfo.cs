/*
 * Groups a string Id with three caller-supplied delegates: an async sync callback, a
 * lock-reference provider and a switch action.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Cache.Orchestration;

internal record CacheOwnerInfo<TItem>(
    string Id,
    Func<ICachesSyncResults<TItem>, Task> SyncBackBuffersAsync,
    Func<IEnumerable<ICacheLockRef>> LockHandler,
    Action SwitchHandler);

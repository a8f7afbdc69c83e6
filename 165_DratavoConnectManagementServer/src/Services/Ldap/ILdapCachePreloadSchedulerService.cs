namespace Dratavo.Connect.ManagementServer.Services.Ldap;

/// <summary>
/// The ConnectionLdapCompletePreload job is part of the LDAP Group cache
/// </summary>
public interface ILdapCachePreloadSchedulerService : IAsyncSchedulerService, IAsyncDisposable
{
    /// <summary>
    /// Runs the cache preload job now instead of waiting for its schedule.
    /// </summary>
    void TriggerJob();
}

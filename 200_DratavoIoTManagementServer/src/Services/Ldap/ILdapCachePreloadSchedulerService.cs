/*
 * Async-disposable scheduler service whose job can also be started on demand through TriggerJob.
 */
namespace Dratavo.IoT.ManagementServer.Services.Ldap;

public interface ILdapCachePreloadSchedulerService : IAsyncSchedulerService, IAsyncDisposable
{
    void TriggerJob();
}

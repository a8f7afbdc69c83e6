/*
 * Contract for a synchronizer that accepts DbSynchronizerPack items through Add and runs
 * SyncLoopAsync, with Init and Dispose around its lifetime.
 */
namespace Dratavo.Connect.ManagementServer.Services.ActivityTracking
{
    public interface IActivityTrackingDbSynchronizer
    {
        void Add(DbSynchronizerPack pack);
        Task SyncLoopAsync();
        void Dispose();
        void Init();
    }
}

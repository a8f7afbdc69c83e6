/*
 * Collects database synchronizer packs and runs an async sync loop; it also has Init and Dispose.
 */
using System.Threading.Tasks;

namespace Dratavo.IoT.ManagementServer.Services.ActivityTracking
{
    public interface IActivityTrackingDbSynchronizer
    {
        void Add(DbSynchronizerPack pack);

        Task SyncLoopAsync();

        void Dispose();

        void Init();
    }
}

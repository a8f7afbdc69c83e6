/*
 * Lets an orchestrator lock a cache's buffer and switch its buffers.
 */
namespace Dratavo.Connect.ManagementServer.Cache.Orchestration
{
    public interface IOrchestratorDrivenCache
    {
        CacheLockRef LockBuffer();
        void SwitchBufferThreadNotSafe();
    }
}

namespace Dratavo.Connect.ManagementServer.Cache.Orchestration;

/// <summary>
/// A cache owner whose buffers the sync orchestrator locks, switches and flushes
/// (see <see cref="OrchestratorDrivenCachesManager{TItem}"/>).
/// </summary>
public interface IOrchestratorDrivenCachesManager<TItem>
{
}

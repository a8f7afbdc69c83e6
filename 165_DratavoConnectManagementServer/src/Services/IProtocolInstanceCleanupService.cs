/*
 * Disposable contract for running protocol instance cleanup, resetting its timer and marking
 * instances orphaned or not.
 */
namespace Dratavo.Connect.ManagementServer.Services;

public interface IProtocolInstanceCleanupService : IDisposable
{
    void Run();

    void ResetTimer();

    void EvaluateAndSetIfProtocolInstanceIsOrphaned(int oldProtocolInstanceId, int newProtocolInstanceId);

    void SetProtocolInstanceNotOrphaned(string protocolInternalId, int? protocolInstanceId);
}

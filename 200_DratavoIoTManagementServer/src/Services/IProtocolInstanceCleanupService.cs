namespace Dratavo.IoT.ManagementServer.Services;

/// <summary>
/// Default protocol instance cleanup service for cleaning stale PIs which no longer have devices on a protocol.
/// </summary>
/// <remarks>
/// A protocol instance may lose his siblings when devices switch PIs. (i.e. modbus 0x0A => MODBUS TCP 10.0.1.1) to (Bacnet/IP 0x0A => MODBUS TCP . 10.0.1.1)
/// Every 24 hours performs a cleanup of PI siblings that are no longer associated with any device.
/// </remarks>
public interface IProtocolInstanceCleanupService : IDisposable
{
    /// <summary>
    /// Cleans protocol instance siblings if orphaned.
    /// </summary>
    void Run();

    /// <summary>
    /// Reset cleanup timer schedule.
    /// </summary>
    void ResetTimer();

    /// <summary>
    /// When a device protocol changing PI, we examine the old PI to see if it's orphaned(no more devices) or not.
    /// We also track if the new PI is orphaned or not, this is useful when moving multiple protocol instances off protocol
    /// (i.e. 100 devices switching from Modbus TCP 10.0.0.1.1 => 10.0.0.2) of silbling PIs (i.e. 10.0.1.1 => 10.0.9.1)
    /// this way we know only to cleanup PIs that are NOT orphaned when the cleaning takes place.
    /// </summary>
    void EvaluateAndSetIfProtocolInstanceIsOrphaned(int oldProtocolInstanceId, int newProtocolInstanceId);

    /// <summary>
    /// When examining PI orphaning, we cannot guarentee the order of instance and devices changing.
    /// It is possible that the device with new PI is changed, examined and marked orphaned before it's old siblings
    /// and depending on the succession two siblings can be both marked orphaned. So whenever a PI becomes "not oprhaned" (has a device on it, we need to update it's status
    /// to preserve this state.
    /// </summary>
    void SetProtocolInstanceNotOrphaned(string protocolInternalId, int? protocolInstanceId);
}

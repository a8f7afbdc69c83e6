namespace Dratavo.IoT.Protocols.Stacks.Base.Statistics;

/// <summary>
/// Service that records statistics on PICs.
/// </summary>
public interface IPicTelemetryService
{
    /// <summary>
    /// Signals that a PIC job has been initiated.
    /// </summary>
    void SignalPicJobStarted();

    /// <summary>
    /// Signals that a PIC job processing cycle has been run.
    /// </summary>
    void SignalPicJobCycleRun();

    /// <summary>
    /// Signals that a PIC job processing cycle has been skipped.
    /// </summary>
    void SignalPicJobCycleSkipped();

    /// <summary>
    /// Signals that a PIC job processing cycle has errored.
    /// </summary>
    void SignalPicJobFailure();

    /// <summary>
    /// Signals that a PIC hueristic triggered the agent to scan the network for devices.
    /// </summary>
    void SignalPicJobSearchTriggered();

    /// <summary>
    /// Signals that a PIC hueristic triggered the agent to perform a full device discovery.
    /// </summary>
    void SignalPicJobDiscoveryTriggered();
}

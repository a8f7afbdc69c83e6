namespace Dratavo.Connect.Protocols.Stacks.Base.Statistics;

/// <summary>
/// Signals for background PIC job activity. IStatisticsService extends this interface, so every
/// statistics implementation must also provide these.
/// </summary>
public interface IPicTelemetryService
{
    /// <summary>
    /// Signals that a PIC job has started.
    /// </summary>
    void SignalPicJobStarted();

    /// <summary>
    /// Signals that a PIC job cycle ran.
    /// </summary>
    void SignalPicJobCycleRun();

    /// <summary>
    /// Signals that a PIC job cycle was skipped.
    /// </summary>
    void SignalPicJobCycleSkipped();

    /// <summary>
    /// Signals that a PIC job cycle encountered a failure.
    /// </summary>
    void SignalPicJobFailure();

    /// <summary>
    /// Signals that a PIC job search was triggered.
    /// </summary>
    void SignalPicJobSearchTriggered();

    /// <summary>
    /// Signals that a PIC job discovery was triggered.
    /// </summary>
    void SignalPicJobDiscoveryTriggered();
}

using System;

namespace Dratavo.Connect.Telemetry;

public static class CommonMetricsHelper
{
    /// <summary>
    /// Both delegates stay null until Initialize runs, so calls before then do nothing.
    /// </summary>
    private static Action<CommonMetrics, long> IncrementAction;
    private static Func<CommonMetrics, bool, ITelemetryStopwatch> GetStopWatchAction;

    /// <summary>
    /// Initialization is required in all the components for CommonMetrics to work
    /// </summary>
    public static void Initialize(
        Action<CommonMetrics, long> incrementAction,
        Func<CommonMetrics, bool, ITelemetryStopwatch> getStopWatchAction)
    {
        IncrementAction = incrementAction;
        GetStopWatchAction = getStopWatchAction;
    }

    /// <summary>
    /// Does nothing if Initialize was not called or the metric is unknown to the hub.
    /// </summary>
    public static void Increment(this CommonMetrics metricId) => IncrementAction?.Invoke(metricId, 1);

    /// <summary>
    /// Gets a stopwatch that behaves slightly differently based on the increment parameter.
    /// If increment is false, this method will create a stopwatch that keeps track of the total time spent in a given state
    /// For instance calling RabbitMqProcessingTime.StopWatch().GetBlockMonitor() will keep increasing the counter each time the block is exited
    /// If increment is true, this method will automatically increase the non-compound metric of RabbitMqProcessingTime and create a stopwatch for the delta
    /// For instance calling RabbitMqProcessingTime.StopWatch(increment: true).GetBlockMonitor() will keep increasing both RabbitMqProcessingTime and RabbitMqProcessingTimeDurationMs and record how long it is taking each time the block is exited
    /// </summary>
    public static ITelemetryStopwatch StopWatch(
        this CommonMetrics metricId,
        bool increment = false) => GetStopWatchAction?.Invoke(metricId, increment);

}

/*
 * Publishes connection and traffic metrics for simulated TCP devices through the telemetry hub
 * base class. OnActivate creates the eight trackers, and the On* methods increment event counters
 * as things happen. InitializeWithState keeps a shared state object whose connection and byte
 * totals are copied into gauges right away and then once a minute until cancellation. The trackers
 * stay null until OnActivate has run, so it must come before every other call.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.Simulators.Common;

public class TcpDevicesTeleHub : TelemetryHub
{
    private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    public static string HubId = "TcpSimulatorDevices";
    private static TimeSpan emitPeriod = TimeSpan.FromMinutes(1);
    private ICounterMetricTracker openedConnections;
    private ICounterMetricTracker closedConnections;
    private ICounterMetricTracker activeConnections;
    private ICounterMetricTracker requestsReceived;
    private ICounterMetricTracker responsesSent;
    private ICounterMetricTracker errorsCount;
    private ICounterMetricTracker totalBytesReceived;
    private ICounterMetricTracker totalBytesSent;

    private TcpSimulatorMetricsState _state;
    private Task emitPeriodicTask;

    public override string Id => HubId;

    protected override void OnActivate()
    {
        openedConnections = BuildSimpleCounterMetric("OpenedConnections", MetricsTypes.IncrementalCounter);
        closedConnections = BuildSimpleCounterMetric("ClosedConnections", MetricsTypes.IncrementalCounter);
        activeConnections = BuildSimpleCounterMetric("ActiveConnections", MetricsTypes.Gauge);
        requestsReceived = BuildSimpleCounterMetric("RequestsReceived", MetricsTypes.IncrementalCounter);
        responsesSent = BuildSimpleCounterMetric("ResponsesSent", MetricsTypes.IncrementalCounter);
        errorsCount = BuildSimpleCounterMetric("ErrorsCount", MetricsTypes.IncrementalCounter);
        totalBytesReceived = BuildSimpleCounterMetric("TotalBytesReceived", MetricsTypes.Gauge);
        totalBytesSent = BuildSimpleCounterMetric("TotalBytesSent", MetricsTypes.Gauge);
    }

    /// <summary>
    /// Calling this again replaces _state and starts a second loop. Both loops then read the new
    /// state.
    /// </summary>
    public void InitializeWithState(
        TcpSimulatorMetricsState state,
        CancellationToken emitCancellationToken)
    {
        _state = state;
        var timer = new PeriodicTimer(emitPeriod);
        
        // Emit current snapshot immediately rather than waiting for the first tick.
        EmitSnapshot();

        emitPeriodicTask = Task.Run(async () =>
        {
            try
            {
                // Each tick sets the gauges from the state. Cancelling the token ends the wait
                // with OperationCanceledException, which the first catch swallows. Any other
                // exception is logged and ends the loop for good; it is not restarted.
                while (await timer.WaitForNextTickAsync(emitCancellationToken).ConfigureAwait(false))
                {
                    EmitSnapshot();
                }
            }
            catch (OperationCanceledException) when (emitCancellationToken.IsCancellationRequested)
            {
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception while emitting snapshot");
            }
        });
    }

    /// <summary>
    /// The totals are set as gauges from the state's running values rather than incremented here,
    /// so each emission reports the current absolute figure.
    /// </summary>
    private void EmitSnapshot()
    {
        activeConnections.SetGauge(_state.ActiveConnectionsCount);
        totalBytesReceived.SetGauge(_state.TotalBytesReceived);
        totalBytesSent.SetGauge(_state.TotalBytesSent);
    }

    public void OnConnectionOpened()
    {
        openedConnections.Increment(null);
    }

    public void OnConnectionClosed()
    {
        closedConnections.Increment(null);
    }

    public void OnRequestReceived()
    {
        requestsReceived.Increment(null);
    }

    public void OnResponseSent()
    {
        responsesSent.Increment(null);
    }

    public void OnError()
    {
        errorsCount.Increment(null);
    }
}

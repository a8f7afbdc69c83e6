/*
 * Keeps process-wide registries of telemetry hubs keyed by hub Id. RegisterTelemetryHub creates
 * and activates a hub, then stores it in the metrics registry, and also in the traces registry
 * when the hub reports TracesSource. GetTelemetryHub looks hubs up by Id and checks their type,
 * but returns default until Configure has been called with active set to true. The registries and
 * flags are static, so every instance, including the shared Instance, sees the same hubs.
 */
using System.Collections.Concurrent;
using System;
using System.Linq;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Telemetry;

public class MetricsStaticService : ITelemetryService, ITelemetryHubRegistrator
{
    public static MetricsStaticService Instance { get; private set; } = new MetricsStaticService();

    private static ConcurrentDictionary<string, ITelemetryHub> metricsHubs = new();
    private static ConcurrentDictionary<string, ITelemetryHub> tracesHubs = new();


    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper<MetricsStaticService>();

    public static TelemetryLogLevel LogLevel { get; private set; }

    public static string[] MetricsHubNames => metricsHubs.Keys.ToArray();

    public static string[] TracesHubNames => tracesHubs.Keys.ToArray();

    public void RegisterTelemetryHub<T>() where T : TelemetryHub, new()
    {
        var hubToAdd = new T();
        // The hub is activated before it is added, so a lookup only finds hubs that have already
        // built their Meter and metrics.
        hubToAdd.Activate();

        // Registering a second hub with the same Id replaces the first one and disposes it, which
        // also disposes its Meter.
        metricsHubs.AddOrUpdate(hubToAdd.Id, hubToAdd, (id, previousHub) =>
        {
            previousHub?.Dispose();
            return hubToAdd;
        });

        if (hubToAdd.TracesSource)
        {
            tracesHubs.AddOrUpdate(hubToAdd.Id, hubToAdd, (id, previousHub) =>
            {
                previousHub?.Dispose();
                return hubToAdd;
            });
        }

        Log.Debug($"Hub is added: {hubToAdd.Id}");
    }

    private static bool Active = false;

    public static void Configure(bool active, TelemetryLogLevel logLevel)
    {
        LogLevel = logLevel;
        Active = active;
    }

    public T GetTelemetryHub<T>(string id) where T : ITelemetryHub
    {
        // Until Configure(true, ...) runs, every lookup yields default, so hub fields such as
        // CommonMetricsTeleHub.Instance stay null if their Initialize runs first.
        if (!Active)
        {
            return default;
        }

        try
        {
            if (!metricsHubs.TryGetValue(id, out var value))
            {
                Log.Error($"Telemetry {id} is not registered");
                return default;
            }

            // A hub requested under the right Id but with an unrelated type is logged and yields
            // default instead of throwing.
            if (value is not T)
            {
                Log.Error($"For Telemetry {id} was requested a wrong type. Requested type = {typeof(T).Name}");
                return default;
            }

            return (T)value;
        }
        catch (Exception e)
        {
            Log.Error($"Failed to request Telemetry {id}", e);
            return default;
        }
    }
}

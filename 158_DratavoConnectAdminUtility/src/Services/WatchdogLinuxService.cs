using System.Reflection;
using System.Runtime.Versioning;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Installer.Common.Services;

/// <summary>
/// Watchdog over systemd units, through systemctl (Systemd). A query entry ending in '%' matches
/// every unit whose name starts with the text before it; any other entry matches one unit by
/// exact name. systemd raises no events here, so the listener polls the watched units.
/// </summary>
[SupportedOSPlatform("linux")]
public class WatchdogLinuxService : IWatchdogService
{
    private static readonly Serilog.ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

    public event IWatchdogService.ServiceEventArgs? ServiceEvent;

    public TimeSpan PollInterval { get; set; } = TimeSpan.FromSeconds(2);

    private List<string> watchedServices = new();
    private readonly Dictionary<string, string> lastStatuses = new();
    private CancellationTokenSource? listenerCts;

    public async Task<List<ServiceDescription>> RegisterServicesAsync(List<string> serviceNamePatterns) =>
        (await GetServiceDescriptionsAsync(serviceNamePatterns)).Values.ToList();

    public void InitServiceEventListener(IEnumerable<string> serviceNames) => watchedServices = serviceNames.ToList();

    public async Task StartServiceEventListenerAsync()
    {
        // Stopping first cancels any earlier poll loop, so a restart never leaves two loops
        // polling.
        await StopServiceEventListenerAsync();
        // The loop captures its own source, so a later Start that replaces listenerCts does not
        // affect it, and Stop cancels it only while it is current.
        var cts = listenerCts = new CancellationTokenSource();
        // The baseline is taken before polling, so a unit's state at start raises no event; only
        // changes after the start do.
        lastStatuses.Clear();
        foreach (var sd in (await GetServiceDescriptionsAsync(watchedServices)).Values)
        {
            lastStatuses[sd.ServiceName] = sd.Status;
        }

        _ = Task.Run(async () =>
        {
            using var timer = new PeriodicTimer(PollInterval);
            // A cancelled wait ends the loop with false instead of throwing out of the background
            // task.
            while (await timer.WaitForNextTickAsync(cts.Token).AsTask().ContinueWith(t => !t.IsCanceled && t.Result))
            {
                foreach (var sd in GetServiceDescriptions(watchedServices).Values)
                {
                    // Only a real change of status reaches subscribers.
                    if (lastStatuses.TryGetValue(sd.ServiceName, out var old) && old == sd.Status)
                    {
                        continue;
                    }

                    Log.Information("Service '{ServiceName}' state changed from '{OldState}' to '{NewState}'", sd.ServiceName, old, sd.Status);
                    lastStatuses[sd.ServiceName] = sd.Status;
                    ServiceEvent?.Invoke(sd);
                }
            }
        });
    }

    public Task StopServiceEventListenerAsync()
    {
        listenerCts?.Cancel();
        // Clearing the source makes a repeated Stop a no-op.
        listenerCts = null;
        return Task.CompletedTask;
    }

    public async Task<ServiceOperationResult> ToggleServiceStateAsync(string serviceName)
    {
        var (exitCode, output) = await Task.Run(() => Systemd.ToggleServiceState(serviceName));
        // Output text is passed on only when the exit code is not 0.
        return ServiceOperationResult.Create(exitCode == 0, exitCode == 0 ? "" : output);
    }

    public async Task<Dictionary<string, ServiceDescription>> GetServiceDescriptionsAsync(ICollection<string> query) =>
        await Task.Run(() => GetServiceDescriptions(query));

    public Dictionary<string, ServiceDescription> GetServiceDescriptions(ICollection<string> query)
    {
        var result = new Dictionary<string, ServiceDescription>();
        try
        {
            foreach (var pattern in query)
            {
                // "SOTICONNECT%" asks for prefix "SOTICONNECT"; "SOTICONNECT" without '%' accepts
                // only that exact name.
                var isPrefix = pattern.EndsWith('%');
                var nameLike = pattern.TrimEnd('%');
                foreach (var sd in Systemd.GetServiceInfo(nameLike))
                {
                    if (isPrefix || sd.ServiceName == nameLike)
                    {
                        // TryAdd keeps the first description when patterns overlap, e.g.
                        // "SOTICONNECT%" and "SOTICONNECTPA%".
                        result.TryAdd(sd.ServiceName, sd);
                    }
                }
            }
        }
        catch (Exception e)
        {
            // On failure the units collected so far are returned, possibly none, instead of
            // throwing.
            Log.Error(e, "Failed to get services");
        }

        return result;
    }

    public async Task<Dictionary<string, ServiceDescription>> GetConnectServicesAsync() =>
        await GetServiceDescriptionsAsync(["SOTICONNECT%"]);

    public async Task<Dictionary<string, ServiceDescription>> GetConnectPaServicesAsync() =>
        await GetServiceDescriptionsAsync(["SOTICONNECTPA%"]);

    public ServiceOperationResult StopService(string serviceName)
    {
        var (exitCode, output) = Systemd.StopService(serviceName);
        return ServiceOperationResult.Create(exitCode == 0, exitCode == 0 ? "" : output);
    }

    public ServiceOperationResult StartService(string serviceName)
    {
        var (exitCode, output) = Systemd.StartService(serviceName);
        return ServiceOperationResult.Create(exitCode == 0, exitCode == 0 ? "" : output);
    }
}

/*
 * Delays device discovery after firmware downloads. Each completed download whose result names a
 * device-type adapter records the device's protocol instance. A 10-minute timer, restarted with
 * every new record, later runs a DiscoverDevices action once per recorded instance. The callback
 * and the timer handler share the instance set and the timer reference, both guarded by one lock;
 * the handler snapshots and clears the set and drops the timer, so the next callback starts a
 * fresh cycle. Each discovery runs on the thread pool with its own database context, created from
 * the factory and disposed after the action.
 */
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.Connect.ManagementServer.WebEntities;
using System.Timers;
using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Services;

public class AutoDiscoverDeviceService : IAutoDiscoverDeviceService
{
    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Guards apiInstancesToDiscoverDevices and discoverDevicesTimer, which the action callback and
    /// the timer's thread-pool Elapsed handler touch concurrently.
    /// </summary>
    private readonly object _lock = new();
    /// <summary>
    /// HashSet of instances to discover devices for.
    /// </summary>
    private readonly HashSet<int> apiInstancesToDiscoverDevices = [];
    
    /// <summary>
    /// Device cache manager.
    /// </summary>
    private ICacheManagerDevice cacheManagerDevice { get; }
    /// <summary>
    /// Source of the fresh contexts used by ExecuteDiscoverDevicesAsync, which runs on a background
    /// task outside any caller's context.
    /// </summary>
    private IMsDbContextFactory MsDbContextFactory { get; }

    /// <summary>
    /// Intended for references of the background timer.
    /// </summary>
    private System.Timers.Timer discoverDevicesTimer { get; set; }

    /// <summary>
    /// Constructor.
    /// Initiates the Cache Managers.
    /// </summary>
    /// <param name="cacheManager">To get an instance of cacheManagerDevice.</param>
    public AutoDiscoverDeviceService(IProtocolAdaptersService protocolAdaptersService, ICacheManager cacheManager, IMsDbContextFactory msDbContextFactory)
    {
        this.protocolAdaptersService = protocolAdaptersService;
        this.cacheManager = cacheManager;
        // The device cache is fetched once here and reused for every callback.
        cacheManagerDevice = this.cacheManager.GetCacheManagerDevice();
        this.MsDbContextFactory = msDbContextFactory;
    }

    private IProtocolAdaptersService protocolAdaptersService { get; }
    
    private ICacheManager cacheManager { get; }

    /// <summary>
    /// Runs after firmware download completion and adds the associated instance to the discovery of devices
    /// </summary>
    public async Task FirmwareUpdateAutoDiscoverCallbackAsync(IActionResultCallbackInfo callback, ActionResultContext result)
    {
        // Without a parsed ActionResponse there is no adapter id to check, so the callback logs
        // the failure and stops.
        if (!result.Results.TryGet<ActionResponseResultItem>(out var info) || info.ActionResponse == null)
        {
            Log.Error("Failed to extract action result info for firmware download");
            return;
        }

        var device = cacheManagerDevice.GetDeviceById(result.AssociatedId);
        var adapter = protocolAdaptersService.GetProtocolAdapterByInternalId(info.ActionResponse?.ProtocolAdapterInternalId);
        if (adapter == null)
        {
            Log.Error("Failed to find protocol adapter with id {ActionResponseProtocolAdapterInternalId}", info.ActionResponse?.ProtocolAdapterInternalId);
            return;
        }

        // Only downloads handled by a device-type adapter lead to discovery; other component types
        // return without logging.
        if (adapter.ComponentType != ComponentType.Device)
        {
            return;
        }

        // A device with no protocol instance has nothing to discover, so the timer is not reset
        // for it.
        if (device.ProtocolInstanceId != null)
        {
            lock (_lock)
            {
                // Being a set, an instance recorded several times before the timer fires is
                // discovered only once.
                this.apiInstancesToDiscoverDevices.Add((int)device.ProtocolInstanceId);
            }
        }
        else
        {
            return;
        }

        if (Log.IsEnabled(Serilog.Events.LogEventLevel.Debug))
        {
            Log.Debug("Device added to automatic discovery after firmware update. Restarting timer");
        }

        // Each accepted callback pushes discovery back by the full interval; callbacks at minute 0
        // and minute 7 lead to a single run at minute 17.
        ResetTimer();
    }

    /// <summary>
    /// Initiates the timer responsible for starting discovery of all devices.
    /// </summary>
    private void InitTimer()
    {
        lock (_lock)
        {
            // 600000 ms is 10 minutes.
            this.discoverDevicesTimer = new System.Timers.Timer(TimeSpan.FromMilliseconds(600000));
            // Elapsed fires on a thread-pool thread, which is why StartDiscoverDevices takes the
            // lock before touching shared state.
            this.discoverDevicesTimer.Elapsed += StartDiscoverDevices;
            this.discoverDevicesTimer.Enabled = true;
        }
    }
    
    /// <summary>
    /// Stops the timer then starts it in order to reset the 10-minute wait from the last execution.
    /// </summary>
    private void ResetTimer()
    {
        lock (_lock)
        {
            // A null timer means no cycle is pending, either because none has started or because
            // the handler already ran and cleared it; Monitor locks are re-entrant, so InitTimer
            // taking _lock again on this thread does not block.
            if (this.discoverDevicesTimer == null)
            {
                this.InitTimer();
            }
            else
            {
                // Stopping and starting restarts the interval countdown from now.
                this.discoverDevicesTimer.Stop();
                this.discoverDevicesTimer.Start();
            }
        }
    }

    /// <summary>
    /// Stops the timer then tries to discover devices of instances in the <see cref="apiInstancesToDiscoverDevices"/>
    /// then finally clears the HashSet and disposes the timer.
    /// </summary>
    private void StartDiscoverDevices(object sender, ElapsedEventArgs e)
    {
        IEnumerable<int> localInstancesToDiscover;
        lock (_lock)
        {
            // Stopping and disposing the timer makes each cycle fire once even though
            // System.Timers.Timer repeats by default, and setting it to null lets ResetTimer build
            // a new one.
            this.discoverDevicesTimer.Stop();
            // ToList copies the set so discovery can run outside the lock while new callbacks add
            // to the emptied set.
            localInstancesToDiscover = this.apiInstancesToDiscoverDevices.ToList();
            this.apiInstancesToDiscoverDevices.Clear();
            this.discoverDevicesTimer.Dispose();
            this.discoverDevicesTimer = null;
        }

        if (Log.IsEnabled(Serilog.Events.LogEventLevel.Debug))
        {
            Log.Debug("Executing discover devices for api instances: {Join}", string.Join(",", localInstancesToDiscover));
        }

        foreach (var instance in localInstancesToDiscover)
        {
            // One action per instance, each naming only that instance, with the DiscoverDevices
            // action id and no inputs.
            var action = new ProtocolInstanceActionExecutionView
            {
                ProtocolInstanceIds = new List<int> { instance },
                InputAction = new BrowserInputActionView
                {
                    Id = "DiscoverDevices",
                    Inputs = new Dictionary<string, InputView>()
                }
            };

            var protocolInstance = this.protocolAdaptersService.GetProtocolInstanceById(instance);
            // The protocol id linked to the instance's adapter is what gets passed on as
            // adapterId.
            var adapterId = protocolInstance.ProtocolToProtocolAdapter.ProtocolId;

            // The handler returns without awaiting, and the discarded task means nothing here
            // observes its outcome.
            _ = Task.Run(async () =>
            {
                await this.ExecuteDiscoverDevicesAsync(action, adapterId).ConfigureAwait(false);
            });
        }
    }

    private async Task ExecuteDiscoverDevicesAsync(ProtocolInstanceActionExecutionView action, int adapterId)
    {
        // A new context is created because this runs on a background task, apart from any
        // request's context.
        var newDbContext = MsDbContextFactory.CreateNewApplicationDbContext();
        await this.protocolAdaptersService.ExecuteProtocolInstancesActionAsync(newDbContext, action, null, adapterId)
            .ConfigureAwait(false);
        await newDbContext.DisposeAsync().ConfigureAwait(false);
    }
}

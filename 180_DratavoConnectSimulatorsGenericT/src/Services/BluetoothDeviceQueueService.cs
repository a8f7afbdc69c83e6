/*
 * Holds queued Bluetooth device actions per device and runs them when each device's availability
 * window opens. Enqueue serializes the payload, stamps an expiry and a fresh Operation, and adds
 * the item to that device's queue. A periodic timer selects devices whose availability group is
 * "Immediate" or whose availability time has passed, then drains each such queue for a bounded
 * window, handing every item to the matching IBluetoothDeviceService call. A second timer drains
 * all queues, reports expired items through ActionExpiredAsync and drops queues left empty. The
 * two timer callbacks use the isProcessing and isCleaningUp flags to skip a tick while the
 * previous run is still going, and queueLock keeps Enqueue from adding to a queue that cleanup is
 * replacing.
 */
using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Serilog;
using Dratavo.Connect.Simulators.Common.BluetoothDevice;
using Dratavo.Connect.Simulators.Common.BluetoothDevice.Requests;
using Dratavo.Connect.Simulators.Common.GenericSim;
using Dratavo.Connect.Simulators.GenericThermal.Config;
using Dratavo.Connect.Simulators.GenericThermal.Models.Bodies;

namespace Dratavo.Connect.Simulators.GenericThermal.Services;

public class BluetoothDeviceQueueService : IBluetoothDeviceQueueService, IDisposable
{
    private static readonly ILogger Logger = Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    private readonly IBluetoothDeviceService bluetoothDeviceService;
    /// <summary>
    /// One FIFO queue per device, with the device object as key. Cleanup can replace a device's
    /// queue with a new instance or remove the entry, so code must look the queue up again rather
    /// than keep an old reference.
    /// </summary>
    private readonly ConcurrentDictionary<Simulators.Common.BluetoothDevice.BluetoothDevice, ConcurrentQueue<BluetoothQueueItem>> deviceQueue = new();
    private readonly BluetoothSimulatorConfig settings;
    private readonly int sleepTimeAvailableActions;
    private readonly int sleepTimePerActionQueue;
    /// <summary>
    /// Created in Initialize and disposed in Dispose; both are null until Initialize runs.
    /// </summary>
    private System.Threading.Timer availableActionsTimer;
    private System.Threading.Timer cleanupTimer;
    /// <summary>
    /// Set by a timer callback before it starts the async work and cleared in that work's finally
    /// block, so a tick that arrives while a run is still active returns without doing anything.
    /// </summary>
    private bool isProcessing;
    private bool isCleaningUp;

    // Guards adding to a device queue against cleanup swapping or removing that queue.
    private readonly object queueLock = new();

    /// <summary>
    /// Reads AppSettings:BluetoothSimulatorConfig and needs that section to exist, because settings
    /// is dereferenced on the next lines. Both intervals are clamped from
    /// AvailableActionsSleepTimeInSeconds to between 1 and 60 seconds, so 0 becomes 1 and 90
    /// becomes 60.
    /// </summary>
    public BluetoothDeviceQueueService(IBluetoothDeviceService bluetoothDeviceService, IConfiguration configuration)
    {
        this.bluetoothDeviceService = bluetoothDeviceService;
        settings = configuration.GetSection("AppSettings")
            .GetSection("BluetoothSimulatorConfig").Get<BluetoothSimulatorConfig>()!;
        sleepTimeAvailableActions = Math.Clamp(settings.AvailableActionsSleepTimeInSeconds, 1, 60);
        sleepTimePerActionQueue = Math.Clamp(settings.AvailableActionsSleepTimeInSeconds, 1, 60);
        Logger.Information(
            "Time period for window execution = {SleepTimePerActionQueue} seconds Time period for when actions will be executed = {SleepTimeAvailableActions} seconds",
            sleepTimePerActionQueue, sleepTimeAvailableActions);
    }

    /// <summary>
    /// Starts both timers and must run before any queued item is executed or cleaned up. If a timer
    /// cannot be created, the error is logged and rethrown.
    /// </summary>
    public void Initialize()
    {
        try
        {
            Logger.Information("Initializing BluetoothDeviceQueueService timers.");
            // A zero due time makes the first availability check fire at once. Later checks follow
            // every sleepTimeAvailableActions seconds, for example every 5000 ms when the setting
            // is 5.
            var dueTime = TimeSpan.Zero;
            var regularInterval = TimeSpan.FromMilliseconds(1000 * sleepTimeAvailableActions);

            availableActionsTimer = new System.Threading.Timer(
                TimerTickHandler,
                null,
                dueTime,
                regularInterval
            );
            // The interval is converted from minutes to ms and clamped to between 1 and 12
            // minutes: 5 gives 300000 ms, 0 gives 60000, and 20 gives 720000.
            var cleanupPeriodMs = Math.Clamp(60_000 * settings.QueueCleanupIntervalMinutes, 60_000, 12 * 60 * 1000);
            Logger.Information("Cleaning up queue every {CleanupPeriodMs} ms", cleanupPeriodMs);
            cleanupTimer = new System.Threading.Timer(CleanupTimerHandler, null, TimeSpan.Zero, TimeSpan.FromMilliseconds(cleanupPeriodMs));
        }
        catch (Exception e)
        {
            Logger.Error(e, "Error initializing timers in BluetoothDeviceQueueService");
            throw;
        }
    }

    /// <summary>
    /// Disposing the timers stops further ticks from being scheduled. Errors are logged and not
    /// rethrown, so disposal never throws.
    /// </summary>
    public void Dispose()
    {
        try
        {
            availableActionsTimer?.Dispose();
            cleanupTimer?.Dispose();
            availableActionsTimer = null;
            cleanupTimer = null;
        }
        catch (Exception e)
        {
            Logger.Error(e, "Error disposing BluetoothDeviceQueueService");
        }
    }

    /// <summary>
    /// Returns null when messageId is blank, when deviceId is empty, or when building or queueing
    /// the item throws. When the device is unknown, it returns a new Operation whose item was never
    /// queued.
    /// </summary>
    public async Task<Operation?> Enqueue<T>(string messageId, string deviceId, T payload, int? timeout, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(messageId) ||
            string.IsNullOrEmpty(deviceId))
        {
            Logger.Error("Enqueue messageId or deviceId is null or whitespace.");
            return null;
        }

        // The incoming timeout is multiplied by 60 and then used as minutes, so a value of 2 gives
        // an expiry 120 minutes after enqueue.
        timeout = timeout == null ? null : timeout * 60;

        // Null, zero and negative values all fall back to 720 minutes.
        if ((timeout is not > 0))
        {
            Logger.Warning("Timeout of {Timeout} is not valid, setting default to 12 hours", timeout);
            timeout = 12 * 60;
        }

        // Each enqueue gets its own Operation with a new GUID token, and that Operation is what
        // the caller receives.
        var operation = CreateOperation();
        try
        {
            var serializedPayload = JsonConvert.SerializeObject(payload);
            // The token cancels 60 minutes after the item's expiry: a 120-minute timeout gives a
            // token that fires after 180 minutes.
            var actionToken = new CancellationTokenSource(TimeSpan.FromMinutes((double)timeout + 60)).Token;
            var queueItem = new BluetoothQueueItem
            {
                MessageId = messageId,
                Payload = serializedPayload,
                DeviceId = deviceId,
                Operation = operation,
                CancellationToken = actionToken,
                ExpiryTime = DateTime.UtcNow.AddMinutes((double)timeout)
            };

            // The device is looked up only after the queue item has been built, so a failed
            // serialization returns null even when the device does not exist.
            var device = bluetoothDeviceService.GetDevice(deviceId);
            if (device == null)
            {
                Logger.Warning("Device with deviceId={DeviceId} not found. Queueing aborted.", deviceId);
                return operation;
            }

            Logger.Information(
                "Enqueuing new action. UTC Expiry Time={NewActionExpiryTime}, MessageId={MessageId}, OperationToken={OperationOperationToken}, " +
                "Device availability type and time: {DeviceAvailabilityGroup}, {DeviceAvailabilityTime}",
                queueItem.ExpiryTime, messageId, operation.OperationToken, device.AvailabilityGroup, device.AvailabilityTime);
            // The lock makes sure that GetOrAdd followed by Enqueue cannot run while cleanup is
            // draining and swapping this device's queue, so the new item lands in the queue that
            // stays in the dictionary.
            lock (queueLock)
            {
                deviceQueue.GetOrAdd(device, _ => new ConcurrentQueue<BluetoothQueueItem>()).Enqueue(queueItem);
            }
        }
        catch (Exception e)
        {
            Logger.Error(e, "Enqueue exception");
            return null;
        }

        return operation;
    }

    /// <summary>
    /// Takes at most one item per call. An empty queue returns quietly. Any exception is logged, so
    /// one bad item does not stop the loop in FireActionsInLimitedTimeAsync.
    /// </summary>
    private async Task PopOutQueueAsync(ConcurrentQueue<BluetoothQueueItem> queue)
    {
        try
        {
            // Dequeue the first item in the queue and process it by its messageId.
            if (!queue.TryDequeue(out var item))
                return;

            // Item has expired and its associated operation has been timedout already
            if (item.ExpiryTime != DateTime.MinValue && item.ExpiryTime < DateTime.UtcNow)
            {
                // The expiry notification is started without being awaited, so the queue loop
                // moves on straight away.
                bluetoothDeviceService.ActionExpiredAsync(item.DeviceId, item.Operation, item.CancellationToken).ConfigureAwait(false);
                Logger.Information("Dequeued expired queue item {QueueItemMessageId}. Action won't be processed", item.MessageId);
                return;
            }

            Logger.Debug($"Dequeued item: MessageId={item.MessageId}, " +
                         $"OperationToken={item.Operation?.OperationToken}" +
                         $"DeviceId={item.DeviceId}" +
                         $"QueueSize={queue.Count}");

            // Awaiting here means items from one device queue run one at a time, in the order they
            // were enqueued.
            await ProcessItemAsync(item);
        }
        catch (Exception e)
        {
            Logger.Error(e, "PopOutQueueAsync exception");
        }
    }

    /// <summary>
    /// Runs on a thread-pool timer thread. It only starts the async cycle and does not wait for it;
    /// the cycle clears isProcessing when it finishes.
    /// </summary>
    private void TimerTickHandler(object state)
    {
        try
        {
            if (isProcessing)
            {
                Logger.Debug("Skipping timer tick. Still processing previous cycle.");
                return;
            }
            // Set before the cycle starts, so that a tick that fires during the cycle sees it and
            // skips.
            isProcessing = true;

            // The catch below handles only errors raised while starting the cycle; errors inside
            // the cycle are logged by FireActionsForAvailableDevicesAsync itself.
            _ = FireActionsForAvailableDevicesAsync();
        }
        catch (Exception e)
        {
            Logger.Error(e, "TimerTickHandler exception");
            isProcessing = false;
        }
    }

    /// <summary>
    /// Uses the same skip-if-busy pattern as TimerTickHandler, with isCleaningUp as the flag
    /// cleared by CleanupExpiredItemsAsync.
    /// </summary>
    private void CleanupTimerHandler(object state)
    {
        try
        {
            if (isCleaningUp)
            {
                Logger.Debug("Skipping cleanup timer tick. Cleanup is still running.");
                return;
            }
            isCleaningUp = true;

            _ = CleanupExpiredItemsAsync();
        }
        catch (Exception e)
        {
            Logger.Error(e, "CleanupTimerHandler exception");
            isCleaningUp = false;
        }
    }

    /// <summary>
    /// Collects the device queues that are ready, then drains all of them in parallel and waits for
    /// every one before clearing isProcessing.
    /// </summary>
    private async Task FireActionsForAvailableDevicesAsync()
    {
        try
        {
            var now = DateTime.UtcNow;

            var availableDevices = new List<KeyValuePair<Simulators.Common.BluetoothDevice.BluetoothDevice, ConcurrentQueue<BluetoothQueueItem>>>();
            foreach (var (device, queue) in deviceQueue)
            {
                // An "Immediate" device is always ready. Any other device is ready once its
                // AvailabilityTime is at or before the time captured at the start of this cycle.
                if (device.AvailabilityGroup == "Immediate" || device.AvailabilityTime <= now)
                {
                    // A ready device is rescheduled even when its queue is empty, so a "Middle"
                    // device moves its next window forward whether or not it had any work.
                    UpdateAvailabilityTime(device);
                    if (!queue.IsEmpty)
                    {
                        availableDevices.Add(new KeyValuePair<Simulators.Common.BluetoothDevice.BluetoothDevice,
                            ConcurrentQueue<BluetoothQueueItem>>(device, queue));
                    }
                }
            }

            if (availableDevices.Count == 0) return;

            Logger.Information("Processing {Count} device queues that are now available.", availableDevices.Count);

            // One task runs per device, so a slow device does not delay the others within a cycle.
            // The next cycle can start only after the slowest device finishes.
            await Task.WhenAll(
                availableDevices.Select(kvp => FireActionsInLimitedTimeAsync(kvp.Value, kvp.Key))
            );
        }
        catch (Exception e)
        {
            Logger.Error(e, "FireActionsForAvailableDevices exception");
        }
        finally
        {
            isProcessing = false;
        }
    }

    /// <summary>
    /// Drains every queue completely, reports expired items, and either puts the survivors back in
    /// order in a new queue or removes the device entry. The work runs synchronously inside the
    /// try, and isCleaningUp is cleared in the finally block.
    /// </summary>
    private async Task CleanupExpiredItemsAsync()
    {
        try
        {
            Logger.Information("Starting periodic cleanup of expired items in device queues.");

            var now = DateTime.UtcNow;
            var totalRemoved = 0;

            foreach (var (device, queue) in deviceQueue)
            {
                // Survivors are re-enqueued in the order they were dequeued, so FIFO order is
                // kept.
                var nonExpired = new ConcurrentQueue<BluetoothQueueItem>();
                var removedCount = 0;
                var totalCount = 0;

                // Held for the whole drain and swap of this device's queue, which blocks Enqueue
                // for this period.
                lock (queueLock)
                {
                    while (queue.TryDequeue(out var item))
                    {
                        totalCount++;
                        // An item whose expiry equals the current time counts as expired here.
                        // PopOutQueueAsync uses a strict less-than test instead.
                        if (item.ExpiryTime <= now)
                        {
                            removedCount++;
                            // Expired items get the response message names from
                            // AssignOperationMessageId, not the result names that ProcessItemAsync
                            // sets.
                            AssignOperationMessageId(item);
                            bluetoothDeviceService.ActionExpiredAsync(item.DeviceId, item.Operation, item.CancellationToken).ConfigureAwait(false);
                        }
                        else
                        {
                            nonExpired.Enqueue(item);
                        }
                    }

                    if (removedCount > 0)
                    {
                        Logger.Information("Device {DeviceDeviceId}: removed {RemovedCount}/{TotalCount} expired item(s) from the queue.", device.deviceId, removedCount, totalCount);
                    }

                    // Update or remove the queue in the dictionary
                    if (!nonExpired.IsEmpty)
                    {
                        // Replaces the drained queue object with the new one, so any caller still
                        // holding the old reference sees an empty queue.
                        deviceQueue[device] = nonExpired;
                    }
                    else
                    {
                        // Once removed, a device shows up in later availability checks only after
                        // Enqueue adds it again.
                        if (deviceQueue.TryRemove(device, out var _))
                        {
                            Logger.Information("Device {DeviceDeviceId}: queue is now empty. Removed from dictionary.", device.deviceId);
                        }
                    }
                }

                totalRemoved += removedCount;
            }
            Logger.Information("Periodic cleanup complete. Total expired items removed: {TotalRemoved}.", totalRemoved);
        }
        catch (Exception e)
        {
            Logger.Error(e, "CleanupExpiredItemsAsync exception");
        }
        finally
        {
            isCleaningUp = false;
        }
    }

    /// <summary>
    /// Pops items until the time window ends or the queue is empty. Each item waits 500 ms in
    /// ProcessItemAsync, so a 5-second window handles at most about 10 items, and fewer if the
    /// service calls are slow.
    /// </summary>
    private async Task FireActionsInLimitedTimeAsync(ConcurrentQueue<BluetoothQueueItem> queue, Simulators.Common.BluetoothDevice.BluetoothDevice device)
    {
        // Dequeue for as long as sleepTimePerActionQueue allows.
        var endTime = DateTime.UtcNow.AddSeconds(sleepTimePerActionQueue);
        var itemsProcessed = 0;

        // The time is checked only between items, so an item that starts just before endTime can
        // finish after it. The count also includes expired items and items that failed.
        while (DateTime.UtcNow <= endTime)
        {
            if (queue.IsEmpty) break;
            await PopOutQueueAsync(queue);
            itemsProcessed++;
        }

        if (itemsProcessed > 0)
        {
            Logger.Information("Processed {ItemsProcessed} items from queue within time limit ({SleepTimePerActionQueue}s).",
                itemsProcessed, sleepTimePerActionQueue);
        }

        // Reschedules a "Middle" device a second time, so its next window is measured from the end
        // of processing rather than from when it became ready.
        UpdateAvailabilityTime(device);
    }

    /// <summary>
    /// Only the "Middle" group is changed. It gets a new AvailabilityTime between
    /// AvailabilityMiddleMinTime and AvailabilityMiddleMaxTime whole hours from now; other groups
    /// keep their times.
    /// </summary>
    private void UpdateAvailabilityTime(Simulators.Common.BluetoothDevice.BluetoothDevice device)
    {
        if (device.AvailabilityGroup == "Middle")
        {
            var random = new Random();

            var min = settings.AvailabilityMiddleMinTime;
            var max = settings.AvailabilityMiddleMaxTime;

            // The upper bound of Next is exclusive, hence the +1: with min 2 and max 4 this picks
            // 2, 3 or 4 hours.
            var randomHours = random.Next(min, max + 1);
            device.AvailabilityTime = DateTime.UtcNow.AddHours(randomHours);
        }
    }

    /// <summary>
    /// Sends the item to one IBluetoothDeviceService call based on MessageId. It sets
    /// OperationMessageId to the result name before the call, so the service sees that name on the
    /// Operation. Exceptions are logged and swallowed.
    /// </summary>
    private async Task ProcessItemAsync(BluetoothQueueItem item)
    {
        try
        {
            Logger.Debug("Delaying 500 ms before processing");
            // Each item waits this long before dispatch, which also limits how many items fit in
            // one availability window.
            await Task.Delay(TimeSpan.FromMilliseconds(500));
            Logger.Debug("Processing item: MessageId={ItemMessageId}, Payload={ItemPayload}", item.MessageId,
                item.Payload);
            // Only FactoryReset, InstallFirmware, ChangeSettings and UpdateCertificates read the
            // payload; the other cases pass only the device ID, Operation and token.
            switch (item.MessageId)
            {
                case "CheckIn":
                    item.Operation.OperationMessageId = "CompleteGet";
                    await bluetoothDeviceService.GetDeviceStateAsync(item.DeviceId, item.Operation, item.CancellationToken);
                    break;
                case "GetDeviceFiles":
                    item.Operation.OperationMessageId = "PrinterFileSystemListResult";
                    await bluetoothDeviceService.GetDeviceFolderAsync(item.DeviceId, item.Operation, item.CancellationToken);
                    break;
                case "GetDeviceCertificates":
                    item.Operation.OperationMessageId = "PrinterCertificatesListResult";
                    await bluetoothDeviceService.GetDeviceCertificatesAsync(item.DeviceId, item.Operation, item.CancellationToken);
                    break;
                case "Reboot":
                    item.Operation.OperationMessageId = "PrinterActionRestartResult";
                    await bluetoothDeviceService.RebootDeviceAsync(item.DeviceId, item.Operation, item.CancellationToken);
                    break;
                case "FactoryReset":
                    var bluetoothFactoryResetBody =
                        JsonConvert.DeserializeObject<BluetoothFactoryResetBody>(item.Payload);
                    item.Operation.OperationMessageId = "PrinterActionResetResult";
                    await bluetoothDeviceService.FactoryResetAsync(item.DeviceId,
                        bluetoothFactoryResetBody, item.Operation, item.CancellationToken);
                    break;
                case "InstallFirmware":
                    var bluetoothFirmwareUpdateRequest =
                        JsonConvert.DeserializeObject<BluetoothFirmwareUpdateRequest>(item.Payload);
                    var bodyFirmware = new DownloadFileBody
                        { url = bluetoothFirmwareUpdateRequest.ContentUrl };
                    item.Operation.OperationMessageId = "MultiPackageFirmwareInstallResult";
                    await bluetoothDeviceService.InstallFirmwareAsync(item.DeviceId, bodyFirmware, item.Operation,
                        item.CancellationToken);
                    break;
                case "Shutdown":
                    item.Operation.OperationMessageId = "PrinterActionShutdownResult";
                    await bluetoothDeviceService.ShutdownDeviceAsync(item.DeviceId, item.Operation,
                        item.CancellationToken);
                    break;
                case "PrintTestPage":
                    item.Operation.OperationMessageId = "PrinterActionTestPrintResult";
                    await bluetoothDeviceService.PrintTestPageAsync(item.DeviceId, item.Operation, item.CancellationToken);
                    break;
                case "ChangeSettings":
                    var changeSettingsModel = JsonConvert.DeserializeObject<ChangeSettingsModel>(item.Payload);
                    // A BluetoothDevice is used as the body, carrying only the Printing and
                    // Interface values from the request.
                    var bodySettings = new Simulators.Common.BluetoothDevice.BluetoothDevice()
                    {
                        Printing = changeSettingsModel.Printing,
                        Interface = changeSettingsModel.Interface
                    };
                    item.Operation.OperationMessageId = "PrinterConfigurationSetResult";
                    await bluetoothDeviceService.ChangeSettingsAsync(item.DeviceId, bodySettings, item.Operation,
                        item.CancellationToken);
                    break;
                case "UpdateCertificates":
                    var bluetoothCertificateUpdateRequest =
                        JsonConvert.DeserializeObject<BluetoothCertificateUpdateRequest>(item.Payload);
                    var bodyCertificates = new UpdateCertificatesBody()
                    {
                        caUrl = bluetoothCertificateUpdateRequest.RootCertificateUrl,
                        clientUrl = bluetoothCertificateUpdateRequest.ClientCertificateUrl,
                        clientKeyUrl = bluetoothCertificateUpdateRequest.PrivateKeyUrl
                    };
                    item.Operation.OperationMessageId = "MultiPackageInstallResult";
                    await bluetoothDeviceService.UpdateCertificatesAsync(item.DeviceId, bodyCertificates, item.Operation,
                        item.CancellationToken);
                    break;
                // An unknown MessageId is logged and no service call is made, but the item has
                // already been dequeued, so it is gone from the queue.
                default:
                    Logger.Error("Unknown messageId: {ItemMessageId}", item.MessageId);
                    break;
            }
        }
        catch (Exception e)
        {
            Logger.Error(e, "ProcessItemAsync exception");
        }
    }

    /// <summary>
    /// Sets the response message name for an item that expired during cleanup. This naming set is
    /// separate from the one ProcessItemAsync uses.
    /// </summary>
    private void AssignOperationMessageId(BluetoothQueueItem item)
    {
        Logger.Debug("Processing item: MessageId={ItemMessageId}, Payload={ItemPayload}", item.MessageId,
            item.Payload);
        // GetDeviceCertificates has no case here and reaches the default branch.
        // ChangeAllowedFileTypes, UpdateRootCertificate and DownloadFile have cases here but none
        // in ProcessItemAsync.
        switch (item.MessageId)
        {
            case "CheckIn":
                item.Operation.OperationMessageId = "DeviceStateResponse_Bluetooth";
                break;
            case "GetDeviceFiles":
                item.Operation.OperationMessageId = "GetDeviceFolderResponse_Bluetooth";
                break;
            case "Reboot":
                item.Operation.OperationMessageId = "BluetoothGeneralResponse";
                break;
            case "FactoryReset":
                item.Operation.OperationMessageId = "BluetoothGeneralResponse";
                break;
            case "InstallFirmware":
                item.Operation.OperationMessageId = "BluetoothGeneralResponse";
                break;
            case "Shutdown":
                item.Operation.OperationMessageId = "BluetoothGeneralResponse";
                break;
            case "PrintTestPage":
                item.Operation.OperationMessageId = "BluetoothGeneralResponse";
                break;
            case "ChangeSettings":
                item.Operation.OperationMessageId = "ChangeSettingsResponse";
                break;
            case "ChangeAllowedFileTypes":
                item.Operation.OperationMessageId = "DeviceStateResponse_Bluetooth";
                break;
            case "UpdateCertificates":
                item.Operation.OperationMessageId = "BluetoothGeneralResponse";
                break;
            case "UpdateRootCertificate":
                item.Operation.OperationMessageId = "BluetoothGeneralResponse";
                break;
            case "DownloadFile":
                item.Operation.OperationMessageId = "BluetoothGeneralResponse";
                break;
            default:
                Logger.Error("Unknown messageId: {ItemMessageId}", item.MessageId);
                break;
        }
    }

    /// <summary>
    /// Builds the Operation handed back by Enqueue and carried through processing, with a new GUID
    /// token, status code 20 and the text "Started".
    /// </summary>
    private static Operation CreateOperation()
    {
        var operation = new Operation
        {
            OperationToken = Guid.NewGuid(),
            OperationStatus = 20,
            OperationStatusText = "Started"
        };

        Logger.Debug("Created new Operation: Token={OperationOperationToken}",
            operation.OperationToken);

        return operation;
    }
}

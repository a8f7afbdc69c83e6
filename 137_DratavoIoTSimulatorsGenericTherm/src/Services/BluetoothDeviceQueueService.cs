/*
 * Queues device actions per Bluetooth device and fires them later from two timers, simulating
 * devices that are only reachable at certain times. Enqueue serializes the payload, wraps it in a
 * BluetoothQueueItem with an expiry, and adds it to the queue keyed by the device that
 * IBluetoothDeviceService returns. On each tick, FireActionsForAvailableDevicesAsync picks the
 * devices that are due and drains each queue in parallel for a time window; PopOutQueueAsync and
 * ProcessItemAsync route each item to the matching device service call. A separate cleanup tick
 * rebuilds every queue without expired items and reports them as expired. Initialize must be
 * called after construction before any timer work happens, and Dispose stops both timers.
 */
using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.Extensions.Configuration;
using Serilog;
using Dratavo.IoT.Simulators.Common.BluetoothDevice;
using Dratavo.IoT.Simulators.Common.GenericSim;
using Dratavo.IoT.Simulators.GenericThermal.Config;
using Newtonsoft.Json;
using ILogger = Serilog.ILogger;

namespace Dratavo.IoT.Simulators.GenericThermal.Services
{
    public class BluetoothDeviceQueueService : IBluetoothDeviceQueueService, IDisposable
    {
        /// <summary>
        /// Context is the declaring type, so log entries carry this class as their source.
        /// </summary>
        private static readonly ILogger Logger   = Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

        private readonly IBluetoothDeviceService                                                                                                                    bluetoothDeviceService;
        private readonly BluetoothSimulatorConfig                                                                                                                   settings;
        /// <summary>
        /// One queue per device instance as returned by GetDevice; entries are replaced or removed
        /// by cleanup and created on demand by Enqueue.
        /// </summary>
        private readonly ConcurrentDictionary<BluetoothDevice, ConcurrentQueue<BluetoothQueueItem>>                                                                 deviceQueue                = new();
        /// <summary>
        /// Both periods are in seconds: one is the tick interval of the actions timer, the other is
        /// the length of the drain window per device queue.
        /// </summary>
        private readonly int                                                                                                                                        sleepTimeAvailableActions;
        private readonly int                                                                                                                                        sleepTimePerActionQueue;

        // Timers
        private Timer?                                                                                                                                              availableActionsTimer;
        private Timer?                                                                                                                                              cleanupTimer;

        // Flags to prevent overlapping runs
        private bool isProcessing;
        /// <summary>
        /// The flags are set by a timer callback and cleared in the finally block of the async work
        /// it starts, so a tick that arrives while that work is still running is skipped.
        /// </summary>
        private bool isCleaningUp;

        // Guards adding to a device queue against cleanup swapping or removing that queue
        private readonly object queueLock = new();

        public BluetoothDeviceQueueService(IBluetoothDeviceService bluetoothDeviceService, IConfiguration configuration)
        {
            this.bluetoothDeviceService = bluetoothDeviceService;
            settings                  = configuration.GetSection("AppSettings").GetSection("BluetoothSimulatorConfig").Get<BluetoothSimulatorConfig>()!;
            // Clamped to 1..60 seconds, so a configured 0 becomes 1 and 90 becomes 60.
            sleepTimeAvailableActions = Math.Clamp(settings.AvailableActionsSleepTimeInSeconds, 1, 60);
            // Reads the same configuration value as the line above, with the same 1..60 clamp.
            sleepTimePerActionQueue   = Math.Clamp(settings.AvailableActionsSleepTimeInSeconds, 1, 60);
            Logger.Information("Time period for window execution = {SleepTimePerActionQueue} seconds Time period for when actions will be executed = {SleepTimeAvailableActions} seconds", sleepTimePerActionQueue, sleepTimeAvailableActions);
        }

        /// <summary>
        /// The timers are created here, not in the constructor, so nothing is processed until this
        /// is called.
        /// </summary>
        public void Initialize()
        {
            try
            {
                Logger.Information("Initializing BluetoothDeviceQueueService timers.");
                int availableActionsMs = 1000 * sleepTimeAvailableActions;


                // A due time of 0 runs the first tick at once; after that it repeats every
                // availableActionsMs, for example 5000 ms for a 5-second setting.
                availableActionsTimer = new Timer(
                    TimerTickHandler,
                    null,
                    0,
                    availableActionsMs
                );

                // Clean up expired Items every CLAMP(MIN_PERIOD, INPUT_PERIOD, MAX_PERIOD) minutes
                const int MAX_PERIOD                = 720000; // 720_000 ms => 12 minutes
                const int MIN_PERIOD                = 60_000; // 60_000 ms => 1 minute
                // Minutes are turned into milliseconds and bounded: a setting of 5 gives 300000
                // ms, 0 gives 60000 ms and 30 gives 720000 ms.
                int cleanupPeriodMs = Math.Clamp(60000 * settings.QueueCleanupIntervalMinutes, MIN_PERIOD, MAX_PERIOD);
                Logger.Information("Cleaning up queue every {CleanupPeriodMs} ms", cleanupPeriodMs);

                // Also starts at once, so a cleanup pass runs right after Initialize, alongside
                // the first actions tick.
                cleanupTimer = new Timer(
                    CleanupTimerHandler,
                    null,
                    0,
                    cleanupPeriodMs
                );
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error initializing timers in BluetoothDeviceQueueService");
                // Rethrown after logging, so the caller sees a failed start instead of a service
                // whose timers never run.
                throw;
            }
        }


        // --------------------------------------------------------------------------------
        // 1. Dispose
        // --------------------------------------------------------------------------------
        public void Dispose()
        {
            try
            {
                // Disposing a Timer stops future callbacks but does not wait for one already
                // running or for the async work it started.
                availableActionsTimer?.Dispose();
                cleanupTimer?.Dispose();

                // Clearing the fields makes a second Dispose call a no-op through the
                // null-conditional calls above.
                availableActionsTimer = null;
                cleanupTimer = null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error disposing BluetoothDeviceQueueService");
            }
        }

        // --------------------------------------------------------------------------------
        // 2. Enqueue
        // --------------------------------------------------------------------------------
        public async Task<Operation?> Enqueue<T>(string messageId, string deviceId, T payload, int? timeout, CancellationToken cancellationToken)
        {
            // Rejects a blank messageId or an empty deviceId with a null result before any
            // operation is created.
            if (string.IsNullOrWhiteSpace(messageId) || string.IsNullOrEmpty(deviceId))
            {
                Logger.Error("Enqueue messageId or deviceId is null or whitespace.");
                return null;
            }

            // The timeout is scaled by 60 and then used as minutes: an input of 2 becomes 120, so
            // the item expires 120 minutes from now. A null input stays null, and null, zero or
            // negative values fall back to 720.
            timeout = timeout * 60;

            // If timeout is null or <= 0, default to 720 minutes
            if (timeout == null || timeout <= 0)
            {
                Logger.Warning("Timeout of {Timeout} is not valid, setting default to 12 hours", timeout);
                timeout = 720;
            }

            // The operation is created before the try block, so callers get its token back even
            // when the device is not found.
            var operation = CreateOperation();

            try
            {
                var payloadJson = JsonConvert.SerializeObject(payload);
                // The token source cancels 60 minutes after the item's expiry, for example after
                // 180 minutes when the expiry is 120. This token, not the caller's
                // cancellationToken, is stored on the item.
                var timeoutCTS = new CancellationTokenSource(TimeSpan.FromMinutes(timeout.Value + 60));
                var mergedCancellationToken = timeoutCTS.Token;
                var item = new BluetoothQueueItem
                {
                    MessageId = messageId,
                    Payload = payloadJson,
                    DeviceId = deviceId,
                    Operation = operation,
                    CancellationToken = mergedCancellationToken,
                    ExpiryTime = DateTime.UtcNow.AddMinutes(timeout.Value)
                };

                // The device must exist at enqueue time; its instance becomes the dictionary key.
                var device = bluetoothDeviceService.GetDevice(deviceId);
                if (device == null)
                {
                    Logger.Warning("Device with deviceId={DeviceId} not found. Queueing aborted.", deviceId);
                    // Nothing is queued on this path, yet the new operation is still returned.
                    return operation;
                }

                Logger.Information(
                    "Enqueuing new action. UTC Expiry Time={NewActionExpiryTime}, MessageId={MessageId}, OperationToken={OperationOperationToken}, Device availability type and time: {DeviceAvailabilityGroup}, {DeviceAvailabilityTime}",
                    item.ExpiryTime, item.MessageId, operation.OperationToken, device.AvailabilityGroup, device.AvailabilityTime);

                // Taken together with the same lock in cleanup, so an item cannot be added to a
                // queue while cleanup is draining it, replacing it or removing it from the
                // dictionary.
                lock (queueLock)
                {
                    var queue = deviceQueue.GetOrAdd(device, _ => new ConcurrentQueue<BluetoothQueueItem>());
                    queue.Enqueue(item);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Enqueue exception");
                return null;
            }

            return operation;
        }

        // --------------------------------------------------------------------------------
        // 3. Available Actions Timer
        // --------------------------------------------------------------------------------
        private async Task PopOutQueueAsync(ConcurrentQueue<BluetoothQueueItem> queue)
        {
            // Handles at most one item per call: an expired item is reported and dropped, and any
            // other item goes to ProcessItemAsync. Errors are logged and swallowed, so the drain
            // loop keeps going.
            try
            {
                // Another consumer may have emptied the queue after the caller's IsEmpty check, so
                // a failed dequeue simply returns.
                if (!queue.TryDequeue(out var item))
                    return;

                // Expired item
                if (item.ExpiryTime != DateTime.MinValue && item.ExpiryTime < DateTime.UtcNow)
                {
                    // A MinValue expiry counts as "never expires". The expiry notification is
                    // started but not awaited, so the next item is handled without waiting for it.
                    bluetoothDeviceService.ActionExpiredAsync(item.DeviceId, item.Operation, item.CancellationToken).ConfigureAwait(false);
                    Logger.Information("Dequeued expired queue item {QueueItemMessageId}. Action won't be processed", item.MessageId);
                    return;
                }

                Logger.Debug($"Dequeued item: MessageId={item.MessageId}, " +
                                    $"OperationToken={item.Operation?.OperationToken}" +
                                    $"DeviceId={item.DeviceId}" +
                                    $"QueueSize={queue.Count}");

                // Awaited, so items from one queue are handled one after another, each after the
                // 500 ms delay in ProcessItemAsync.
                await ProcessItemAsync(item);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "PopOutQueueAsync exception");
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread for every actions tick and only starts the async pass
        /// without waiting for it; isProcessing keeps passes from overlapping.
        /// </summary>
        private void TimerTickHandler(object? state)
        {
            try
            {
                if (isProcessing)
                {
                    Logger.Debug("Skipping timer tick. Still processing previous cycle.");
                    return;
                }

                isProcessing = true;
                // Fire-and-forget: the returned task is discarded, and the pass clears
                // isProcessing itself when it finishes.
                _ = FireActionsForAvailableDevicesAsync();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "TimerTickHandler exception");
                // Reset the flag so the timer can try again next time
                isProcessing = false;
            }
        }

        /// <summary>
        /// Selects the device queues that are due and drains them in parallel. isProcessing is
        /// always cleared in finally, so a failed pass does not block later ticks.
        /// </summary>
        private async Task FireActionsForAvailableDevicesAsync()
        {
            try
            {
                var now = DateTime.UtcNow;
                
                List<KeyValuePair<BluetoothDevice, ConcurrentQueue<BluetoothQueueItem>>> devicesToProcess  = new();

                foreach (var (device, value) in deviceQueue)
                {
                    // "Immediate" devices are always due; any other device is skipped while its
                    // AvailabilityTime is still in the future.
                    if (device.AvailabilityGroup != "Immediate" && device.AvailabilityTime > now) continue;
                    
                    // 🔁 Always recalculate next availability time here
                    UpdateAvailabilityTime(device);

                    // An empty queue still gets its availability time moved forward above, but no
                    // drain task is started for it.
                    if (!value.IsEmpty)
                    {
                        devicesToProcess.Add(new KeyValuePair<BluetoothDevice, ConcurrentQueue<BluetoothQueueItem>>(device, value));
                    }
                }

                if (devicesToProcess.Count == 0)
                    return;

                // Each due device gets its own FireActionsInLimitedTimeAsync task, and the pass
                // ends only when the slowest one finishes.
                Logger.Information("Processing {Count} device queues that are now available.", devicesToProcess.Count);

                // Process all to-be-fired queues in parallel.
                await Task.WhenAll(devicesToProcess.Select(kvp => FireActionsInLimitedTimeAsync(kvp.Value, kvp.Key)));
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "FireActionsForAvailableDevices exception");
            }
            finally
            {
                // Clearing the flag only here means the next tick is skipped until every parallel
                // drain of this pass has finished.
                isProcessing = false;
            }
        }

        // --------------------------------------------------------------------------------
        // 4. Cleanup Timer
        // --------------------------------------------------------------------------------
        private void CleanupTimerHandler(object? state)
        {
            // Same skip-and-flag pattern as TimerTickHandler, using isCleaningUp for the cleanup
            // pass.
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
            catch (Exception ex)
            {
                Logger.Error(ex, "CleanupTimerHandler exception");
                // Reset the flag so the timer can try again next time
                isCleaningUp = false;
            }
        }

        /// <summary>
        /// Rebuilds each device queue so that it keeps only unexpired items, reports the removed
        /// ones as expired, and drops devices whose queue ends up empty. It runs synchronously even
        /// though it is declared async.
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
                    var validItems = new ConcurrentQueue<BluetoothQueueItem>();
                    var removedCount = 0;
                    var totalCount = 0;

                    // Draining, rebuilding and swapping the queue happen under the same lock that
                    // Enqueue uses to add items.
                    lock (queueLock)
                    {
                    // Dequeue everything and re-enqueue only valid
                    while (queue.TryDequeue(out var item))
                    {
                        totalCount++;
                        // Here an item whose expiry equals now also counts as expired, and a
                        // MinValue expiry counts as expired too, unlike the check in
                        // PopOutQueueAsync.
                        if (item.ExpiryTime <= now)
                        {
                            removedCount++;
                            // Sets the response message id for the expired action before the
                            // expiry is reported; the report itself is not awaited.
                            AssignOperationMessageId(item);
                            bluetoothDeviceService.ActionExpiredAsync(item.DeviceId, item.Operation, item.CancellationToken).ConfigureAwait(false);
                        }
                        else
                        {
                            validItems.Enqueue(item);
                        }
                    }

                    if (removedCount > 0)
                    {
                        Logger.Information("Device {DeviceDeviceId}: removed {RemovedCount}/{TotalCount} expired item(s) from the queue.",
                            device.deviceId, removedCount, totalCount);
                    }

                    // If the device still has valid items, reassign them back
                    // Otherwise, remove the device from the dictionary
                    if (!validItems.IsEmpty)
                    {
                        // Replaces the drained queue with a new one holding only the remaining
                        // items, in their original order.
                        deviceQueue[device] = validItems;
                    }
                    else
                    {
                        // Removing the key means the next Enqueue for this device creates a fresh
                        // queue through GetOrAdd.
                        if (deviceQueue.TryRemove(device, out _))
                        {
                            Logger.Information("Device {DeviceDeviceId}: queue is now empty. Removed from dictionary.", device.deviceId);
                        }
                    }

                    }

                    totalRemoved += removedCount;
                }

                Logger.Information("Periodic cleanup complete. Total expired items removed: {TotalRemoved}.", totalRemoved);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "CleanupExpiredItemsAsync exception");
            }
            finally
            {
                isCleaningUp = false;
            }
        }

        // --------------------------------------------------------------------------------
        // 5. Actions Limited time loop
        // --------------------------------------------------------------------------------
        private async Task FireActionsInLimitedTimeAsync(ConcurrentQueue<BluetoothQueueItem> queue, BluetoothDevice device)
        {
            // Set the time limit
            var endTime = DateTime.UtcNow.AddSeconds(sleepTimePerActionQueue);
            // Counts every call to PopOutQueueAsync, including expired items that were only
            // reported. Because the time check runs before each item, the last item can finish
            // after endTime.
            var itemsProcessed = 0;

            // Measure time dynamically
            while (DateTime.UtcNow <= endTime)
            {
                // If the queue is empty at any point, we can break early
                if (queue.IsEmpty)
                    break;

                // Each call takes at least 500 ms, so a 10-second window handles about 20 items at
                // most when the service calls return quickly.
                await PopOutQueueAsync(queue);
                itemsProcessed++;
            }

            if (itemsProcessed > 0)
            {
                Logger.Information(
                    "Processed {ItemsProcessed} items from queue within time limit ({SleepTimePerActionQueue}s).",
                    itemsProcessed, sleepTimePerActionQueue);
            }

            // Now update the next availability time
            UpdateAvailabilityTime(device);
        }

        /// <summary>
        /// Only "Middle" devices get a new AvailabilityTime. It is set both when the device is
        /// chosen and after its queue is drained, so the second call decides the next slot.
        /// </summary>
        private void UpdateAvailabilityTime(BluetoothDevice device)
        {
            if (device.AvailabilityGroup != "Middle") return;
            
            var random = new Random();
            var minTime = settings.AvailabilityMiddleMinTime;
            var maxTime = settings.AvailabilityMiddleMaxTime;
            // The upper bound of Random.Next is exclusive, so adding 1 makes the maximum
            // reachable: with 2 and 4 the result is 2, 3 or 4 hours.
            var randomHours = random.Next(minTime, maxTime + 1);

            device.AvailabilityTime = DateTime.UtcNow.AddHours(randomHours);
        }

        // --------------------------------------------------------------------------------
        // 6. Private Stuff
        // --------------------------------------------------------------------------------
        private async Task ProcessItemAsync(BluetoothQueueItem item)
        {
            // Routes an item by MessageId to the matching device service call. The result message
            // id is set on the operation before each call, and any exception is logged and
            // swallowed.
            try
            {
                Logger.Debug("Delaying 500 ms before processing");
                // A fixed pause before every dispatched item, which also limits how many items fit
                // into one drain window.
                await Task.Delay(TimeSpan.FromMilliseconds(500));

                Logger.Debug("Processing item: MessageId={ItemMessageId}, Payload={ItemPayload}", item.MessageId,
                    item.Payload);

                switch (item.MessageId)
                {
                    case "CheckIn":
                        {
                            // Each case sets the message id under which the result of this
                            // operation is labelled, and then calls the service with the item's
                            // own cancellation token.
                            item.Operation.OperationMessageId = "CompleteGet";
                            await bluetoothDeviceService.GetDeviceStateAsync(item.DeviceId, item.Operation,
                                item.CancellationToken);
                            break;
                        }
                    case "GetDeviceFiles":
                        {
                            item.Operation.OperationMessageId = "PrinterFileSystemListResult";
                            await bluetoothDeviceService.GetDeviceFolderAsync(item.DeviceId, item.Operation,
                                item.CancellationToken);
                            break;
                        }
                    case "GetDeviceCertificates":
                    {
                        item.Operation.OperationMessageId = "PrinterCertificatesListResult";
                        await bluetoothDeviceService.GetDeviceCertificatesAsync(item.DeviceId, item.Operation,
                            item.CancellationToken);
                        break;
                    }
                    case "Reboot":
                        {
                            item.Operation.OperationMessageId = "PrinterActionRestartResult";
                            await bluetoothDeviceService.RebootDeviceAsync(item.DeviceId, item.Operation,
                                item.CancellationToken);
                            break;
                        }
                    case "FactoryReset":
                        {
                            var installModel = JsonConvert.DeserializeObject<Dratavo.IoT.Simulators.Common.BluetoothDevice.Requests.BluetoothFactoryResetBody>(
                                item.Payload);
                            item.Operation.OperationMessageId = "PrinterActionResetResult";
                            await bluetoothDeviceService.FactoryResetAsync(item.DeviceId, installModel!, item.Operation,
                                item.CancellationToken);
                            break;
                        }
                    case "InstallFirmware":
                        {
                            var updateModel = JsonConvert.DeserializeObject<Dratavo.IoT.Simulators.Common.BluetoothDevice.Requests.BluetoothFirmwareUpdateRequest>(
                                item.Payload);

                            var downloadBody = new GenericThermal.Models.Bodies.DownloadFileBody { url = updateModel!.ContentUrl};

                            item.Operation.OperationMessageId = "MultiPackageFirmwareInstallResult";
                            await bluetoothDeviceService.InstallFirmwareAsync(item.DeviceId, downloadBody, item.Operation,
                                item.CancellationToken);
                            break;
                        }
                    case "Shutdown":
                        {
                            item.Operation.OperationMessageId = "PrinterActionShutdownResult";
                            await bluetoothDeviceService.ShutdownDeviceAsync(item.DeviceId, item.Operation,
                                item.CancellationToken);
                            break;
                        }
                    case "PrintTestPage":
                        {
                            item.Operation.OperationMessageId = "PrinterActionTestPrintResult";
                            await bluetoothDeviceService.PrintTestPageAsync(item.DeviceId, item.Operation,
                                item.CancellationToken);
                            break;
                        }
                    case "ChangeSettings":
                        // The payload is the JSON written by Enqueue, and it is deserialized back
                        // into the request type for this action.
                        var settingsForUpdate = JsonConvert.DeserializeObject<Dratavo.IoT.Simulators.Common.BluetoothDevice.Requests.ChangeSettingsModel>(
                            item.Payload);

                        // A new BluetoothDevice carries only Printing and Interface from the
                        // request to ChangeSettingsAsync.
                        var device = new BluetoothDevice
                        {
                            Printing = settingsForUpdate!.Printing,
                            Interface = settingsForUpdate!.Interface,
                        };

                        item.Operation.OperationMessageId = "PrinterConfigurationSetResult";
                        await bluetoothDeviceService.ChangeSettingsAsync(
                            item.DeviceId, device, item.Operation,
                            item.CancellationToken);
                        break;
                    case "UpdateCertificates":
                        {
                            var certUpdate = JsonConvert.DeserializeObject<Dratavo.IoT.Simulators.Common.BluetoothDevice.Requests.BluetoothCertificateUpdateRequest>(
                                item.Payload);

                            var updateCertBody = new GenericThermal.Models.Bodies.UpdateCertificatesBody
                            {
                                caUrl = certUpdate!.RootCertificateUrl,
                                clientUrl = certUpdate!.ClientCertificateUrl,
                                clientKeyUrl = certUpdate!.PrivateKeyUrl
                            };

                            item.Operation.OperationMessageId = "MultiPackageInstallResult";
                            await bluetoothDeviceService.UpdateCertificatesAsync(item.DeviceId, updateCertBody, item.Operation,
                                item.CancellationToken);
                            break;
                        }
                    // Ids with no case here are logged, and no service call is made for them.
                    default:
                        Logger.Error("Unknown messageId: {ItemMessageId}", item.MessageId);
                        break;
                }   
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "ProcessItemAsync exception");
            }
        }

        /// <summary>
        /// Chooses the response message id for an action that expired before it could run, so the
        /// expiry report is labelled for that kind of action.
        /// </summary>
        private void AssignOperationMessageId(BluetoothQueueItem item)
        {
            Logger.Debug("Processing item: MessageId={ItemMessageId}, Payload={ItemPayload}", 
                item.MessageId, item.Payload);

            // The ids mapped here differ from ProcessItemAsync. ChangeAllowedFileTypes,
            // UpdateRootCertificate and DownloadFile have cases only here, and
            // GetDeviceCertificates falls to the default, keeping whatever OperationMessageId it
            // already had.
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
        /// Each call gives a new operation with a fresh Guid token and the same initial status
        /// values; the token is what the log entries use to tie enqueue and processing together.
        /// </summary>
        private static Operation CreateOperation()
        {
            var operation = new Operation
            {
                OperationToken = Guid.NewGuid(),
                OperationStatus = 20,
                OperationStatusText = "Started",
            };
            Logger.Debug("Created new Operation: Token={OperationOperationToken}", operation.OperationToken);
            return operation;
        }
    }
}

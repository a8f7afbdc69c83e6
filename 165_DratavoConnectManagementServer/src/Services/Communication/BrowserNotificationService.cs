/*
 * Collects browser notifications raised by the public Send methods and forwards them to
 * WebSocketManager from one background loop. Messages first go into an in-memory active bag. When
 * the cache manager reports that its back buffers switched, that bag is set aside as the back
 * buffer. When it reports they synced, the back buffer, plus a device-state update for any changed
 * device or user ids, is written as one batch into a bounded channel that the loop drains. A
 * 30-second watchdog, restarted by each cache event, forces both steps if the events stop
 * arriving. Run starts the loop and the watchdog, and Dispose unhooks the events and cancels the
 * loop.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading.Channels;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.TransactionEngine.Communication;
using Serilog;

namespace Dratavo.Connect.ManagementServer.Services.Communication
{
    public class BrowserNotificationService : IBrowserNotificationService, IDisposable
    {
        /// <summary>
        /// A channel item holds either a whole bag of buffered messages or one single message with
        /// an optional recipient; if both are set, the loop sends the bag's messages first and then
        /// the single message.
        /// </summary>
        private record QueueItemToProcess(
            ConcurrentBag<(BrowserNotificationMessage Message, int? RecipientId)>? Buffer, // Batch of messages to process (as a single item)
            BrowserNotificationMessage? Message = null, // Single message to process
            int? UserId = null
        );

        /// <summary>
        /// Serializes the switch handler, the sync handler and the watchdog, so backBuffer is read,
        /// replaced and pushed by only one of them at a time.
        /// </summary>
        private readonly object orchestrationEventsLocker = new object();
        /// <summary>
        /// Capacity of the channel in items; a whole batched bag counts as one item, so this limits
        /// pending batches rather than individual messages.
        /// </summary>
        private const int MaxBufferLength = 100000;
        /// <summary>
        /// Used as both the first due time and the period of the watchdog, and again whenever a
        /// cache event restarts it.
        /// </summary>
        private const int WatchdogTimerIntervalMs = 30000;

        /// <summary>
        /// Guards only the reference held in activeBuffer: SendQueue reads it under the read lock,
        /// while the switch handler replaces it under the write lock.
        /// </summary>
        private ReaderWriterLockSlim activeBufferLocker;
        /// <summary>
        /// Bag of (message, recipient) pairs; a null recipient id makes the loop broadcast the
        /// message to all users, otherwise it goes to that one user.
        /// </summary>
        private ConcurrentBag<(BrowserNotificationMessage Message, int? RecipientId)> activeBuffer;
        /// <summary>
        /// Bag set aside by the last switch and waiting for the next sync event; it is null after
        /// start and again after each push to the channel.
        /// </summary>
        private ConcurrentBag<(BrowserNotificationMessage Message, int? RecipientId)>? backBuffer;
        /// <summary>
        /// Its single reader is BackgroundSyncLoopAsync; PushBackBufferToProcessing and
        /// SendNotificationMessageSkipBuffering are the writers, called from different threads.
        /// </summary>
        private Channel<QueueItemToProcess> buffersToProcess;
        /// <summary>
        /// Cancelled by Dispose, which ends the loop's wait in ReadAsync.
        /// </summary>
        private CancellationTokenSource buffersProcessingCts;
        /// <summary>
        /// Stays null until Run creates it.
        /// </summary>
        private Timer? watchdogTimer;
        private readonly ThrottledErrorLogger throttledErrorLogger;
        IClusterOrchestrationService ClusterOrchestrationService;
        ICacheManager CacheManager;

        /// <summary>
        /// Hands out the current active bag under the read lock so a caller never reads the
        /// reference mid-swap; the caller's Add happens after the lock is released.
        /// </summary>
        private ConcurrentBag<(BrowserNotificationMessage Message, int? RecipientId)> SendQueue
        {
            get
            {
                activeBufferLocker.EnterReadLock();
                try
                {
                    return activeBuffer;
                }
                finally
                {
                    activeBufferLocker.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Serilog logger tagged with this class as its source context, found by reflection on the
        /// current method's declaring type.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

        /// <summary>
        /// The cache events are subscribed here, before Run, so switches and syncs already move
        /// bags into the channel; those batches wait there until Run starts the reader.
        /// </summary>
        public BrowserNotificationService(IClusterOrchestrationService clusterOrchestrationService, ICacheManager cacheManager)
        {
            ClusterOrchestrationService = clusterOrchestrationService;
            CacheManager = cacheManager;
            activeBufferLocker = new ReaderWriterLockSlim();
            activeBuffer = [];
            // SingleWriter is false because event handlers, the watchdog thread and skip-buffering
            // callers may all write at once; SingleReader matches the one consumer loop.
            BoundedChannelOptions channelOptions = new BoundedChannelOptions(MaxBufferLength)
            {
                SingleReader = true,
                SingleWriter = false
            };

            throttledErrorLogger = new ThrottledErrorLogger(Log, 60);

            // The callback runs when the channel drops an item and reports it through
            // throttledErrorLogger.
            buffersToProcess = Channel.CreateBounded<QueueItemToProcess>(channelOptions, _ =>
            {
                throttledErrorLogger.TryReportError("Failed to enqueue notifications because the processing queue is full");
            });

            buffersProcessingCts = new CancellationTokenSource();
            CacheManager.CachesExternalSynchronization.OnBackBuffersSynced += CacheManagerCacheBuffersSyncedHandler;
            CacheManager.CachesExternalSynchronization.OnBackBuffersSwitched += CacheManagerDbCacheBuffersSwitchedHandler;
        }

        /// <summary>
        /// Registers the logoff handler, starts BackgroundSyncLoopAsync as a task that is not
        /// awaited, and then creates the watchdog, whose first firing comes after 30000 ms.
        /// </summary>
        public void Run()
        {
            ClusterOrchestrationService.RegisterLogoffUsersHandler(SendLogoffUsersRequest);
            Task.Factory.StartNew(BackgroundSyncLoopAsync, TaskCreationOptions.LongRunning);
            watchdogTimer = new Timer(WatchdogTimerHandler, null, WatchdogTimerIntervalMs, WatchdogTimerIntervalMs);
        }

        /// <summary>
        /// Cancelling the token ends the loop; messages still in the channel or in either bag are
        /// not sent afterwards.
        /// </summary>
        public void Dispose()
        {
            ClusterOrchestrationService.UnRegisterLogoffUsersHandler(SendLogoffUsersRequest);
            CacheManager.CachesExternalSynchronization.OnBackBuffersSynced -= CacheManagerCacheBuffersSyncedHandler;
            CacheManager.CachesExternalSynchronization.OnBackBuffersSwitched -= CacheManagerDbCacheBuffersSwitchedHandler;
            buffersProcessingCts.Cancel();
        }

        /// <summary>
        /// Sends straight to all users and awaits the send, bypassing the bags, the channel and the
        /// loop, so it waits for no cache event.
        /// </summary>
        public async Task SendImmediateWebServerStoppingNotificationAsync(bool isDueToFailoverSwitch)
        {
            await WebSocketManager.SendMessageToAllUsers(new BrowserNotificationMessage
            {
                MessageId = isDueToFailoverSwitch ? BrowserNotificationType.WebServerStoppingDueToFailoverSwitch : BrowserNotificationType.WebServerStopping
            });
        }

        /// <summary>
        /// A null recipient makes the loop broadcast this message.
        /// </summary>
        public void SendSimpleNotification(BrowserNotificationType id)
        {
            var message = new BrowserNotificationMessage
            {
                MessageId = id
            };

            // Adds to the active bag; the message is sent only after a later switch and sync, or
            // when the watchdog forces them.
            SendQueue.Add((message, null));
        }

        /// <summary>
        /// Queued for this single user rather than broadcast.
        /// </summary>
        public void SendSimpleNotificationToUser(BrowserNotificationType id, int userId)
        {
            var message = new BrowserNotificationMessage
            {
                MessageId = id
            };

            SendQueue.Add((message, userId));
        }

        /// <summary>
        /// Convert.ToInt32 stores the enum's numeric value as the error code.
        /// </summary>
        public void SendSimpleErrorNotification(BrowserNotificationType id, ErrorCode errorCode, string errorMsg)
        {
            var message = new BrowserNotificationMessage
            {
                MessageId = id,
                ErrorCode = Convert.ToInt32(errorCode),
                ActionMessage = errorMsg
            };

            SendQueue.Add((message, null));
        }

        /// <summary>
        /// A null userId broadcasts the message; the optional names stay null when they are not
        /// given.
        /// </summary>
        public void SendSimpleErrorNotificationToUser(
            BrowserNotificationType id,
            int? userId,
            ErrorCode errorCode,
            string errorMsg,
            string? deviceName = null,
            string? actionName = null,
            string? groupName = null,
            string? deviceType = null,
            string? protocolAdapter = null)
        {
            var message = new BrowserNotificationMessage
            {
                MessageId = id,
                ErrorCode = Convert.ToInt32(errorCode),
                ActionMessage = errorMsg,
                DeviceName = deviceName,
                ActionName = actionName,
                GroupName = groupName,
                DeviceTypeName = deviceType,
                ProtocolAdapterName = protocolAdapter
            };

            SendQueue.Add((message, userId));
        }

        /// <summary>
        /// DeviceName holds a count text, not names: for devices ["a","b","c"] and types ["X","Y"]
        /// it gives "3 devices" and "X,Y"; empty lists give "0 devices" and an empty type string.
        /// </summary>
        public void SendNewDevicesNotification(IList<string> devices, IList<string> types, string protocolAdapter, string protocol, string protocolInstance)
        {
            var message = new BrowserNotificationMessage
            {
                MessageId = BrowserNotificationType.ProcessedNewDeviceSuccess,
                DeviceName = $"{devices.Count} devices",
                DeviceTypeName = string.Join(",", types),
                ProtocolAdapterName = protocolAdapter,
                ProtocolName = protocol,
                ProtocolInstanceName = protocolInstance,
                FoundDevicesCount = devices.Count
            };
            SendQueue.Add((message, null));
        }

        public void SendApiRegisteredNotification(string protocolAdapter, string protocol, string protocolInstance)
        {
            var message = new BrowserNotificationMessage
            {
                MessageId = BrowserNotificationType.ProtocolAdapterApiRegistered,
                ProtocolAdapterName = protocolAdapter,
                ProtocolName = protocol,
                ProtocolInstanceName = protocolInstance
            };
            SendQueue.Add((message, null));
        }

        /// <summary>
        /// The adapter's error code is translated into the management error range by
        /// MapToManagementErrorCode before it is stored as an int.
        /// </summary>
        public void SendProtocolAdapterCustomAlertNotification(PACustomAlertMessage paCustomAlertMessage, string protocolAdapter, string protocol)
        {
            var message = new BrowserNotificationMessage
            {
                MessageId = BrowserNotificationType.ProtocolAdapterCustomAlert,
                ActionMessage = paCustomAlertMessage.Message,
                ProtocolAdapterName = protocolAdapter,
                ProtocolName = protocol,
                ErrorCode = (int)MapToManagementErrorCode(paCustomAlertMessage.ErrorCode)
            };
            SendQueue.Add((message, null));
        }

        /// <summary>
        /// Device names are joined with commas, so ["a","b"] becomes "a,b".
        /// </summary>
        public void SendUnidentifiedDevicesNotification(IList<string> devices, string protocolAdapter, string protocol, string protocolInstance)
        {
            var message = new BrowserNotificationMessage
            {
                MessageId = BrowserNotificationType.ProcessedNewDeviceFail,
                DeviceName = string.Join(",", devices),
                ProtocolAdapterName = protocolAdapter,
                ProtocolName = protocol,
                ProtocolInstanceName = protocolInstance
            };

            SendQueue.Add((message, null));
        }

        /// <summary>
        /// The caller's paState is used directly as the message type.
        /// </summary>
        public void SendProtocolAdapterConnectionNotification(ProtocolAdapter protocolAdapter, BrowserNotificationType paState)
        {
            var message = new BrowserNotificationMessage
            {
                MessageId = paState,
                ProtocolAdapterName = protocolAdapter.Name,
                ProtocolAdapterId = protocolAdapter.Id
            };

            SendQueue.Add((message, null));
        }

        public void SendLicenseThresholdBreachNotification(BrowserNotificationType licenseThreshold, int totalLicenseLimit, int thresholdCount, int approvedDeviceCount)
        {
            var message = new BrowserNotificationMessage
            {
                MessageId = licenseThreshold,
                TotalLicenseLimit = totalLicenseLimit,
                LicenseThresholdLimit = thresholdCount,
                ApprovedDeviceCount = approvedDeviceCount
            };

            SendQueue.Add((message, null));
        }

        /// <summary>
        /// ActionName falls back to ActionId when the response has no name, and a null adapter id
        /// is stored as 0.
        /// </summary>
        public void SendProtocolActionResponseNotification(ActionResponse response, int? protocolAdapterId, string protocolAdapter, string protocol, string protocolInstance, int? userId)
        {
            var browserNotificationType = response.Success
                ? BrowserNotificationType.ProtocolAdapterActionSuccess
                : BrowserNotificationType.ProtocolAdapterActionFail;
            var message = new BrowserNotificationMessage
            {
                MessageId = browserNotificationType,
                ActionName = response.ActionName == null ? response.ActionId : response.ActionName,
                ActionMessage = GetErrorMessage(response),
                ProtocolAdapterId = protocolAdapterId ?? 0,
                ProtocolAdapterName = protocolAdapter,
                ProtocolName = protocol,
                ProtocolInstanceName = protocolInstance
            };
            SendQueue.Add((message, userId));
        }

        public void SendProtocolActionNotification(BrowserNotificationType browserNotificationType, string action, int protocolAdapterId, string protocolAdapter, string protocol, string protocolInstance, int? userId)
        {
            var message = new BrowserNotificationMessage
            {
                MessageId = browserNotificationType,
                ActionName = action,
                ProtocolAdapterId = protocolAdapterId,
                ProtocolAdapterName = protocolAdapter,
                ProtocolName = protocol,
                ProtocolInstanceName = protocolInstance
            };
            SendQueue.Add((message, userId));
        }

        /// <summary>
        /// This overload has no protocol arguments and sets both protocol fields to empty strings;
        /// actionMessage is optional.
        /// </summary>
        public void SendProtocolActionNotification(BrowserNotificationType browserNotificationType, string action, int protocolAdapterId, string protocolAdapter, int? userId, string? actionMessage = null)
        {
            var message = new BrowserNotificationMessage
            {
                MessageId = browserNotificationType,
                ActionName = action,
                ProtocolAdapterId = protocolAdapterId,
                ProtocolAdapterName = protocolAdapter,
                ProtocolName = string.Empty,
                ProtocolInstanceName = string.Empty,
                ActionMessage = actionMessage
            };
            SendQueue.Add((message, userId));
        }

        /// <summary>
        /// A failed response always gives DeviceActionFail; a successful one gives
        /// DeviceActionStarted if it is long-running or a metatransaction response, otherwise
        /// DeviceActionSuccess. For example, Success=true and IsLongRunning=true gives
        /// DeviceActionStarted.
        /// </summary>
        public void SendDeviceActionResponseNotification(ActionResponse response, int deviceId, string deviceName, string type, string protocolAdapter, string protocol, string protocolInstance, uint transactionId, int? userId)
        {
            var browserNotificationType = BrowserNotificationType.DeviceActionFail;
            if (response.Success)
            {
                browserNotificationType = response.IsLongRunning || response.IsMetatransactionResponse
                    ? BrowserNotificationType.DeviceActionStarted
                    : BrowserNotificationType.DeviceActionSuccess;
            }
            var message = new BrowserNotificationMessage
            {
                MessageId = browserNotificationType,
                ActionName = response.ActionName,
                ActionMessage = GetErrorMessage(response),
                DeviceName = deviceName,
                DeviceTypeName = type,
                ProtocolAdapterName = protocolAdapter,
                ProtocolName = protocol,
                ProtocolInstanceName = protocolInstance,
                DeviceIds = new List<int> { deviceId },
                TransactionId = transactionId,
                AffectedUserIds = userId != null ? new List<int> { (int)userId } : null
            };
            SendQueue.Add((message, userId));
        }

        /// <summary>
        /// Nothing is sent when userId is null, so there is never a broadcast from this method.
        /// </summary>
        public void SendGlobalActionResultNotification(bool success, string description, int? deviceId, string? deviceName, string? actionName, int? userId, ErrorCode? errorCode, string? groupName = null)
        {
            if (userId == null)
            {
                return;
            }

            var browserNotificationType = success ? BrowserNotificationType.DeviceActionSuccess : BrowserNotificationType.GlobalActionFailure;
            // A null errorCode stays null instead of becoming 0.
            int? errorCodeValue = errorCode == null ? null : Convert.ToInt32(errorCode);
            var message = new BrowserNotificationMessage
            {
                MessageId = browserNotificationType,
                ActionName = actionName,
                ActionMessage = description,
                DeviceName = deviceName ?? "?",
                DeviceIds = deviceId == null ? null : new List<int> { (int)deviceId },
                ErrorCode = errorCodeValue,
                GroupName = groupName,
                AffectedUserIds = new List<int> { (int)userId }
            };
            SendQueue.Add((message, userId));
        }

        /// <summary>
        /// The type is always DeviceActionFail; device names are joined with commas and the id list
        /// is stored as passed.
        /// </summary>
        public void SendDeviceActionFailNotification(string actionName, string errorMsg, List<int> deviceIds, List<string> deviceNames, string type, string protocolAdapterName, string protocolName, string protocolInstanceName, int? userId)
        {
            var browserNotificationType = BrowserNotificationType.DeviceActionFail;
            var message = new BrowserNotificationMessage
            {
                MessageId = browserNotificationType,
                ActionName = actionName,
                ActionMessage = errorMsg,
                DeviceName = string.Join(",", deviceNames),
                DeviceTypeName = type,
                ProtocolAdapterName = protocolAdapterName,
                ProtocolName = protocolName,
                ProtocolInstanceName = protocolInstanceName,
                DeviceIds = deviceIds,
                AffectedUserIds = userId != null ? new List<int> { (int)userId } : null
            };
            SendQueue.Add((message, userId));
        }

        /// <summary>
        /// Uses the same type rule as SendDeviceActionResponseNotification but is broadcast and
        /// carries no affected user ids.
        /// </summary>
        public void SendDeviceActionResponseNotificationToAllUsers(ActionResponse response, int deviceId, string deviceName, string type, string protocolAdapter, string protocol, string protocolInstance)
        {
            var browserNotificationType = BrowserNotificationType.DeviceActionFail;
            if (response.Success)
            {
                browserNotificationType = response.IsLongRunning || response.IsMetatransactionResponse
                    ? BrowserNotificationType.DeviceActionStarted
                    : BrowserNotificationType.DeviceActionSuccess;
            }
            var message = new BrowserNotificationMessage
            {
                MessageId = browserNotificationType,
                ActionName = response.ActionName,
                ActionMessage = GetErrorMessage(response),
                DeviceName = deviceName,
                DeviceTypeName = type,
                ProtocolAdapterName = protocolAdapter,
                ProtocolName = protocol,
                ProtocolInstanceName = protocolInstance,
                DeviceIds = new List<int> { deviceId }
            };
            SendQueue.Add((message, null));
        }

        /// <summary>
        /// Skips the bags and goes straight into the channel, so it is sent as soon as the loop
        /// reads it; it is broadcast, and userIds appear only as AffectedUserIds in the message.
        /// </summary>
        public void SendPushNotificationForDevicesUpdate(IEnumerable<int> deviceIds, IEnumerable<int> userIds, IEnumerable<string> propertyIds)
        {
            var message = BuildDevicesUpdateNotificationMessage(deviceIds, userIds, propertyIds);
            SendNotificationMessageSkipBuffering(message, null);
        }

        public void SendStoredPropertyUpdateMessageToAllUsers(List<int> deviceTypeIds)
        {
            var message = new BrowserNotificationMessage
            {
                MessageId = BrowserNotificationType.StoredPropertyModified,
                DeviceTypeIds = deviceTypeIds
            };
            SendQueue.Add((message, null));
        }

        public void SendNetworkInventorySearchFinished(int reportId, string reportName, int foundCount, int newCount, int failPaCount, int userId, DateTimeOffset? prevSearchTime)
        {
            var message = new BrowserNotificationMessage
            {
                MessageId = BrowserNotificationType.NetworkInventorySearchFinished,
                ReportId = reportId,
                ReportName = reportName,
                FoundDevicesCount = foundCount,
                NewDevicesCount = newCount,
                FailedPaCount = failPaCount,
                ReportPreviousSearchTime = prevSearchTime
            };
            SendQueue.Add((message, userId));
        }

        /// <summary>
        /// One message is queued per error; an empty list queues nothing.
        /// </summary>
        public void SendSettingsCorruptedNotifcation(List<SettingRetrievalError> errors)
        {
            foreach (var error in errors)
            {
                var message = new BrowserNotificationMessage
                {
                    MessageId = BrowserNotificationType.SettingsCorrupted,
                    ErrorCode = Convert.ToInt32(error.ErrorCode),
                    ActionMessage = error.Parameter,
                    ActionName = error.Name
                };
                SendQueue.Add((message, null));
            }
        }

        public void SendProtocolBulkImportDevicesFinishedNotification(int totalCount, int failureCount, string detailMessage, string protocolAdapter, string protocol)
        {
            var message = new BrowserNotificationMessage
            {
                MessageId = BrowserNotificationType.BulkImportDevicesFinsihed,
                BulkImportDevicesTotalCount = totalCount,
                BulkImportDevicesFailureCount = failureCount,
                ActionMessage = detailMessage,
                ProtocolAdapterName = protocolAdapter,
                ProtocolName = protocol
            };
            SendQueue.Add((message, null));
        }

        /// <summary>
        /// Broadcast logoff with no explanation; it is registered with the orchestration service in
        /// Run and unregistered in Dispose using the same method group.
        /// </summary>
        public void SendLogoffUsersRequest()
        {
            var message = new BrowserNotificationMessage
            {
                MessageId = BrowserNotificationType.LogoutUsers
            };
            SendQueue.Add((message, null));
        }

        /// <summary>
        /// A null userIds queues nothing, and an empty sequence also queues nothing.
        /// </summary>
        public void SendLogoffUsersRequest(IEnumerable<int>? userIds, string? explanation)
        {
            if (userIds == null)
            {
                return;
            }

            var message = new BrowserNotificationMessage
            {
                MessageId = BrowserNotificationType.LogoutUsers,
                ActionMessage = explanation
            };

            // The same message instance is queued once per id, so a duplicate id queues it twice
            // for that user.
            foreach (var userId in userIds)
            {
                SendQueue.Add((message, userId));
            }
        }

        /// <summary>
        /// Nothing is sent for a null userId; the extended type separates this message from
        /// SendDeviceCertsUpdateNotification's otherwise matching one.
        /// </summary>
        public void SendDeviceCertsUpdateGeneratedNotification(int deviceId, string deviceName, int? userId)
        {
            if (userId == null)
            {
                return;
            }

            var browserNotificationMessage = new BrowserNotificationMessage
            {
                MessageId = BrowserNotificationType.DeviceCertsStatusUpdate,
                ExtendedType = BrowserNotificationExtendedType.CertAndCertAuthSentToRequester,
                DeviceIds = [deviceId],
                DeviceName = deviceName
            };
            SendQueue.Add((browserNotificationMessage, userId));
        }

        public void SendDeviceCertsUpdateNotification(int deviceId, string deviceName, int? userId)
        {
            if (userId == null)
            {
                return;
            }

            var browserNotificationMessage = new BrowserNotificationMessage
            {
                MessageId = BrowserNotificationType.DeviceCertsStatusUpdate,
                DeviceIds = [deviceId],
                DeviceName = deviceName
            };
            SendQueue.Add((browserNotificationMessage, userId));
        }

        public void SendActionConfigurationHasApplied(string configurationName, int deviceCount, int userId)
        {
            var message = new BrowserNotificationMessage
            {
                MessageId = BrowserNotificationType.ActionConfigurationHasApplied,
                ActionConfigurationName = configurationName,
                DevicesCount = deviceCount,
            };

            SendQueue.Add((message, userId));
        }

        /// <summary>
        /// Shared by the skip-buffering path and the sync handler; any of the id lists may be null
        /// and is stored as given.
        /// </summary>
        BrowserNotificationMessage BuildDevicesUpdateNotificationMessage(IEnumerable<int> deviceIds, IEnumerable<int>? userIds, IEnumerable<string>? propertyIds)
        {
            return new BrowserNotificationMessage
            {
                MessageId = BrowserNotificationType.DeviceStateUpdate,
                DeviceIds = deviceIds,
                AffectedUserIds = userIds,
                PropertyIds = propertyIds
            };
        }

        /// <summary>
        /// The default Buffer makes the loop take only the single-message branch; if the channel is
        /// full the message is logged as failed and not retried.
        /// </summary>
        private void SendNotificationMessageSkipBuffering(BrowserNotificationMessage message, int? userId)
        {
            if (!buffersToProcess.Writer.TryWrite(new QueueItemToProcess(default, message, userId)))
            {
                Log.Error("Failed to enqueue notifications to the processing queue");
            }
        }

        /// <summary>
        /// Runs on the cache switch event and from the watchdog, under orchestrationEventsLocker.
        /// </summary>
        private void CacheManagerDbCacheBuffersSwitchedHandler()
        {
            lock (orchestrationEventsLocker)
            {
                ResetWatchdogTimer();
                // Pushes any back buffer left from an earlier switch that had no sync in between,
                // so the swap below does not overwrite it.
                PushBackBufferToProcessing();

                // We do not need to protect the backBuffer because we assign the new activeBuffer under the write lock.
                // At this point, only the active method is writing to the activeBuffer.
                activeBufferLocker.EnterWriteLock();
                try
                {
                    // The old bag is kept for the next sync event rather than sent now, and a
                    // fresh empty bag takes new messages.
                    backBuffer = activeBuffer;
                    activeBuffer = [];
                }
                finally
                {
                    activeBufferLocker.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Runs on the cache sync event with the changed ids, and from the watchdog with nulls.
        /// </summary>
        private void CacheManagerCacheBuffersSyncedHandler(IEnumerable<int>? deviceIds, IEnumerable<int>? usersIds)
        {
            lock (orchestrationEventsLocker)
            {
                ResetWatchdogTimer();
                // Null and empty sequences both count as no change; a null backBuffer counts as no
                // pending notifications.
                bool deviceDataChanged = deviceIds?.Any() ?? false;
                bool userDataChanged = usersIds?.Any() ?? false;
                bool anyPendingNotifications = backBuffer?.Any() == true;
                if (!deviceDataChanged && !userDataChanged && !anyPendingNotifications)
                {
                    return;
                }

                // backBuffer can be null here only when some ids changed, so an empty bag is
                // created to carry the update message.
                backBuffer ??= [];

                if (deviceDataChanged | userDataChanged)
                {
                    // One broadcast DeviceStateUpdate carries both id lists; for example,
                    // deviceIds [4,7] and null usersIds give DeviceIds [4,7] and null
                    // AffectedUserIds, added beside the pending messages.
                    BrowserNotificationMessage browserUpdateMessage = BuildDevicesUpdateNotificationMessage(deviceIds, usersIds, null);
                    backBuffer.Add((browserUpdateMessage, null));
                }

                // Pushes the whole bag as one channel item and clears backBuffer.
                PushBackBufferToProcessing();
            }
        }

        /// <summary>
        /// Fires after 30000 ms with no cache event and again every 30000 ms while none arrive.
        /// Each handler takes the lock on its own, so a real event can run between the two calls
        /// below.
        /// </summary>
        private void WatchdogTimerHandler(object? state)
        {
            try
            {
                Log.Warning("UI notifications are delayed more than {WatchdogTimerIntervalMs}ms, forced push them", WatchdogTimerIntervalMs);

                // Moves the current active bag aside, pushing any older back buffer first.
                CacheManagerDbCacheBuffersSwitchedHandler();
                // Null ids mean only pending messages are pushed; if the bag just moved aside is
                // empty, nothing is written and that empty bag stays as backBuffer.
                CacheManagerCacheBuffersSyncedHandler(null, null);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to forced push UI notifications");
            }
        }
        private void ResetWatchdogTimer()
        {
            // watchdogTimer is null until Run is called
            watchdogTimer?.Change(WatchdogTimerIntervalMs, WatchdogTimerIntervalMs);
        }

        private async Task BackgroundSyncLoopAsync()
        {
            // Send failures for single messages are caught in SendWebSocketMessageAsync, so only
            // other exceptions reach the outer catch, which ends the loop and leaves the channel
            // without a reader.
            try
            {
                while (!buffersProcessingCts.IsCancellationRequested)
                {
                    QueueItemToProcess itemToProcess;
                    try
                    {
                        // Waits until an item arrives; cancellation by Dispose throws
                        // OperationCanceledException here, and the loop returns quietly.
                        itemToProcess = await buffersToProcess.Reader.ReadAsync(buffersProcessingCts.Token);
                    }
                    catch (OperationCanceledException)
                    {
                        return;
                    }

                    if (itemToProcess?.Buffer != null)
                    {
                        // Messages are sent one at a time, each awaited in turn, in the bag's
                        // enumeration order, which ConcurrentBag does not tie to insertion order.
                        foreach ((BrowserNotificationMessage browserMessage, int? userId) in itemToProcess.Buffer)
                        {
                            await SendWebSocketMessageAsync(browserMessage, userId);
                        }
                    }

                    if (itemToProcess?.Message != null)
                    {
                        await SendWebSocketMessageAsync(itemToProcess.Message, itemToProcess.UserId);
                    }
                }
            }
            catch (Exception ex)
            {
                // The background loop should not stop, as it will result in the browser notification service to be unavailable.
                Log.Fatal(ex, "Main loop to send browser notification is terminated");
                return;
            }
            // Reached only when the while condition sees cancellation between items; a
            // cancellation during ReadAsync returns earlier, without this log.
            Log.Debug("Main loop to send browser is stopped");
        }
        /// <summary>
        /// A null userId broadcasts the message, otherwise it goes to that one user; any exception
        /// is logged and that message is dropped without a retry.
        /// </summary>
        private async ValueTask SendWebSocketMessageAsync(BrowserNotificationMessage message, int? userId)
        {
            try
            {
                if (userId == null)
                {
                    await WebSocketManager.SendMessageToAllUsers(message);
                }
                else
                {
                    await WebSocketManager.SendMessageToUser(message, userId);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Browser notification {BrowserNotificationMessage} dropped due to exception:", message);
            }
        }

        /// <summary>
        /// Called only inside orchestrationEventsLocker, which is what keeps backBuffer consistent.
        /// </summary>
        private void PushBackBufferToProcessing()
        {
            // back buffer is null after start
            if (backBuffer != null)
            {
                // TryWrite does not wait, and it fails when the channel is full.
                if (!buffersToProcess.Writer.TryWrite(new QueueItemToProcess(backBuffer)))
                {
                    Log.Error("Failed to enqueue notifications to the processing queue");
                }
                // Cleared even when the write failed, so a batch that could not be queued is not
                // sent later.
                backBuffer = null;
            }
        }

        /// <summary>
        /// Picks the text for ActionMessage from the response's error code.
        /// </summary>
        private static string GetErrorMessage(ActionResponse response)
        {
            switch (response.ErrorCode)
            {
                // Success code 0 returns the response message, or an empty string when it is null.
                case 0:
                    return response.Message ?? string.Empty;

                // For this code the response message is returned unchanged.
                case 9:
                    return response.Message;

                default:
                    // Every other code is turned into text by ErrorCodesHelper.GetDescription, and
                    // the response message is ignored.
                    return ErrorCodesHelper.GetDescription(response.ErrorCode);
            }
        }

        private static ErrorCode MapToManagementErrorCode(PAErrorCode paErrorCode)
        {
            // NotDefined maps to the default code itself; other adapter codes are added as
            // offsets to it, so a value of 5 becomes PA_DefaultErrorCode + 5.
            return paErrorCode == PAErrorCode.NotDefined ?
                ErrorCode.ProtocolAdapterCustomErrorBase :
                ErrorCode.ProtocolAdapterCustomErrorBase + (int)paErrorCode;
        }
    }
}

using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Utilities.Messages;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;
using System;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.Extensions;

namespace Dratavo.Connect.Protocols.Stacks.Base
{
    public class NewDeviceHelper : IDisposable
    {
        /// <summary>
        /// Maximum time between batches being sent.
        /// </summary>
        public const int NewDevicesBatchSendingIntervalMs = 3000;
        
        /// <summary>
        /// The max number of devices to send at interval.
        /// </summary>
        public const int NewDevicesMaxNumDevicesPerMessage = 200;
        
        /// <summary>
        /// The max number of devices to send outside of discovery (manual or scheduled).
        /// </summary>
        public const int NewDevicesMaxNumDevicesPerMessageBurst = 600;
        
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType);
        private static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;
    #region Acknowledgement vars
        private const int DefaultMaxAckRetries = 3;
        private const int DefaultMaxQueueSize = 10;
        private const int DefaultAckTimeoutTimeSeconds = 15;
        
        private int MaxQueueSize { get; } = DefaultMaxQueueSize;

        private int AckTimeoutTimeSeconds { get; } = DefaultAckTimeoutTimeSeconds;

        private class AckWaitingInfo
        {
            public bool IsWaitingForAck { get; private set; }
            
            public uint AckId { get; private set; }
            
            public DateTimeOffset AckTimeoutTime { get; private set; }
            
            public int AttemptCount { get; private set; }

            public void SetInfo(uint ackId, DateTimeOffset ackTimeoutTime)
            {
                var previousAckId = AckId;
                var previousAckTimeoutTime = AckTimeoutTime;
                
                IsWaitingForAck = true;
                
                AckId = ackId;
                AckTimeoutTime = ackTimeoutTime;
                
                IncreaseAttemptCount();
                
                // The previous values are logged only when the entry was sent before. Clear resets
                // them but keeps AttemptCount, so retries keep counting across a clear.
                var setInfoMessage = previousAckId != 0 ||    
                                             previousAckTimeoutTime != DateTimeOffset.MinValue 
                    ? $"prevAckId={previousAckId}, prevTimeout={previousAckTimeoutTime:O}" 
                    : string.Empty;
                
                Log.Debug($"Updating acknowledgement information. {setInfoMessage} newAckId={ackId}, newTimeout={ackTimeoutTime:O} | attempt={AttemptCount}");
            }
            
            public void IncreaseAttemptCount() => AttemptCount++;

            public void Clear()
            {
                IsWaitingForAck = false;
                AckId = 0;
                AckTimeoutTime = DateTimeOffset.MinValue;
            }
        }
        
        // Dictionary containing unsent device status updates
        // Key is the device ID and API ID, value is a queue of status updates ordered by timestamp
        private Dictionary<(string deviceId, string apiId), PriorityQueue<(DiscoveredDevice deviceUpdate, AckWaitingInfo ackWaitingInfo), DateTime>> PendingDeviceStatusUpdatesWithTimestamp
            { get; } = new Dictionary<(string deviceId, string apiId), PriorityQueue<(DiscoveredDevice deviceUpdate, AckWaitingInfo ackWaitingInfo), DateTime>>();

        private Dictionary<uint, HashSet<(string deviceId, string apiId)>> PendingAcknowledgementsByAckId { get; } = new();
        private readonly object _pendingAcknowledgementsLock = new();
        
        private uint _prevAckId;
    #endregion
        
        private PeriodicTimer Timer { get; }
        private Channel<DiscoveredDevice> NewDeviceChannel { get; }
        private NewDeviceSettings NewDeviceSettings { get; }
        private Action<InputNG> SendMessageAction { get; }
        private TimeProvider TimeProvider { get; }
        private Action<IEnumerable<DiscoveredDevice>> NewDeviceCallback { get; }

        /// <summary>
        /// Helper class for managing new devices (or device state changes reported to PC for updating device cache).
        /// </summary>
        /// <param name="newDeviceSettings"></param>
        /// <param name="sendMessageAction"></param>
        /// <param name="timeProvider"></param>
        /// <param name="maxQueueSize"></param>
        /// <param name="ackTimeoutTimeSeconds"></param>
        /// <seealso cref="NewDeviceHelper(Dratavo.Connect.Protocols.Stacks.Base.NewDeviceSettings,System.Action{Dratavo.Connect.Protocols.Stacks.Base.ParserObjects.InputNG},System.TimeProvider,System.Action{System.Collections.Generic.IEnumerable{Dratavo.Connect.Protocols.Utilities.Messages.DiscoveredDevice}})"/>
        public NewDeviceHelper(NewDeviceSettings newDeviceSettings, Action<InputNG> sendMessageAction, TimeProvider timeProvider
            , int maxQueueSize, int ackTimeoutTimeSeconds, Action<IEnumerable<DiscoveredDevice>> newDeviceCallback = null) 
            : this(newDeviceSettings, sendMessageAction, timeProvider, newDeviceCallback)
        {
            MaxQueueSize = maxQueueSize;
            AckTimeoutTimeSeconds = ackTimeoutTimeSeconds;
        }
        
        /// <summary>
        /// Helper class for managing new devices (or device state changes reported to PC for updating device cache).
        /// </summary>
        /// <param name="newDeviceSettings"></param>
        /// <param name="sendMessageAction"></param>
        /// <param name="timeProvider"></param>
        /// <param name="newDeviceCallback">Optional callback for new devices (can be used by clients, who don't send them to the PC)</param>
        public NewDeviceHelper(NewDeviceSettings newDeviceSettings, Action<InputNG> sendMessageAction, TimeProvider timeProvider, Action<IEnumerable<DiscoveredDevice>> newDeviceCallback = null)
        {
            // Half of the total interval; a new batch is taken on every second tick
            var halfIntervalMs = newDeviceSettings.IntervalMilliseconds / 2d;
            
            Timer = new PeriodicTimer(TimeSpan.FromMilliseconds(halfIntervalMs), timeProvider);
            NewDeviceChannel = Channel.CreateUnbounded<DiscoveredDevice>();

            NewDeviceSettings = newDeviceSettings;
            SendMessageAction = sendMessageAction;
            TimeProvider = timeProvider;
            NewDeviceCallback = newDeviceCallback;
        
            // Processing starts at once; the loop ends when Dispose disposes the timer and
            // WaitForNextTickAsync returns false.
            Task.Run(ProcessNewDevicesTimerEventsAsync);
        }

        /// <summary>
        /// Writes device to channel.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        public async Task WriteDeviceToChannelAsync(DiscoveredDevice device, CancellationToken ct = default)
        {
            await NewDeviceChannel.Writer.WriteAsync(device, ct).ConfigureAwait(false);
        }

        public void Dispose()
        {
            Timer?.Dispose();
            // Completing the writer makes further WriteDeviceToChannelAsync calls fail; queued
            // updates are not flushed.
            NewDeviceChannel.Writer.TryComplete();
        }

        /// <summary>
        /// Handle an acknowledgement we received from the new device ack message
        /// Mark the device as not in progress ack sending and check the next set of devices
        /// Remove ackId from the ackId lookup dictionary.
        /// </summary>
        /// <param name="ackId"></param>
        public void OnAckReceived(uint ackId)
        {
            Log.Debug($"Acknowledgement ID {ackId} received");
            
            lock (_pendingAcknowledgementsLock)
            {
                RemoveAckInfoByAckIdInternal(ackId);
            }
        }

        public void OnTransactionEngineConnectionChange()
        {
            Log.Debug("Processing active TE connection change");
            
            // Clear ack-related info
            lock (_pendingAcknowledgementsLock)
            {
                // Heads sent under an ack id get their ack state reset so they are sent again on
                // the new connection; unsent updates stay queued.
                foreach (var queue in PendingDeviceStatusUpdatesWithTimestamp.Values)
                {
                    if (queue.TryPeek(out var head, out _) && head.ackWaitingInfo.IsWaitingForAck)
                    {
                        head.ackWaitingInfo.Clear();
                    }
                }

                PendingAcknowledgementsByAckId.Clear();
            }
        }

        private async Task ProcessNewDevicesTimerEventsAsync()
        {
            var takeNewBatch = false;
            while (await Timer.WaitForNextTickAsync().ConfigureAwait(false))
            {
                try
                {                    
                    ProcessTimerEvent(takeNewBatch);
                }
                catch (Exception ex)
                {
                    Log.Error("Exception when processing timer event", ex);
                }
                finally
                {
                    // Flipped in finally so the half-interval alternation holds even when a tick
                    // throws.
                    takeNewBatch = !takeNewBatch;
                }
            }
        }
        
        private void ProcessTimerEvent(bool takeNewBatch)
        {
            var messagesToBeSent = new List<InputNG>();
            var newDeviceList = new List<DiscoveredDevice>();
            
            lock (_pendingAcknowledgementsLock)
            {
                // Check if we can take a new batch
                if (takeNewBatch && NewDeviceChannel.Reader.Count > 0)
                {
                    Log.Debug($"Processing next batch of device status updates, queue size: {NewDeviceChannel.Reader.Count}");
                    // Take the device status updates, group by device ID + apiId
                    // and take the latest status update for each combination

                    // 1. Grouped by device ID + API ID
                    foreach (var latestDevicesGrouped in NewDeviceChannel.Reader.Flush().Take(NewDeviceSettings.MaxNumDevicesPerInterval).ToList()
                                 .GroupBy(d => new { d.ApiId, d.ApiInstanceAddress }))
                    {
                        // 2. For each device in the group
                        foreach (var deviceGroup in latestDevicesGrouped)
                        {
                            // Queues are keyed by device id and API id, so several updates for one
                            // device are sent one at a time, oldest timestamp first, each waiting
                            // for its own ack.
                            var key = (deviceGroup.Id, deviceGroup.ApiId);

                            // Add a new queue for device in PendingDeviceStatusUpdates if needed
                            var queue = PendingDeviceStatusUpdatesWithTimestamp.GetOrAdd(key, _ => new PriorityQueue<(DiscoveredDevice, AckWaitingInfo), DateTime>());

                            // Enforces the per-device queue limit by evicting the head when the queue is full
                            EnforceCapacityAndMaybeEvict(key, queue);
                            
                            // 3. Add the device to the approach queue to be sent out.
                            queue.Enqueue((deviceGroup, new AckWaitingInfo()), deviceGroup.Timestamp);
                        }
                    }
                }

                if (PendingDeviceStatusUpdatesWithTimestamp.Count > 0)
                {
                    Log.Debug($"Processing next set of pending status updates for {PendingDeviceStatusUpdatesWithTimestamp.Count} devices");
                }

                // Removals are collected and applied after the loop, because the dictionary cannot
                // change while its keys are enumerated.
                var ackIdsToRemove = new HashSet<uint>();
                var emptyKeysToRemove = new HashSet<(string deviceId, string apiId)>();
                var connectedUpdates = new List<DiscoveredDevice>();
                var disconnectedUpdates = new List<DiscoveredDevice>();

                // 4. For each queue, send the head device to NDC
                //    NDCs are grouped by API ID + API Instance ID, and sent in batches to be able to register an acknowledgement for all devices.
                foreach (var key in PendingDeviceStatusUpdatesWithTimestamp.Keys)
                {
                    var queue = PendingDeviceStatusUpdatesWithTimestamp[key];
                    
                    ProcessHeadForSendOrDrop(key, queue, ackIdsToRemove, emptyKeysToRemove, connectedUpdates, disconnectedUpdates);
                }
                
                // 5. Send NDC messages
                var messagesThatNeedAck = BuildDisconnectedMessagesWithAcknowledgment(disconnectedUpdates);
                var connectedMessagesThatNeedAck = BuildConnectedMessagesWithAcknowledgment(connectedUpdates);
                
                messagesToBeSent.AddRange(messagesThatNeedAck);
                messagesToBeSent.AddRange(connectedMessagesThatNeedAck);
                
                // Only connected updates reach the callback; disconnections are sent as messages
                // only.
                newDeviceList.AddRange(connectedUpdates); // List of device updates to callback

                // 6. Cleanups
                foreach (var ackId in ackIdsToRemove)
                {
                    RemoveAckInfoByAckIdInternal(ackId);
                }

                foreach (var key in emptyKeysToRemove)
                {
                    PendingDeviceStatusUpdatesWithTimestamp.Remove(key);
                }
            }
            
            // Send the new device list eventually
            if (newDeviceList.Count > 0)
            {
                NewDeviceCallback?.Invoke(newDeviceList);
            }
            
            // Send the new device messages
            foreach (var message in messagesToBeSent)
            {
                SendMessageAction.Invoke(message);
            }
        }

        /// <summary>
        /// Takes and groups device messages for sending.
        /// </summary>
        /// <param name="newDeviceStack"></param>
        /// <param name="apiInstanceAddress"></param>
        /// <param name="rmsgBuilderFunc"></param>
        /// <param name="maxNumberOfDevicesPerMessageBurst"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static List<T> GetAndBatchNewDeviceMessages<T>(ConcurrentStack<DiscoveredDevice> newDeviceStack, string apiInstanceAddress, Func<string, string, IEnumerable<DiscoveredDevice>, T> rmsgBuilderFunc, int maxNumberOfDevicesPerMessageBurst = NewDevicesMaxNumDevicesPerMessageBurst)
        {
            // Returns null rather than an empty list for a null or empty stack and on any
            // exception.
            if (newDeviceStack == null)
            {
                return null;
            }
            
            // The count is a snapshot; TryPopRange may return fewer, so only the first rtc slots
            // of the array are used.
            var newDevicesRtc = newDeviceStack.Count;
            if (newDevicesRtc == 0)
            {
                return null;
            }

            try
            {
                var rmsgs = new List<T>(); // response messages to send to PC

                // Take out as many devices from the queue, as allowed in one message
                var numDevicesToTake = Math.Min(newDevicesRtc, maxNumberOfDevicesPerMessageBurst);
                var discoveredDevices = new DiscoveredDevice[numDevicesToTake];
                var rtc = newDeviceStack.TryPopRange(discoveredDevices, 0, numDevicesToTake);
                
                var devicesGrouped = discoveredDevices.Take(rtc).GroupBy(d => d.ApiId).ToDictionary(g => g.Key, g => g.ToArray());
                foreach (var deviceTypeGroup in devicesGrouped)
                {
                    var apiId = deviceTypeGroup.Key;
                    var devices = deviceTypeGroup.Value;
                    // Each API id group is split into messages of at most
                    // NewDevicesMaxNumDevicesPerMessage. Example: 450 devices give messages of
                    // 200, 200 and 50.
                    for (var i = 0; i < devices.Length; i += NewDevicesMaxNumDevicesPerMessage)
                    {
                        var newDevicesArray = devices.Skip(i).Take(NewDevicesMaxNumDevicesPerMessage);
                        var rmsg = rmsgBuilderFunc.Invoke(apiId, apiInstanceAddress, newDevicesArray);
                        rmsgs.Add(rmsg);
                    }
                }
                
                return rmsgs;
            }
            catch (Exception ex)
            {
                Log.Error($"Exception when getting and batching new device messages: {ex.Message}");
            }

            return null;
        }
        
    #region Acknowledgement helpers
        
        /// <summary>
        /// Remove an ackId from the ackId -> (DeviceId, ApiId) lookup dictionary.
        /// And remove the device from PendingDeviceStatusUpdatesWithTimestamp.
        /// </summary>
        /// <param name="ackId"></param>
        /// <returns></returns>
        private void RemoveAckInfoByAckIdInternal(uint ackId)
        {
            // Unknown or already handled ack ids are ignored, so duplicate acks are harmless.
            if (!PendingAcknowledgementsByAckId.Remove(ackId, out var keys))
            {
                return;
            }

            foreach (var key in keys)
            {
                if (!PendingDeviceStatusUpdatesWithTimestamp.TryGetValue(key, out var queue))
                {
                    continue;
                }

                if (queue.TryPeek(out var head, out _) && head.ackWaitingInfo.IsWaitingForAck && head.ackWaitingInfo.AckId == ackId)
                {
                    queue.Dequeue();
                    
                    // Empty queues are removed so the send loop and the count log see only devices
                    // with pending updates.
                    if (queue.Count == 0)
                    {
                        PendingDeviceStatusUpdatesWithTimestamp.Remove(key);   
                    }
                }
            }
        }

        /// <summary>
        /// Register an acknowledgement for a new device that was sent.
        /// If ackId is 0, the device is already being acknowledged.
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="apiId"></param>
        /// <param name="ackId"></param>
        /// <returns>boolean, successfully registered acknowledgement.</returns>
        private bool TryRegisterAck(string deviceId, string apiId, out uint ackId)
        {
            ackId = 0;

            // DeviceId + apiId uniquely identifies a device
            var deviceKey = (deviceId, apiId);
            
            if (!CanRegisterAck(deviceKey, out var ackWaitingInfo))
            {
                return false;
            }

            // Generate a unique ackID
            ackId = GetNextAckId();

            PendingAcknowledgementsByAckId
                .GetOrAdd(ackId, _ => new HashSet<(string deviceId, string apiId)>(1))
                .Add(deviceKey);
        
            // Each successful registration counts as one attempt and resets the timeout from the
            // current time.
            ackWaitingInfo.SetInfo(ackId, TimeProvider.GetUtcNow() + TimeSpan.FromSeconds(AckTimeoutTimeSeconds));

            return true;
        }

        
        /// <summary>
        /// Register an acknowledgement for several new devices that were sent.
        /// These devices are likely inactive.
        /// </summary>
        /// <param name="devicesWithNoAckInProgress"></param>
        /// <param name="ackId"></param>
        /// <returns>boolean, successfully registered acknowledgements.</returns>
        private bool TryRegisterAckSeveral(IList<DiscoveredDevice> devicesWithNoAckInProgress, out uint ackId)
        {
            // Generate a unique ackID
            ackId = GetNextAckId();
            
            foreach (var disconnectedDevice in devicesWithNoAckInProgress)
            {
                // DeviceId + apiId uniquely identifies a device
                var deviceKey = (disconnectedDevice.Id, disconnectedDevice.ApiId);

                if (!CanRegisterAck(deviceKey, out var ackInfoToUpdate))
                {
                    Log.Warn($"Failed to register pending acknowledgement for device {disconnectedDevice.Id}, acknowledgement is likely already in progress");
                    continue;
                }

                PendingAcknowledgementsByAckId.GetOrAdd(ackId, _ => new HashSet<(string deviceId, string apiId)>())
                    .Add(deviceKey);
            
                ackInfoToUpdate.SetInfo(ackId, TimeProvider.GetUtcNow() + TimeSpan.FromSeconds(AckTimeoutTimeSeconds));
            }
            
            return true;
        }

        private bool CanRegisterAck((string DeviceId, string ApiId) deviceKey, out AckWaitingInfo ackInfoToUpdate)
        {
            ackInfoToUpdate = null;

            if (!PendingDeviceStatusUpdatesWithTimestamp.TryGetValue(deviceKey, out var queue)
                || !queue.TryPeek(out var head, out _))
            {
                return false;
            }

            // A head whose ack timed out can be registered again, which is how resends happen; a
            // head still inside its timeout blocks every newer update for that device.
            if (head.Item2.IsWaitingForAck
                && head.Item2.AckTimeoutTime > TimeProvider.GetUtcNow())
            {
                return false;
            }

            ackInfoToUpdate = head.Item2;
            return true;
        }

        private uint GetNextAckId()
        {
            var newAckId = Interlocked.Increment(ref _prevAckId);

            if (newAckId == 0)
            {
                newAckId = Interlocked.Increment(ref _prevAckId);   
            }
            
            return newAckId;
        }
        
        private List<DiscoveredDevice> FilterToDevicesWithNoAckInProgress(IEnumerable<DiscoveredDevice> allDevices)
        {
            return allDevices
                .Where(d => CanRegisterAck((d.Id, d.ApiId), out _))
                .ToList();
        }
        
        private IEnumerable<InputNG> BuildConnectedMessagesWithAcknowledgment(IList<DiscoveredDevice> connectedUpdates)
        {
            return connectedUpdates
                .GroupBy(d => new { d.ApiId, d.ApiInstanceAddress })
                .SelectMany(g => BuildConnectedMessagesWithAcknowledgement(
                    g.Key.ApiId,
                    g.Key.ApiInstanceAddress,
                    NewDeviceSettings,
                    g.OrderBy(d => d.Timestamp).ToList()));
        }

        private IEnumerable<InputNG> BuildDisconnectedMessagesWithAcknowledgment(IList<DiscoveredDevice> disconnectedUpdates)
        {
            // Disconnections are sent one message per device, each with its own ack id, oldest
            // first.
            return disconnectedUpdates
                .OrderBy(d => d.Timestamp)
                .Select(d => BuildDisconnectedMessageWithAcknowledgement(d.ApiId, d.ApiInstanceAddress, d))
                .Where(msg => msg != null);
        }
        
        private List<InputNG> BuildConnectedMessagesWithAcknowledgement(string apiId, string apiInstanceAddress, NewDeviceSettings newDeviceSettings, List<DiscoveredDevice> discoveredDevices)
        {
            var messages = new List<InputNG>();
            
            // Split the devices into batches (conditional on ApiId, ApiInstanceAddress)
            for (var i = 0; i < discoveredDevices.Count; i += newDeviceSettings.MaxNumDevicesPerMessage)
            {
                // Messages are built per API id and API instance address, so one ack id never
                // covers devices from different instances.
                var isConnectedDevices = FilterToDevicesWithNoAckInProgress(discoveredDevices
                        .Skip(i)
                        .Take(newDeviceSettings.MaxNumDevicesPerMessage))
                    .ToList();

                if (isConnectedDevices.Count == 0)
                {
                    continue;
                }

                // These connected devices do not have an ack currently being sent
                if (!TryRegisterAckSeveral(isConnectedDevices, out var ackId)) 
                {
                    Log.Error($"Failed to register pending acknowledgements for {isConnectedDevices.Count} devices");
                }
                else
                {
                    Log.Debug($"Registered pending acknowledgement for {isConnectedDevices.Count} devices, acknowledgement ID {ackId}");

                    var newDevicesMsgWithAck = BuildNewDevicesMessage(isConnectedDevices, apiId, apiInstanceAddress, ackId);
                    messages.Add(newDevicesMsgWithAck);
                }
            }
            
            return messages;
        }

        public static InputNG BuildNewDevicesMessage(IEnumerable<DiscoveredDevice> devices, string apiId, string apiInstanceAddress, uint ackId = 0)
        {
            return new InputNG("NewDevices", ConnectionInfo.Default, ConnectionStatusEvent.DeviceDiscovered, PAToMSMessageType.Alert)
            {
                NewDevices = JsonSerializer.SerializeToNode(devices, JsonSerializerOptions)?.AsArray(),
                TransactionId = TransactionHelper.GetTransactionId(),
                ApiId = apiId,
                ApiInstanceId = apiInstanceAddress,
                AckId = ackId,
            };
        }

        private InputNG BuildDisconnectedMessageWithAcknowledgement(string apiId, string apiInstanceAddress, DiscoveredDevice disconnectedDevice)
        {
            // On reconnect, 1 message per device
            if (!TryRegisterAck(disconnectedDevice.Id, disconnectedDevice.ApiId, out var ackId)) 
            {
                Log.Debug($"Failed to register pending acknowledgement for device {disconnectedDevice.Id}, acknowledgement is likely already in progress");
                return null;
            }

            Log.Debug($"Registered pending acknowledgement for device {disconnectedDevice.Id}, acknowledgement ID {ackId}");
            return new InputNG("Disconnected", ConnectionInfo.Default, ConnectionStatusEvent.DisconnectedMessage, PAToMSMessageType.Alert)
            {
                DeviceId = disconnectedDevice.Id,
                DeviceType = disconnectedDevice.Type,
                TransactionId = TransactionHelper.GetTransactionId(),
                ApiId = apiId,
                ApiInstanceId = apiInstanceAddress,
                AckId = ackId
            };
        }

        #endregion
        
        /// <summary>
        /// Drops the 'head'-status update if retries are exceeded for the transaction id.
        /// </summary>
        /// <returns>True, we dropped a device from the queue.</returns>
        private bool DropIfAttemptsExceeded(
            (string deviceId, string apiId) key,
            PriorityQueue<(DiscoveredDevice deviceUpdate, AckWaitingInfo ackWaitingInfo), DateTime> queue,
            out uint dropAckId)
        {
            dropAckId = 0;

            if (queue == null || !queue.TryPeek(out var head, out _))
            {
                return false;
            }

            if (head.ackWaitingInfo.AttemptCount <= DefaultMaxAckRetries || !head.ackWaitingInfo.IsWaitingForAck
                                                                         || head.ackWaitingInfo.AckTimeoutTime > TimeProvider.GetUtcNow())
            {
                return false;
            }
            
            // The drop itself is done by the caller through RemoveAckInfoByAckIdInternal, which
            // dequeues only a head whose AckId matches this id.
            dropAckId = head.ackWaitingInfo.AckId;
            // AttemptCount minus one is logged, which counts the resends after the first send.
            Log.Warn($"Dropped head after {head.ackWaitingInfo.AttemptCount-1} attempts | {key.deviceId} | ackId={dropAckId} (Timestamp Queue)");
            return true;
        }

        private void EnforceCapacityAndMaybeEvict((string deviceId, string apiId) key,
            PriorityQueue<(DiscoveredDevice deviceUpdate, AckWaitingInfo ackWaitingInfo), DateTime> queue)
        {
            // Runs before the new update is enqueued, so a queue at MaxQueueSize loses one entry
            // first. Example: with the default 10, an eleventh update arrives while 10 are queued.
            if (queue.Count < MaxQueueSize) 
            {
                return;
            }
        
            var head = queue.Peek();
        
            var ackId = head.ackWaitingInfo.AckId;
            // A head already sent with an ack is removed through its ack id, which also detaches
            // the whole batch registration for that id; only an unsent head is dequeued directly.
            if (ackId != 0)
            {
                RemoveAckInfoByAckIdInternal(ackId);
                return;
            }
        
            queue.Dequeue();
            if (queue.Count == 0)
            {
                PendingDeviceStatusUpdatesWithTimestamp.Remove(key);
            }
        }

        private void ProcessHeadForSendOrDrop((string deviceId, string apiId) key,
            PriorityQueue<(DiscoveredDevice deviceUpdate, AckWaitingInfo ackWaitingInfo), DateTime> queue,
            HashSet<uint> ackIdsToRemove, HashSet<(string deviceId, string apiId)> emptyKeysToRemove,
            List<DiscoveredDevice> connectedUpdates, List<DiscoveredDevice> disconnectedUpdates)
        {
            // A dropped head is not sent in this tick; the next head becomes eligible on a later
            // tick after the removal below.
            if (DropIfAttemptsExceeded(key, queue, out var dropAckId)) 
            {
                // Removal by ack id runs after the key loop, because it can remove dictionary
                // entries that are being enumerated.
                if (dropAckId != 0)
                {
                    ackIdsToRemove.Add(dropAckId);
                }
                else
                {
                    // A waiting head always has a nonzero id, so this branch is not reached by the
                    // check above; it still defers key removal until after the loop.
                    queue.Dequeue();
                    if (queue.Count == 0)
                    {
                        emptyKeysToRemove.Add(key);
                    }
                }

                return;
            }

            if (queue.TryPeek(out var head, out _))
            {
                var deviceUpdate = head.deviceUpdate;
                
                // Only add to a batch if the ack can be sent
                var deviceKey = (deviceUpdate.Id, deviceUpdate.ApiId);   
                if (!CanRegisterAck(deviceKey, out _))
                {
                    return;
                }

                if (deviceUpdate.IsDisconnected)
                {
                    disconnectedUpdates.Add(deviceUpdate);
                }
                else
                {
                    connectedUpdates.Add(deviceUpdate);
                }
            }
        }
    }
}

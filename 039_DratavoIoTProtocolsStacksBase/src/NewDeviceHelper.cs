/*
 * Buffers discovered-device status updates and sends them upstream as acknowledged messages, with
 * one update per device in flight at a time. Producers write devices into an unbounded channel. A
 * background loop driven by a periodic timer moves a capped batch from the channel into per-device
 * queues on every other tick, and on every tick it examines the head of each queue. Connected
 * heads are grouped into NewDevices messages that share one ack id per chunk, disconnected heads
 * get their own Disconnected message, and heads whose acks time out are resent until the retry
 * limit drops them. OnAckReceived removes the heads tied to an ack id, and all queue and ack state
 * is changed only under one lock, while messages and the callback go out after the lock is
 * released.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Channels;
using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.Json;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;
using Dratavo.IoT.Protocols.Utilities.Messages;
using Dratavo.IoT.Protocols.Utilities.PACommon;
using Dratavo.IoT.Protocols.Utilities.PACommon.Connections;
using static Dratavo.IoT.Common.Extensions.CollectionsPatternMatchExtensions;

namespace Dratavo.IoT.Protocols.Stacks.Base;

/// <summary>
/// Owns a timer and a channel, both released by Dispose. The loop starts in the constructor, so an
/// instance begins ticking as soon as it is built.
/// </summary>
public class NewDeviceHelper: IDisposable
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType!);
    public const int NewDevicesBatchSendingIntervalMs = 3000;

    /// <summary>
    /// Chunk size used by GetAndBatchNewDeviceMessages. The acknowledged path uses
    /// NewDeviceSettings.MaxNumDevicesPerMessage instead.
    /// </summary>
    public const int NewDevicesMaxNumDevicesPerMessage = 200;
    /// <summary>
    /// Default cap on how many devices one GetAndBatchNewDeviceMessages call pops. For example, 600
    /// devices of one API become three messages of 200.
    /// </summary>
    public const int NewDevicesMaxNumDevicesPerMessageBurst = 600;
    /// <summary>
    /// A head is dropped once its AttemptCount exceeds this and its latest send has timed out.
    /// Sends 1 to 4 are allowed, the fourth timeout drops it, and the log reports 3 attempts. This
    /// is a constant, not a constructor argument.
    /// </summary>
    private const int DefaultMaxAckRetries = 3;
    /// <summary>
    /// Per-device queue limit when the shorter constructor is used. EnforceCapacityAndMaybeEvict
    /// makes room once a queue reaches it.
    /// </summary>
    private const int DefaultMaxQueueSize = 10;
    /// <summary>
    /// Seconds a sent update waits for its ack before CanRegisterAck lets it be sent again.
    /// </summary>
    private const int DefaultAckTimeoutTimeSeconds = 15;

    private static readonly System.Text.Json.JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;

    /// <summary>
    /// Last ack id handed out. Only GetNextAckId changes it, atomically, and the counter wraps past
    /// uint.MaxValue.
    /// </summary>
    private uint _prevAckId;
    
    #region Acknowledgement Properties

    /// <summary>
    /// Ticks at half the configured interval. Disposing it ends the processing loop.
    /// </summary>
    private PeriodicTimer Timer { get; }

    /// <summary>
    /// Unbounded, so writers never wait for space. It is read only by ProcessTimerEvent, on batch
    /// ticks.
    /// </summary>
    private Channel<DiscoveredDevice> NewDeviceChannel { get; }
    
    private NewDeviceSettings NewDeviceSettings { get; }

    /// <summary>
    /// Invoked once per outgoing message, after the lock is released.
    /// </summary>
    private Action<InputNG> SendMessageAction { get; }
    /// <summary>
    /// Optional. It receives the connected devices selected on a tick, invoked outside the lock.
    /// </summary>
    private Action<IEnumerable<DiscoveredDevice>>? NewDeviceCallback { get; }

    /// <summary>
    /// The longer constructor overrides these two after the shorter constructor has already started
    /// the loop. The first tick only comes one interval later, and both values are read on each
    /// tick.
    /// </summary>
    private int MaxQueueSize { get;} = DefaultMaxQueueSize;
    private int AckTimeoutTimeSeconds { get;} = DefaultAckTimeoutTimeSeconds;
    
    /// <summary>
    /// Send state of one queued update. Only a queue head is ever registered, so entries behind it
    /// keep AckId 0 and IsWaitingForAck false until they reach the head.
    /// </summary>
    private class AckWaitingInfo
    {
        public bool IsWaitingForAck { get; private set; }
        public uint AckId { get; private set; }
        public DateTimeOffset AckTimeoutTime { get; private set; }
        
        /// <summary>
        /// Counts sends, not retries. Clear leaves it untouched, so resends after a connection
        /// change keep counting toward the drop limit.
        /// </summary>
        public int AttemptCount { get; private set; }

        /// <summary>
        /// Called under the lock each time the update is sent: it marks the entry waiting, stores
        /// the new id and deadline, and counts the attempt. A resend replaces the id, so an ack for
        /// the earlier id no longer matches.
        /// </summary>
        public void SetInfo(uint ackId, DateTimeOffset ackTimeoutTime)
        {
            var prevAckId = AckId;
            var prevAckTimeoutTime = AckTimeoutTime;

            IsWaitingForAck = true;
            AckId = ackId;
            AckTimeoutTime = ackTimeoutTime;
            
            IncreaseAttemptCount();
            
            // A fresh or cleared entry still holds 0 and DateTimeOffset.MinValue, the default, so
            // a first registration logs no previous values.
            var logInfo = (prevAckId, prevAckTimeoutTime) == (0u, DateTimeOffset.MinValue)
                ? string.Empty
                : $"prevAckId={prevAckId}, prevTimeout={prevAckTimeoutTime:O}";
            
            Log.Debug($"Updating acknowledgement information. {logInfo} newAckId={ackId}, newTimeout={ackTimeoutTime:O} | attempt={AttemptCount}");
        }

        public void IncreaseAttemptCount()
        {
            AttemptCount++;
        }

        /// <summary>
        /// Makes the entry sendable again at once, while AttemptCount is kept.
        /// </summary>
        public void Clear()
        {
            IsWaitingForAck = false;
            AckId = 0;
            AckTimeoutTime = DateTimeOffset.MinValue;
        }
    }

    #endregion

    /// <summary>
    /// Same as the shorter constructor, but with an explicit queue size and ack timeout.
    /// </summary>
    public NewDeviceHelper(
        NewDeviceSettings newDeviceSettings,
        Action<InputNG> sendMessageAction,
        int maxQueueSize,
        int ackTimeoutTimeSeconds,
        Action<IEnumerable<DiscoveredDevice>>? newDeviceCallback = null) : this(newDeviceSettings, sendMessageAction, newDeviceCallback)
    {
        MaxQueueSize = maxQueueSize;
        AckTimeoutTimeSeconds = ackTimeoutTimeSeconds;
    }

    public NewDeviceHelper(NewDeviceSettings newDeviceSettings, Action<InputNG> sendMessageAction, Action<IEnumerable<DiscoveredDevice>>? newDeviceCallback = null)
    {
        // Divide by 2 because we need half-time intervals to account from batch boundaries sometimes taking 2 intervals
        var intervalMs = newDeviceSettings.IntervalMilliseconds / 2.0;
        
        // For IntervalMilliseconds 3000 the timer ticks every 1500 ms. A new batch is read every
        // 3000 ms, while queue heads are checked every 1500 ms.
        Timer = new PeriodicTimer(TimeSpan.FromMilliseconds(intervalMs));
        NewDeviceChannel = Channel.CreateUnbounded<DiscoveredDevice>();
        NewDeviceSettings = newDeviceSettings;
        SendMessageAction = sendMessageAction;
        NewDeviceCallback = newDeviceCallback;
        
        // The returned task is not kept. The loop logs its own errors and ends when the timer is
        // disposed.
        Task.Run(ProcessNewDevicesTimerEventsAsync);
    }
    
    /// <summary>
    /// FIFO of pending updates per (Id, ApiId) for devices without a Timestamp. Only its head is
    /// ever in flight.
    /// </summary>
    private Dictionary<(string Id, string ApiId), Queue<(DiscoveredDevice Device, AckWaitingInfo AckInfo)>> PendingDeviceStatusUpdates { get; } = [];

    /// <summary>
    /// Pending timestamped updates per device, ordered so the earliest Timestamp is the head
    /// whatever order they arrived in. An update stamped T1 that arrives after one stamped T2, with
    /// T1 earlier, is sent first.
    /// </summary>
    private Dictionary<(string Id, string ApiId),  PriorityQueue<(DiscoveredDevice Device, AckWaitingInfo AckInfo), DateTime>> PendingDeviceStatusUpdatesWithTimestamp { get; } = [];

    /// <summary>
    /// Maps an ack id to the device keys whose heads were sent with it. A NewDevices chunk maps one
    /// id to many keys, and a Disconnected message maps one id to one key. Entries for superseded
    /// ids stay until that id is acked, evicted or cleared.
    /// </summary>
    private Dictionary<uint, HashSet<(string Id, string ApiId)>> PendingAcknowledgementsByAckId { get; } = [];

    /// <summary>
    /// Guards the three dictionaries and the AckWaitingInfo of queued entries. The private helpers
    /// that touch them expect it to be held.
    /// </summary>
    private readonly object _pendingAcknowledgementsLock = new();

    #region Public API

    /// <summary>
    /// Only enqueues; nothing is sent until a later batch tick reads the channel. After Dispose the
    /// writer is completed, and this call fails with an exception.
    /// </summary>
    public async Task WriteDeviceToChannelAsync(DiscoveredDevice device, CancellationToken ct = default)
    {
        await NewDeviceChannel.Writer.WriteAsync(device, ct).ConfigureAwait(false);
    }
    
    /// <summary>
    /// Disposing the timer makes WaitForNextTickAsync return false, which ends the loop. Completing
    /// the writer stops further writes.
    /// </summary>
    public void Dispose()
    {
        Timer?.Dispose();
        NewDeviceChannel.Writer.TryComplete();
    }

    /// <summary>
    /// An id that is unknown, already handled or cleared by a connection change has no effect.
    /// </summary>
    public void OnAckReceived(uint ackId)
    {
        Log.Debug($"Acknowledgement ID {ackId} received");
        
        lock (_pendingAcknowledgementsLock)
        {
            RemoveAckInfoByAckIdInternal(ackId);
        }
    }

    /// <summary>
    /// Forgets every in-flight ack. Heads become sendable again on the next tick, and acks still
    /// arriving for old ids find no entry and are ignored.
    /// </summary>
    public void OnTransactionEngineConnectionChange()
    {
        Log.Debug("Processing active TE connection change");
        
        lock (_pendingAcknowledgementsLock)
        {
            // Clear all acknowledgement information.
            foreach (var queue in PendingDeviceStatusUpdates.Values)
            {
                // Only heads can carry ack state, so clearing the heads is enough.
                if (queue.TryPeek(out var head))
                    head.AckInfo.Clear();
            }
            foreach (var queue3 in PendingDeviceStatusUpdatesWithTimestamp.Values)
            {
                if (queue3.TryPeek(out var head, out _))
                    head.AckInfo.Clear();
            }
            PendingAcknowledgementsByAckId.Clear();
        }
    }

    #endregion
    
    #region Private methods

    /// <summary>
    /// Runs on the thread pool for the helper's lifetime. takeNewBatch starts false and flips after
    /// every tick, so the first tick only processes queues and every second tick after that also
    /// reads a new batch.
    /// </summary>
    private async Task ProcessNewDevicesTimerEventsAsync()
    {
        var takeNewBatch = false;
        
        while (await Timer.WaitForNextTickAsync().ConfigureAwait(false))
        {
            // An exception is logged and the loop continues. The flip in finally keeps the
            // alternation even when a tick fails.
            try
            {
                ProcessTimerEvent(takeNewBatch);
            }
            catch(Exception ex)
            {
                Log.Error("Exception when processing timer event", ex);
            }
            finally
            {
                takeNewBatch = !takeNewBatch;
            }
        }
    }

    /// <summary>
    /// Handles one tick in two phases. Under the lock it moves a batch into the queues, inspects
    /// each head, registers acks and builds messages; after the lock it invokes the callback and
    /// the send action.
    /// </summary>
    private void ProcessTimerEvent(bool takeNewBatch)
    {
        var allOutgoingMessages = new List<InputNG>();
        var allConnectedDeviceUpdates = new List<DiscoveredDevice>();

        lock (_pendingAcknowledgementsLock)
        {
            if (takeNewBatch)
            {
                // An empty channel means no batch, even on a batch tick.
                if (NewDeviceChannel.Reader.Count > 0)
                {
                    Log.Debug($"Processing next batch of device status updates, queue size: {NewDeviceChannel.Reader.Count}");

                    // On alternate ticks, take the next batch from the queue
                    var newBatch = NewDeviceChannel.Reader
                        .Flush()
                        .Take(NewDeviceSettings.MaxNumDevicesPerInterval)
                        .ToList();

                    // Grouping only orders the enqueueing by API; each device still goes to its
                    // own key.
                    var groupedByApi = newBatch.GroupBy(d => new { d.ApiId, d.ApiInstanceAddress });
                    
                    foreach (var apiGroup in groupedByApi)
                    {
                        foreach (var device in apiGroup)
                        {
                            // The key is (Id, ApiId), so the same Id under two APIs gets separate
                            // queues.
                            var key = (device.Id, device.ApiId);
                            
                            // A key may end up with entries in both dictionaries. Lookups by key
                            // then check the FIFO dictionary first.
                            if (device.Timestamp.HasValue)
                            {
                                var queue3 = PendingDeviceStatusUpdatesWithTimestamp.GetOrAdd(key, _ => new PriorityQueue<(DiscoveredDevice Device, AckWaitingInfo AckInfo), DateTime>());
                                
                                // Makes room before the new entry is added.
                                EnforceCapacityAndMaybeEvict(key, queue3);
                                
                                // Each entry gets its own fresh AckWaitingInfo, which is
                                // registered only once the entry reaches the head.
                                queue3.Enqueue((device, new AckWaitingInfo()), device.Timestamp.Value);
                            }
                            else
                            {
                                var queue = PendingDeviceStatusUpdates.GetOrAdd(key, _ => new Queue<(DiscoveredDevice Device, AckWaitingInfo AckInfo)>());
                                
                                EnforceCapacityAndMaybeEvict(key, queue);
                                
                                queue.Enqueue((device, new AckWaitingInfo()));
                            }
                        }
                    }
                }
            }

            if (PendingDeviceStatusUpdates.Count > 0)
            {
                Log.Debug($"Processing next set of pending status updates for {PendingDeviceStatusUpdates.Count} devices");
            }

            // Accumulators per tick
            var ackIdsToRemove = new HashSet<uint>();
            // Key removals are collected here and applied after both loops, once no dictionary is
            // being enumerated.
            var emptyKeysToRemove = new HashSet<(string Id, string ApiId)>();
            var emptyKeysToRemoveWithTimestamp = new HashSet<(string Id, string ApiId)>();
            // Connected heads ready to send this tick; they are batched into shared-ack messages
            // below.
            var connectedUpdates = new List<DiscoveredDevice>();

            // Iterate over all queues. For each queue:
            // - If the device is still waiting for an ack after the timeout, send again.
            // - Else if the head can be acknowledged (free for this device), send a new status update
            foreach (var key in PendingDeviceStatusUpdates.Keys)
            {
                var queue = PendingDeviceStatusUpdates[key];

                // Heads are only examined and possibly registered here. Entries leave a queue only
                // through an ack, an eviction or a drop.
                ProcessHeadForSendOrDrop(key, queue, ackIdsToRemove, emptyKeysToRemove, connectedUpdates, allOutgoingMessages);
            }
            
            foreach (var key in PendingDeviceStatusUpdatesWithTimestamp.Keys)
            {
                var queue = PendingDeviceStatusUpdatesWithTimestamp[key];

                ProcessHeadForSendOrDrop(key, queue, ackIdsToRemove, emptyKeysToRemoveWithTimestamp, connectedUpdates, allOutgoingMessages);
            }

            // Build 'Connected' messages per (ApiId, ApiInstanceAddress)
            var connectedOutgoing = connectedUpdates
                .GroupBy(d => new { d.ApiId, d.ApiInstanceAddress })
                .SelectMany(g => BuildConnectedMessagesWithAcknowledgement(g.Key.ApiId, g.Key.ApiInstanceAddress, NewDeviceSettings, [.. g]));
            // AddRange enumerates the lazy query at this point, so ack registration for the
            // connected messages happens inside the lock.
            allOutgoingMessages.AddRange(connectedOutgoing);
            // Carries the connected devices past the lock for the callback.
            allConnectedDeviceUpdates.AddRange(connectedUpdates);

            // For queues that became empty, remove all their ack ids first
            foreach (var ackId in ackIdsToRemove)
            {
                // Removing by ack id dequeues the head of every device sent with that id, not only
                // the device that hit the retry limit.
                RemoveAckInfoByAckIdInternal(ackId);
            }

            // Then remove all keys that got empty after removing acks (if any exist)
            foreach (var key in emptyKeysToRemove)
            {
                PendingDeviceStatusUpdates.Remove(key);
            }
            foreach (var key in emptyKeysToRemoveWithTimestamp)
            {
                PendingDeviceStatusUpdatesWithTimestamp.Remove(key);
            }
        }
    
        // Runs outside the lock, so the callback and the sends do not delay OnAckReceived or other
        // callers waiting for the lock.
        if (allConnectedDeviceUpdates.Count > 0)
        {
            NewDeviceCallback?.Invoke(allConnectedDeviceUpdates);
        }
        
        foreach (var message in allOutgoingMessages)
        {
            // Disconnected messages, collected per head, go out before the NewDevices messages
            // added after them.
            SendMessageAction(message);
        }
    }

    // Fetch and batch new device messages from the discovered stack, max 200 per message
    public static List<T>? GetAndBatchNewDeviceMessages<T>(ConcurrentStack<DiscoveredDevice>? newDeviceStack,
                                                           string? apiInstanceAddress,
                                                           Func<string?, string?, IEnumerable<DiscoveredDevice>, T> rmsgBuilderFunc,
                                                           int maxNumberOfDevicesPerMessageBurst = NewDevicesMaxNumDevicesPerMessageBurst)
    {
        // Static and independent of the instance state. It pops up to
        // maxNumberOfDevicesPerMessageBurst devices, groups them by ApiId and builds one message
        // per chunk with the given builder. It returns null for a null or empty stack and on any
        // exception.
        if (newDeviceStack is null)
        {
            return null;
        }
        
        // Get the number of devices in the stack to grab
        var numDevices = newDeviceStack.Count;
        
        // There are no new devices to report
        if (numDevices is 0)
        {
            return null;
        }
        
        try
        {
            var rmsgs = new List<T>();
            
            // Limit the number of devices per burst
            var numDevicesToGet = Math.Min(numDevices, maxNumberOfDevicesPerMessageBurst);

            // Each message contains only devices from the same API
            var discoveredDevices = new DiscoveredDevice[numDevicesToGet];
            // The stack may shrink between Count and TryPopRange, so the returned count, not the
            // array length, tells how many slots were filled. Most recently pushed devices come
            // out first. With 650 devices, 600 are popped and 50 stay for the next call.
            var numOfDevicesPopped = newDeviceStack.TryPopRange(discoveredDevices, 0, numDevicesToGet);
            
            foreach (var (apiId, devices) in discoveredDevices.Take(numOfDevicesPopped)
                                                              .GroupBy(d => d.ApiId)
                                                              .ToDictionary(g => g.Key, g => g.ToArray()))
            {
                // With 450 popped devices of one API, i takes 0, 200 and 400, giving messages of
                // 200, 200 and 50 devices.
                for (var i = 0; i < devices.Length; i += NewDevicesMaxNumDevicesPerMessage)
                {
                    var rmsg = rmsgBuilderFunc(apiId, apiInstanceAddress, devices.Skip(i)
                                                                                 .Take(NewDevicesMaxNumDevicesPerMessage));
                    rmsgs.Add(rmsg);
                }
            }

            return rmsgs;
        }
        catch (Exception ex)
        {
            Log.Error($"Exception when getting and batching new device messages: {ex.Message}");
            return null;
        }
    }
    
    /// <summary>
    /// Expects the lock to be held. It removes the id's entry and, for each key under it, dequeues
    /// the head only if that head is still waiting for this exact id; a key whose queue empties is
    /// removed. A head sent as ack 5, timed out and resent as ack 9 stays when ack 5 arrives late,
    /// and only ack 9 removes it.
    /// </summary>
    private void RemoveAckInfoByAckIdInternal(uint ackId)
    {
        if (!PendingAcknowledgementsByAckId.Remove(ackId, out var pendingDevices))
        {
            return;
        }

        foreach (var device in pendingDevices)
        {
            var hasTimestamp = false;
            
            // The timestamp queue is only consulted when the key has no FIFO head, matching
            // CanRegisterAck.
            if (!PendingDeviceStatusUpdates.TryGetValue(device, out var queue) || 
                !queue.TryPeek(out var head))
            {
                if (!PendingDeviceStatusUpdatesWithTimestamp.TryGetValue(device, out var queue3) ||
                    !queue3.TryPeek(out head, out _))
                {
                    continue;
                }
                hasTimestamp = true;
            }
            
            if (!head.AckInfo.IsWaitingForAck || head.AckInfo.AckId != ackId)
            {
                continue;
            }
            
            if (hasTimestamp)
            {
                if (PendingDeviceStatusUpdatesWithTimestamp.TryGetValue(device, out var queue3))
                {
                    queue3.Dequeue();
                    if (queue3.Count == 0)
                        PendingDeviceStatusUpdatesWithTimestamp.Remove(device);
                }
            }
            else
            {
                queue!.Dequeue();
                if (queue.Count == 0)
                    PendingDeviceStatusUpdates.Remove(device);
            }
        }
    }

    /// <summary>
    /// Registers a single device's head under a fresh id, with a deadline AckTimeoutTimeSeconds
    /// from now. It fails, allocating no id, while the head's previous send is still within its
    /// deadline.
    /// </summary>
    private bool TryRegisterAck(string deviceId, string apiId, out uint ackId)
    {
        ackId = 0;
        var deviceKey = (deviceId, apiId);

        if (!CanRegisterAck(deviceKey, out var ackInfoToUpdate))
            {
                // Don't force ack for now when Ack is still in progress

                return false;
            }
        
            ackId = GetNextAckId();
        
            PendingAcknowledgementsByAckId.GetOrAdd(ackId, _ => new HashSet<(string Id, string ApiId)>(1)).Add(deviceKey);
        
            ackInfoToUpdate.SetInfo(ackId, DateTimeOffset.UtcNow + TimeSpan.FromSeconds(AckTimeoutTimeSeconds));
            
        return true;
    }

    /// <summary>
    /// All devices in one chunk share a single id. Devices whose head cannot be registered are
    /// skipped with a warning, and the method returns true whatever the loop skipped.
    /// </summary>
    private bool TryRegisterAckSeveral(IList<DiscoveredDevice> devicesWithNoAckInProgress, out uint ackId)
    {
        // Get unique ack ID for all devices
        ackId = GetNextAckId();
        
        // Go through all devices without ack extract
        foreach (var discoveredDevice in devicesWithNoAckInProgress)
        {
            var deviceKey = (discoveredDevice.Id, discoveredDevice.ApiId);
            
            if (!CanRegisterAck(deviceKey, out var ackInfoForDevice))
            {
                // Unexpected error...
                // This shouldn't happened since we calculate it ourselves. but currently we ignored it
                // Log warning but continue
                Log.Warn($"Failed to register pending acknowledgement for device {discoveredDevice.Id}, acknowledgement is likely already in progress");
                continue;
            }
            
            PendingAcknowledgementsByAckId.GetOrAdd(ackId, _ => []).Add(deviceKey);
        
            ackInfoForDevice.SetInfo(ackId, DateTimeOffset.UtcNow + TimeSpan.FromSeconds(AckTimeoutTimeSeconds));
        }
            
        return true;
    }

    /// <summary>
    /// Yields the head's AckWaitingInfo when the key has a head that is either not waiting or past
    /// its deadline, so a timed-out head becomes sendable again. A missing key or empty queue gives
    /// false. The FIFO head takes precedence over the timestamp head.
    /// </summary>
    private bool CanRegisterAck((string DeviceId, string ApiId) deviceKey, out AckWaitingInfo ackInfoToUpdate)
    {
        ackInfoToUpdate = null!;
            
        if (!PendingDeviceStatusUpdates.TryGetValue(deviceKey, out var queue) || 
            !queue.TryPeek(out var head))
        {
            if (!PendingDeviceStatusUpdatesWithTimestamp.TryGetValue(deviceKey, out var queue3) ||
                !queue3.TryPeek(out head, out _))
            {
                return false;
            }
        }
            
        if (head.AckInfo.IsWaitingForAck && head.AckInfo.AckTimeoutTime > DateTimeOffset.UtcNow)
        {
            return false;
        }

        ackInfoToUpdate = head.AckInfo;
        
        return true;
    }
    
    /// <summary>
    /// Skips 0 after the counter wraps, because AckId 0 means no ack in flight to Clear and to
    /// EnforceCapacityAndMaybeEvict.
    /// </summary>
    private uint GetNextAckId()
    {
        var next = Interlocked.Increment(ref _prevAckId);
        return next == 0 ? Interlocked.Increment(ref _prevAckId) : next;
    }
    
    /// <summary>
    /// Materialises the filter so the emptiness check and registration work on one fixed list.
    /// </summary>
    private IList<DiscoveredDevice> FilterToDevicesWithNoAckInProgress(IEnumerable<DiscoveredDevice> allDevices)
    {
        return allDevices.Where(d => CanRegisterAck((d.Id, d.ApiId), out _)).ToList();
    }
    
    /// <summary>
    /// Splits the group into chunks of MaxNumDevicesPerMessage, keeps only devices that can be
    /// registered, and gives each non-empty chunk its own ack id and message. For 450 devices and a
    /// limit of 200, chunks of 200, 200 and 50 give three messages with three ids.
    /// </summary>
    private List<InputNG> BuildConnectedMessagesWithAcknowledgement(string apiId, string apiInstanceAddress, NewDeviceSettings newDeviceSettings, List<DiscoveredDevice> discoveredDevices)
    {
        var msgs = new List<InputNG>();
        
        for (var i = 0; i < discoveredDevices.Count; i += newDeviceSettings.MaxNumDevicesPerMessage)
        {
            var filteredDevices = FilterToDevicesWithNoAckInProgress(discoveredDevices.Skip(i).Take(newDeviceSettings.MaxNumDevicesPerMessage));
            
            if(filteredDevices.Count is 0)
            {
                // No devices left to process
                continue;
            }
            
            if (!TryRegisterAckSeveral(filteredDevices, out var ackId))
            {
                // Unexpected error...
                // This shouldn't happened since we calculate it ourselves. but currently we ignored it
                // Log error but continue
                Log.Error($"Failed to register pending acknowledgements for {filteredDevices.Count} devices");
                continue;
            }
            
            Log.Debug($"Registered pending acknowledgement for {filteredDevices.Count} devices, acknowledgement ID {ackId}");
            // The message carries the filtered devices as a JSON array with the chunk's ack id, so
            // one ack clears every device in it.
            var msg = new InputNG(MessageType.NewDevices, ConnectionInfo.Default, ConnectionStatusEvent.Connected) 
            {
                NewDevices = JsonSerializer.SerializeToNode(filteredDevices, JsonSerializerOptions)?.AsArray(),
                TransactionId = TransactionHelper.GetTransactionId(),
                ApiId = apiId,
                ApiInstanceId = apiInstanceAddress,
                AckId = ackId
            };
            
            msgs.Add(msg);
        }
        
        return msgs;
    }
    
    /// <summary>
    /// Unlike connected updates, each disconnected device gets its own message and id. Null means
    /// its previous send is still within its deadline, and the head is tried again on a later tick.
    /// </summary>
    private InputNG? BuildDisconnectedMessageWithAcknowledgement(string apiId, string apiInstanceAddress, DiscoveredDevice disconnectedDevice)
    {
        if(!TryRegisterAck(disconnectedDevice.Id, disconnectedDevice.ApiId, out var ackId))
        {
            Log.Debug($"Failed to register pending acknowledgement for device {disconnectedDevice.Id}, acknowledgement is likely already in progress");
            return null;
        }

        Log.Debug($"Registered pending acknowledgement for device {disconnectedDevice.Id}, acknowledgement ID {ackId}");
        var msg = new InputNG("Disconnected", ConnectionInfo.Default, ConnectionStatusEvent.Disconnected) 
        {
            DeviceId = disconnectedDevice.Id,
            DeviceType = disconnectedDevice.Type,
            TransactionId = TransactionHelper.GetTransactionId(),
            ApiId = apiId,
            ApiInstanceId = apiInstanceAddress,
            AckId = ackId
        };
        
        return msg;
    }

    // Returns true if the head should be dropped (attempt count exceeded)
    private bool DropIfAttemptsExceeded((string Id, string ApiId) key, Queue<(DiscoveredDevice Device, AckWaitingInfo AckInfo)>? queue, out uint dropAckId)
    {
        dropAckId = 0;

        if (queue is null || !queue.TryPeek(out var head))
        {
            return false;
        }

        // True only when more than DefaultMaxAckRetries sends were made and the last one is
        // waiting past its deadline. With the limit 3, the head is sent four times and dropped on
        // the first tick after the fourth timeout.
        if (head.AckInfo.AttemptCount <= DefaultMaxAckRetries || !head.AckInfo.IsWaitingForAck || head.AckInfo.AckTimeoutTime > DateTimeOffset.UtcNow)
        {
            return false;
        }

        // The id is handed back so the caller removes the head through the ack path, which also
        // dequeues every other device sent with the same id.
        dropAckId = head.AckInfo.AckId;
				
        Log.Warn($"Dropped head after {head.AckInfo.AttemptCount - 1} attempts | {key.Id} | ackId={dropAckId}" +
                         $" (Non Timestamp)");

        return true;
    }
    
    private bool DropIfAttemptsExceeded((string Id, string ApiId) key, PriorityQueue<(DiscoveredDevice Device, AckWaitingInfo AckInfo), DateTime> queue, out uint dropAckId)
    {
        dropAckId = 0;

        if (queue is null || !queue.TryPeek(out var head, out _))
        {
            return false;
        }

        // Applies the same rule as the FIFO overload, to the timestamp-ordered head.
        if (head.AckInfo.AttemptCount <= DefaultMaxAckRetries || !head.AckInfo.IsWaitingForAck || head.AckInfo.AckTimeoutTime > DateTimeOffset.UtcNow)
        {
            return false;
        }

        dropAckId = head.AckInfo.AckId;
				
        Log.Warn($"Dropped head after {head.AckInfo.AttemptCount - 1} attempts | {key.Id} | ackId={dropAckId}" +
                         $" (Timestamp Queue)");

        return true;
    }

    // Make room for one more element in the given queue according to the max queue size rules
    private void EnforceCapacityAndMaybeEvict((string Id, string ApiId) key, Queue<(DiscoveredDevice Device, AckWaitingInfo AckInfo)> queue)
    {
        // With the default limit 10, a queue already holding 10 entries loses its head before the
        // eleventh is added.
        if (queue.Count < MaxQueueSize)
            return;

        var headToDrop = queue.Peek();
        var headAckId = headToDrop.AckInfo.AckId;
        // A head that was sent is removed through its ack id, which also dequeues the heads of
        // other devices sent with that id.
        if (headAckId != 0)
        {
            // Let the ACK do the removal so we keep the queue in sync
            RemoveAckInfoByAckIdInternal(headAckId);
            return;
        }

        // Hard drop when no ack in progress
        queue.Dequeue();
        if (queue.Count == 0)
        {
            PendingDeviceStatusUpdates.Remove(key);
        }
    }
    
    // Make room for one more element in the given queue according to the max queue size rules
    private void EnforceCapacityAndMaybeEvict((string Id, string ApiId) key, PriorityQueue<(DiscoveredDevice Device, AckWaitingInfo AckInfo), DateTime> queue)
    {
        // Applies the same eviction rule as the FIFO overload. Here the head, and so the entry
        // evicted, is the one with the earliest Timestamp.
        if (queue.Count < MaxQueueSize)
            return;

        var headToDrop = queue.Peek();
        var headAckId = headToDrop.AckInfo.AckId;
        if (headAckId != 0)
        {
            // Let the ACK do the removal so we keep the queue in sync
            RemoveAckInfoByAckIdInternal(headAckId);
            return;
        }

        // Hard drop when no ack in progress
        _ = queue.Dequeue();
        if (queue.Count == 0)
        {
            PendingDeviceStatusUpdatesWithTimestamp.Remove(key);
        }
    }
    
    // Process head for send or drop, possibly modifying shared collections
    private void ProcessHeadForSendOrDrop((string Id, string ApiId) key,
                                          Queue<(DiscoveredDevice Device, AckWaitingInfo AckInfo)> queue,
                                          HashSet<uint> ackIdsToRemove,
                                          HashSet<(string Id, string ApiId)> emptyKeysToRemove,
                                          List<DiscoveredDevice> connectedUpdates,
                                          List<InputNG> outgoingMessages)
    {
        // If ACK exceeded the timeout and number of retries exceeded, satisfy the device and remove ack info there
        if (DropIfAttemptsExceeded(key, queue, out var dropAckId))
        {
            // The ack id is deferred to ackIdsToRemove, so heads are only dequeued after every
            // head has been examined this tick.
            if (dropAckId != 0)
            {
                ackIdsToRemove.Add(dropAckId);
                return;
            }
            else
            {
                queue.Dequeue();
                if (queue.Count == 0)
                {
                    emptyKeysToRemove.Add(key);
                }
                return;
            }
        }
        
        // A head that was not dropped is sent or left waiting. Connected heads are only collected
        // here and registered later in BuildConnectedMessagesWithAcknowledgement, while a
        // disconnected head is registered and its message built at once.
        if (!queue.TryPeek(out var head))
        {
            return;
        }
        
        var device = head.Device;

        if (!device.IsDisconnected)
        {
            // Skips a head whose send is still within its deadline. A timed-out head passes and is
            // resent later with a new id and an incremented AttemptCount.
            if(!CanRegisterAck((device.Id, device.ApiId), out _))
            {
                // Don't force ack for now when Ack is still in progress
                
                return;
            }
            
            connectedUpdates.Add(device);
        }
        else
        {
            // Passes the device's own ApiId and ApiInstanceAddress, so each Disconnected message
            // is addressed per device.
            var disconnectedMessage = BuildDisconnectedMessageWithAcknowledgement(device.ApiId, device.ApiInstanceAddress, device);
            if(disconnectedMessage is not null)
            {
                outgoingMessages.Add(disconnectedMessage);
            }
        }
    }
    
    private void ProcessHeadForSendOrDrop((string Id, string ApiId) key,
                                          PriorityQueue<(DiscoveredDevice Device, AckWaitingInfo AckInfo), DateTime> queue,
                                          HashSet<uint> ackIdsToRemove,
                                          HashSet<(string Id, string ApiId)> emptyKeysToRemove,
                                          List<DiscoveredDevice> connectedUpdates,
                                          List<InputNG> outgoingMessages)
    {
        // If ACK exceeded the timeout and number of retries exceeded, satisfy the device and remove ack info there
        if (DropIfAttemptsExceeded(key, queue, out var dropAckId))
        {
            // Handled as in the FIFO overload, with its own set of empty keys so each dictionary
            // is cleaned separately.
            if (dropAckId != 0)
            {
                ackIdsToRemove.Add(dropAckId);
                return;
            }
            else
            {
                queue.Dequeue();
                if (queue.Count == 0)
                {
                    emptyKeysToRemove.Add(key);
                }
                return;
            }
        }
        
        // TryPeek returns the entry with the earliest Timestamp, so that update is the one sent.
        if (!queue.TryPeek(out var head, out _))
        {
            return;
        }
        
        var device = head.Device;

        if (!device.IsDisconnected)
        {
            // Registration is checked by key, and CanRegisterAck prefers the FIFO queue. If the
            // key also has a FIFO head, that head's state decides here.
            if(!CanRegisterAck((device.Id, device.ApiId), out _))
            {
                // Don't force ack for now when Ack is still in progress
                
                return;
            }
            
            connectedUpdates.Add(device);
        }
        else
        {
            var disconnectedMessage = BuildDisconnectedMessageWithAcknowledgement(device.ApiId, device.ApiInstanceAddress, device);
            if(disconnectedMessage is not null)
            {
                outgoingMessages.Add(disconnectedMessage);
            }
        }
    }
    #endregion
}

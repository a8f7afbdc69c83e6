/*
 * Delays newly discovered devices and reports them in rate-limited batches. Add stamps each device
 * with a due time (now plus the after-registration delay) and queues it. A background loop,
 * started by the constructor, wakes on a periodic timer and takes the due devices from the head of
 * the queue. It groups them by API ID and instance address, splits each group into messages and
 * passes each message to the send callback. The queue is the only state that callers of Add and
 * the timer loop share, and Dispose stops the timer, which ends the loop.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Text.Json.Serialization;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Utilities.Messages;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using static Dratavo.Connect.Protocols.Stacks.Base.NewDeviceHelper;

namespace Dratavo.Connect.Protocols.Stacks.Base;

public class NewDeviceNotifier : IDisposable
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType!);
    private readonly ConcurrentQueue<PendingItem> _itemsQueue = new();
    private readonly TimeSpan _delay;
    private PeriodicTimer Timer { get; }
    private NewDeviceSettings NewDeviceSettings { get; }
    private Action<InputNG> SendMessageAction { get; }
    private TimeProvider TimeProvider { get; }

    /// <summary>
    /// The interval must be positive, because PeriodicTimer rejects a zero or negative period; the
    /// timer also runs on the given TimeProvider, so tests can advance time by hand.
    /// </summary>
    public NewDeviceNotifier(NewDeviceSettings newDeviceSettings, Action<InputNG> sendMessageAction, TimeProvider timeProvider)
    {
        var periodInMilliSeconds = (double)newDeviceSettings.IntervalMilliseconds;
        Timer = new(TimeSpan.FromMilliseconds(periodInMilliSeconds), timeProvider);
        NewDeviceSettings = newDeviceSettings;
        SendMessageAction = sendMessageAction;
        TimeProvider = timeProvider;
        _delay = TimeSpan.FromSeconds(newDeviceSettings.AfterRegistrationDelaySeconds);

        // The task is not kept, so the loop's end is observed only through the timer being
        // disposed.
        _ = Task.Run(ProcessNewDevicesTimerEventsAsync);
    }

    public void Add(DiscoveredDevice message)
    {
        var dueAtUtc = TimeProvider.GetUtcNow() + _delay;
        _itemsQueue.Enqueue(new (message, dueAtUtc));
    }

    private async Task ProcessNewDevicesTimerEventsAsync()
    {
        // WaitForNextTickAsync returns false once the timer is disposed, which is how Dispose ends
        // this loop.
        while (await Timer.WaitForNextTickAsync().ConfigureAwait(false))
        {
            try
            {
                // Catching here keeps one failed tick from ending the loop for good.
                ProcessTimerEvent();
            }
            catch (Exception ex)
            {
                Log.Error("Exception when processing timer event", ex);
            }
        }
    }

    private void ProcessTimerEvent()
    {
        List<DiscoveredDevice>? devicesDueNow = null;

        var now = TimeProvider.GetUtcNow();

        // Dequeue the heads that are due (FIFO)
        var countToConsider = Math.Min(_itemsQueue.Count, NewDeviceSettings.MaxNumDevicesPerInterval);
        // With the defaults of 300 devices per interval and 3000 ms, at most 300 devices leave per
        // tick, about 100 per second, and a setting of zero or less sends nothing. Every item gets
        // the same delay, so while the clock does not move backwards the queue stays ordered by
        // due time, and stopping at the first head not yet due skips nothing that is due.
        for (var i = 0; i < countToConsider; i++)
        {
            if (!_itemsQueue.TryPeek(out var head) || head.DueAtUtc > now)
            {
                break;
            }

            // Only this loop and Dispose take items out, so the item dequeued here is the head
            // just peeked.
            if (!_itemsQueue.TryDequeue(out _))
            {
                Log.Error($"Dequeued item {i} failed");
                break;
            }

            devicesDueNow ??= new List<DiscoveredDevice>();
            devicesDueNow.Add(head.Device);
        }

        if (devicesDueNow is null || devicesDueNow.Count == 0)
        {
            return;
        }

        IEnumerable<InputNG> messages = [];
        try
        {
            Log.Info($"Sending {devicesDueNow.Count} due NewDevices messages");
            messages = BuildConnectedMessagesWithAcknowledgment(devicesDueNow);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Log.Error("Failed to send due NewDevices messages", ex);
        }

        foreach (var messageToSend in messages)
        {
            SendMessageAction(messageToSend);
        }
    }

    private IEnumerable<InputNG> BuildConnectedMessagesWithAcknowledgment(IList<DiscoveredDevice> connectedUpdates)
    {
        // Devices from two API instances in one tick give at least two messages even if they would
        // fit in one, and within each group devices are sent in Timestamp order.
        return connectedUpdates.GroupBy(d => (d.ApiId, d.ApiInstanceAddress))
            .SelectMany(g => BuildConnectedMessagesWithAcknowledgement(g.Key.ApiId, g.Key.ApiInstanceAddress, NewDeviceSettings, g.OrderBy(d => d.Timestamp).ToList()));
    }

    private List<InputNG> BuildConnectedMessagesWithAcknowledgement(string apiId, string apiInstanceAddress, NewDeviceSettings newDeviceSettings, List<DiscoveredDevice> discoveredDevices)
    {
        var messages = new List<InputNG>();
        // With the default of 100 per message, 250 due devices of one group become chunks of 100,
        // 100 and 50, so three messages.
        foreach (var chunk in discoveredDevices.Chunk(newDeviceSettings.MaxNumDevicesPerMessage))
        {
            if (chunk.Length == 0)
            {
                continue;
            }

            var messageId = 0u;
            Log.Debug($"Registered pending acknowledgement for {chunk.Length} devices");
            var inputMessage = BuildNewDevicesMessage(chunk, apiId, apiInstanceAddress, messageId);
            messages.Add(inputMessage);
        }

        return messages;
    }

    public void Dispose()
    {
        // Devices still waiting in the queue are cleared and never sent.
        Timer?.Dispose();
        _itemsQueue.Clear();
    }

    /// <summary>
    /// Represents a single pending message ready to be sent
    /// </summary>
    private sealed record PendingItem(DiscoveredDevice Device, DateTimeOffset DueAtUtc);
}

using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;
using Dratavo.IoT.Protocols.Utilities.Messages;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json.Serialization;
using System.Threading;

namespace Dratavo.IoT.Protocols.Stacks.Base;

/// <summary>
/// Module to manage status messages. All protocol adapters that use connected/disconnected statuses should adopt this
/// module.
/// </summary>
public class BufferedStatusMessageModule
{
    public delegate void ConnectedMessageAllowed(DiscoveredDevice discoveredDevice);

    public delegate void DisconnectedMessageAllowed(DiscoveredDevice discoveredDevice);

    // ReSharper disable once AccessToDisposedClosure
    private System.TimeProvider TimeProvider { get; } = System.TimeProvider.System;

    /// <summary>
    /// Keyed by device id; each entry holds a buffered disconnected message for one agent that has
    /// not yet been released.
    /// </summary>
    private ConcurrentDictionary<string, BufferedStatusTracker> BufferedStatusTrackers { get; } = new();

    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

    /// <see cref="WaitTimeSeconds"/>
    public BufferedStatusMessageModule()
    {
        var defaultConfig = new BufferedStatusMessageConfig();
        // Debug text comes from BufferedStatusMessageConfig.ToString, for example
        // "WaitTimeSeconds=300".
        Log.Debug($"Creating {nameof(BufferedStatusMessageModule)} with default values: {defaultConfig}");

        WaitTimeSeconds = defaultConfig.WaitTimeSeconds;
    }

    /// <param name="config">Config values for customization</param>
    public BufferedStatusMessageModule(BufferedStatusMessageConfig config, System.TimeProvider timeProvider)
    {
        Log.Debug($"Creating {nameof(BufferedStatusMessageModule)} with config values: {config}");

        WaitTimeSeconds = config.WaitTimeSeconds;
        TimeProvider = timeProvider;
    }

    /// <summary>
    /// The total time buffered status messages can be held waiting for a device or its agent's corresponding
    /// connected message
    /// </summary>
    public int WaitTimeSeconds { get; }

    /// <summary>
    /// Fired when a message should be allowed to go through the inbound message poller.
    /// </summary>
    public event ConnectedMessageAllowed OnConnectedMessageAllowed;

    /// <summary>
    /// Fired when a message should be allowed to go through the inbound message poller.
    /// </summary>
    public event DisconnectedMessageAllowed OnDisconnectedMessageAllowed;

    /// <summary>
    /// Processes a disconnected message. Buffered status messages wait for either their device or agent's
    /// respective connected message.
    /// </summary>
    public void ProcessDisconnectedMessage(
        string deviceId,
        AgentAndLinkedDeviceInfo info,
        DiscoveredDevice discoveredDevice)
    {
        // Allow the status message if there is no agent info or the entity is a linked device
        if (info is not { IsLinkedDevice: false })
        {
            Log.Debug($"Device {deviceId} is a normal or linked device, allowing disconnected message to continue");
            AllowMessageToContinue(discoveredDevice);
            return;
        }

        // If a disconnected message is already being tracked, dispose the tracker
        // ReSharper disable once RedundantAssignment
        if (BufferedStatusTrackers.TryGetValue(deviceId, out var tracker))
        {
            Log.Debug($"A disconnected message for device {deviceId} is already being tracked");

            // "Break" the available tracker here so any other thread using it doesn't get stale data.
            var allowMessage = false;
            lock (tracker.Lock)
            {
                // SetValue(true) returns the previous value, so only the first caller to mark the
                // tracker complete releases the older disconnected message.
                if (!tracker.IsConnectedMessageReceivedForSelf &&
                    !tracker.IsDisposed &&
                    !tracker.IsCompleted.SetValue(true))
                {
                    allowMessage = true;
                }
                else
                {
                    tracker.Dispose();
                }
            }

            if (allowMessage)
            {
                // false skips the completion check, which was already settled inside the lock
                // above.
                tracker.AllowMessageAndDispose(false);
            }
        }

        // Track a disconnected message
        Log.Debug($"Adding status message tracking for device {deviceId} from disconnected message, " +
            $"will wait up to ${WaitTimeSeconds} seconds for connected message");

        // If a disposed tracker's removal has not yet run, GetOrAdd returns that stale entry; it is
        // removed and the add is retried.
        BufferedStatusTracker created = null;
        BufferedStatusTracker current;
        while ((current = BufferedStatusTrackers.GetOrAdd(
            deviceId,
            _ => created = new BufferedStatusTracker(
                WaitTimeSeconds,
                discoveredDevice,
                TimeProvider,
                AllowMessageToContinue,
                () =>
                {
                    // The tracker removes itself from the dictionary on dispose, so a new
                    // disconnect for the same id starts a fresh wait.
                    BufferedStatusTrackers.TryRemove(
                        new KeyValuePair<string, BufferedStatusTracker>(deviceId, created));
                }))) != created &&
            current.IsDisposed)
        {
            BufferedStatusTrackers.TryRemove(new KeyValuePair<string, BufferedStatusTracker>(deviceId, current));
        }

        return;
    }

    /// <summary>
    /// Processes a connected message. Connected messages will be allowed immediately if no respective disconnected
    /// message is being tracked.
    /// Connected messages can be suppressed if their device has a linked device that has not been
    /// allowed to continue.
    /// </summary>
    public void ProcessConnectedMessage(
        string deviceId,
        AgentAndLinkedDeviceInfo info,
        DiscoveredDevice discoveredDevice)
    {
        if (BufferedStatusTrackers.TryGetValue(deviceId, out var selfTracker))
        {
            Log.Debug($"Processing connected message for agent {deviceId}");

            // "Break" the available tracker here so any other thread using it doesn't get stale data.
            var allowMessage = false;
            var released = false;
            lock (selfTracker.Lock)
            {
                // The connected message for the agent is forwarded from here only if the buffered
                // disconnect was already released; otherwise that disconnect is just dropped, so
                // subscribers see no status flap.
                selfTracker.IsConnectedMessageReceivedForSelf = true;
                released = selfTracker.IsCompleted;
                // Missing info is treated as having no linked device, as in the disconnected
                // handler.
                if (info is not { HasLinkedDevice: true } || selfTracker.IsConnectedMessageReceivedForLinkedDevice)
                {
                    selfTracker.Dispose();
                }
                else
                {
                    allowMessage = true;
                }
            }

            if (released)
            {
                AllowMessageToContinue(discoveredDevice);
            }

            if (allowMessage)
            {
                Log.Debug(
                    $"Agent {deviceId} has a linked device, will keep waiting for the linked device's connected message");
            }

            return;
        }

        // Check if device is a linked device and has a parent tracker
        if (info is { IsLinkedDevice: true } &&
            BufferedStatusTrackers.TryGetValue(info.AgentId, out var parentTracker))
        {
            Log.Debug($"Processing connected message for linked device {deviceId} with agent {info.AgentId}");

            // "Break" the available tracker here so any other thread using it doesn't get stale data.
            var allowMessage = false;
            lock (parentTracker.Lock)
            {
                parentTracker.IsConnectedMessageReceivedForLinkedDevice = true;

                if (parentTracker.IsConnectedMessageReceivedForSelf)
                {
                    parentTracker.Dispose();
                }
                else
                {
                    allowMessage = true;
                }
            }

            if (allowMessage)
            {
                Log.Warn(
                    $"Linked device {deviceId} with agent {info.AgentId} has not had the agent's connected message "
                    + "processed yet. The linked device's connected message will be suppressed");
            }

            return;
        }

        // Neither device or agent is being tracked, allow message
        Log.Debug($"Device {deviceId} or its agent does not have a disconnected message being tracked, "
            + "allowing connected message to continue");
        AllowMessageToContinue(discoveredDevice);
    }

    /// <summary>
    /// Clears all trackers.
    /// This should be used in clean-up code to prevent statuses from getting waited
    /// after the protocol adapter is closed.
    /// Warning: Calling this somewhere other than the cleanup code may mess up with
    /// the status tracking system and cause unexpected behaviors.
    /// </summary>
    public void ClearAll()
    {
        // Enumerating a ConcurrentDictionary while removing entries is allowed; dispose also
        // removes through OnDispose, so the TryRemove may find nothing.
        foreach (var (key, tracker) in BufferedStatusTrackers)
        {
            tracker.Dispose();
            BufferedStatusTrackers.TryRemove(key, out _);
        }
    }

    private void AllowMessageToContinue(DiscoveredDevice discoveredDevice)
    {
        // The direction is taken from the device itself, so one callback serves both buffered and
        // pass-through messages.
        if (discoveredDevice.IsDisconnected)
        {
            OnDisconnectedMessageAllowed?.Invoke(discoveredDevice);
        }
        else
        {
            OnConnectedMessageAllowed?.Invoke(discoveredDevice);
        }
    }

    private class BufferedStatusTracker : IDisposable
    {
        public BufferedStatusTracker(int waitTimeSeconds, DiscoveredDevice discoveredDevice,
            System.TimeProvider timeProvider, Action<DiscoveredDevice> onAllowMessageToContinue, Action onDispose)
        {
            DiscoveredDevice = discoveredDevice;
            OnAllowMessageToContinue = onAllowMessageToContinue;
            OnDispose = onDispose;
            // The timer is one-shot: InfiniteTimeSpan as the period means it fires once, after
            // waitTimeSeconds.
            WaitTimeTimer = timeProvider.CreateTimer(
                _ =>
                {
                    OnMaxWaitTimeElapsed();
                },
                null,
                TimeSpan.FromSeconds(waitTimeSeconds),
                Timeout.InfiniteTimeSpan);
        }

        public InterlockedToggle IsCompleted { get; } = new();
        public InterlockedToggle IsDisposed { get; } = new();
        public object Lock { get; } = new(); // ensures exclusivity

        private DiscoveredDevice DiscoveredDevice { get; }

        private Action<DiscoveredDevice> OnAllowMessageToContinue { get; }

        // ReSharper disable once UnusedAutoPropertyAccessor.Local
        private Action OnDispose { get; }

        // ReSharper disable once UnusedAutoPropertyAccessor.Local
        public bool IsConnectedMessageReceivedForSelf { get; set; }

        // ReSharper disable once UnusedAutoPropertyAccessor.Local
        // ReSharper disable once MemberCanBePrivate.Local
        public bool IsConnectedMessageReceivedForLinkedDevice { get; set; }

        private ITimer WaitTimeTimer { get; }

        public void AllowMessageAndDispose(bool checkIfDisposedOrComplete = true)
        {
            if (checkIfDisposedOrComplete)
            {
                // IsCompleted.SetValue(true) both tests and claims completion, so the timer and
                // ProcessDisconnectedMessage cannot both release the same message.
                if (IsDisposed || IsCompleted.SetValue(true))
                {
                    return;
                }
            }

            Log.Debug(
                $"Allowing tracked {(DiscoveredDevice.IsDisconnected ? "disconnected" : "connected")} message " +
                $"to continue for device {DiscoveredDevice.Id}");
            OnAllowMessageToContinue?.Invoke(DiscoveredDevice);

            Dispose();
        }

        public void Dispose()
        {
            // Returns the previous value, which makes Dispose idempotent; the timer and the
            // removal run once.
            if (IsDisposed.SetValue(true))
            {
                return;
            }

            WaitTimeTimer.Dispose();
            OnDispose?.Invoke();
        }

        private void OnMaxWaitTimeElapsed()
        {
            Log.Debug($"Max wait time elapsed for device {DiscoveredDevice.Id}");

            // A disconnect whose device reconnected in time is dropped rather than released.
            lock (Lock)
            {
                if (!IsConnectedMessageReceivedForSelf)
                {
                    AllowMessageAndDispose();
                }
                else
                {
                    Dispose();
                }
            }
        }
    }
}

public class BufferedStatusMessageConfig
{
    /// <summary>
    /// The total time, in seconds, buffered status messages can be held waiting for a device or its agent's
    /// corresponding connected message.
    /// </summary>
    [JsonPropertyName("waitTimeSeconds")]
    public int WaitTimeSeconds { get; set; } = 300;

    public override string ToString()
    {
        return $"{nameof(WaitTimeSeconds)}={WaitTimeSeconds}";
    }
}

using System.Collections.Concurrent;
using System.Collections.Generic;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Utilities.Messages;
using static Dratavo.Connect.Protocols.Stacks.Base.BufferedStatusMessageModule;

namespace Dratavo.Connect.Protocols.Stacks.Base
{
    /// <summary>
    /// The Buffered Status Message event handler.
    /// </summary>
    public class BufferedStatusMessageModule
    {
        /* This module acts as the intermediary between the stack and MSE. The stacks send the MSE events from carrier agents
            Without this module, MSE will think that the linked device is the one sending the event, and log it incorrectly. So we need to alter the events.
            An agent will send a status message when changing between connection states
            Agent sends a disconnected message -> Desk5 -> MSE
            Agent sends a disconnected message, ME connects -> Android 
            
            In the case of Desk5, the status message never changes, because the Agent is the one connecting to the UEM and sent the status. The state of the link doesnt change. 
            In the case of Android, When the agent disconnects, a status message is sent. 
            While the agent is disconnected, it can send various other messages. 
            When the device connects, the link status would change. At the same time, the carrier agent's status doesnt change; the agent was still the one who sent the ME2C message, so from MSE
            it would look like the agent sent the link established message. 
            When the device connects, there would be a p80 sent, swapping the link, and the agent remains disconnected because it didn't need to change status. 
            Without this module, there would be no way of knowing if an agent was the one who reestablished a link, or the linked device
            This module has a window to catch status messages to intercept the disconnect that MSE sees while the window is open, and prevent sending the disconnect status message. 


             Q: Why arent we watching for p80, and reacting to that instead of buffering up p78? A: We cant, because when a device from Android connects, it first sends status messages, then sends a p80.
                    Because we dont know if a disconnect is a normal disconnect or if it will immediately be followed by something else a window time during which we "hold the disconnect".
            */
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Defaults to the system clock. Only the config constructor replaces it, so trackers built
        /// by the default constructor always time out in real time.
        /// </summary>
        private TimeProvider TimeProvider { get; } = TimeProvider.System;
        /// <summary>
        /// Holds at most one tracker per agent device id. A tracker removes its own entry when it
        /// is disposed, whether by timeout or by a connected message.
        /// </summary>
        private ConcurrentDictionary<string, BufferedStatusTracker> BufferedStatusTrackers { get; } = [];

        /// <summary>
        /// This event is raised when a connected message is allowed to continue.
        /// </summary>
        public event ConnectedMessageAllowed OnConnectedMessageAllowed;

        /// <summary>
        /// This event is raised when a disconnected message is allowed to continue.
        /// </summary>
        public event DisconnectedMessageAllowed OnDisconnectedMessageAllowed;

        /// <summary>
        /// Creates a new instance of <see cref="BufferedStatusMessageModule"/>.
        /// The default constructor is used on platforms that don't having the Microsoft config.json files like Windows Cloud
        /// </summary>
        public BufferedStatusMessageModule()
        {
            // No config is read here, so WaitTimeSeconds takes the default of
            // BufferedStatusMessageConfig.
            var statusMessageConfig = new BufferedStatusMessageConfig();
            Log.Debug($"Creating {nameof(BufferedStatusMessageModule)} with default values: {statusMessageConfig}");
            WaitTimeSeconds = statusMessageConfig.WaitTimeSeconds;
        }
        /// <summary>
        /// This constructor takes in a config and a time provider for use in inheriting classes
        /// </summary>
        /// <param name="config"></param>
        /// <param name="timeProvider"></param>
        public BufferedStatusMessageModule(BufferedStatusMessageConfig config, TimeProvider timeProvider)
        {
            Log.Debug($"Creating {nameof(BufferedStatusMessageModule)} with config values: {config}");
            WaitTimeSeconds = config.WaitTimeSeconds;
            TimeProvider = timeProvider;
        }

        /// <summary>
        /// The amount of time to wait for the connected message before allowing the disconnected message to continue.
        /// </summary>
        public int WaitTimeSeconds { get; }

        /// <summary>
        /// Processes a disconnected message.
        /// </summary>
        /// <param name="deviceId">The id of the device being tracked.</param>
        /// <param name="info">The info of the device being tracked.</param>
        /// <param name="discoveredDevice">The discovered device associated to the disconnected message.</param>
        public void ProcessDisconnectedMessage(string deviceId, AgentAndLinkedDeviceInfo info, DiscoveredDevice discoveredDevice)
        {
            // This is true for a null info as well as for a linked device. Only a non-null info
            // for a device that is not linked is ever held back; everything else is forwarded at
            // once.
            if (info is not { IsLinkedDevice: false })
            {
                Log.Debug($"Device {deviceId} is a normal or linked device, allowing disconnected message to continue");
                AllowMessageToContinue(discoveredDevice);
                return;
            }

            // A second disconnect for the same agent ends the earlier window. The earlier held
            // message is released now if nothing has claimed it; otherwise the tracker is only
            // disposed. Either way the old entry is removed before a new tracker is added below.
            if (BufferedStatusTrackers.TryGetValue(deviceId, out var existingBufferedStatus))
            {
                Log.Debug($"A disconnected message for device {deviceId} is already being tracked");
                var shouldAllowMessageAndDispose = false;
                lock (existingBufferedStatus.Lock)
                {
                    // IsCompleted is claimed inside the lock, so the timer callback, which checks
                    // IsCompleted before releasing, cannot release the same message a second time.
                    // The && chain stops before claiming when the agent's own connect was already
                    // seen.
                    if (!existingBufferedStatus.IsConnectedMessageReceivedForSelf && !existingBufferedStatus.IsDisposed && !existingBufferedStatus.IsCompleted.SetValue(true))
                    {
                        shouldAllowMessageAndDispose = true;
                    }
                    else
                    {
                        existingBufferedStatus.Dispose();
                    }
                }

                if (shouldAllowMessageAndDispose)
                {
                    // This runs outside the lock, so event subscribers never execute while the
                    // tracker is locked. The check is skipped because IsCompleted was already
                    // claimed above and would otherwise block the release.
                    existingBufferedStatus.AllowMessageAndDispose(checkIfDisposedOrComplete: false);
                }
            }

            Log.Debug($"Adding status message tracking for device {deviceId} from disconnected message, " +
                $"will wait up to ${WaitTimeSeconds} seconds for connected message");
            // The new tracker's one-shot timer starts in its constructor. The removal callback
            // removes only this tracker's entry, and that is how Dispose clears the dictionary
            // entry. A disposed tracker whose removal has not run yet is removed here and the add
            // is retried.
            BufferedStatusTracker created = null;
            BufferedStatusTracker current;
            while ((current = BufferedStatusTrackers.GetOrAdd(deviceId, id => created = new BufferedStatusTracker(WaitTimeSeconds, discoveredDevice, TimeProvider, AllowMessageToContinue, () =>
            {
                _ = BufferedStatusTrackers.TryRemove(new KeyValuePair<string, BufferedStatusTracker>(deviceId, created));
            }))) != created && current.IsDisposed)
            {
                _ = BufferedStatusTrackers.TryRemove(new KeyValuePair<string, BufferedStatusTracker>(deviceId, current));
            }
        }

        /// <summary>
        /// Processes a connected message.
        /// </summary>
        /// <param name="deviceId">The id of the device.</param>
        /// <param name="info">The info of the device.</param> 
        /// <param name="discoveredDevice">The discovered device associated to the connected message.</param>
        public void ProcessConnectedMessage(string deviceId, AgentAndLinkedDeviceInfo info, DiscoveredDevice discoveredDevice)
        {
            // Only the agent itself has a tracker keyed by its own id. This connected message is
            // forwarded only if the held disconnect was already released, so a disconnect and
            // connect inside the window leave no trace downstream.
            if (BufferedStatusTrackers.TryGetValue(deviceId, out var bufferTracker))
            {
                /*
                    Here, we're processing the connected message for an agent we are tracking. We dispose of the entry in the dictionary if it is a non-carrier or if a 
                    Status message for the linked device has already come through to set the BufferTracker to modify the link status message.
                 */
                Log.Debug($"Processing connected message for agent {deviceId}");
                var shouldDisposeBackground = false;
                var isDisconnectReleased = false;
                lock (bufferTracker.Lock)
                {
                    // This is set under the lock. When the timer later fires it sees the flag and
                    // disposes the tracker without releasing the held disconnect.
                    bufferTracker.IsConnectedMessageReceivedForSelf = true;
                    // A disconnect the timer has already released is followed by this connect.
                    isDisconnectReleased = bufferTracker.IsCompleted;
                    // With no linked device, or once the linked device's connect has been seen,
                    // nothing else needs matching and the tracker ends. Otherwise it stays until
                    // the linked device connects or the timer runs out.
                    if (!info.HasLinkedDevice || bufferTracker.IsConnectedMessageReceivedForLinkedDevice)
                    {
                        bufferTracker.Dispose();
                    }
                    else
                    {
                        // Carrier agent connected message comes before the linked device swap. We need to go to the background and wait til the linked device connected messages are processed
                        shouldDisposeBackground = true;
                    }
                }

                if (isDisconnectReleased)
                {
                    AllowMessageToContinue(discoveredDevice);
                }

                if (shouldDisposeBackground)
                {
                    Log.Debug($"Agent {deviceId} has a linked device, will keep waiting for the linked device's connected message");
                }
                return;
            }

            // A linked device is matched to the tracker of its carrier agent by AgentId, not by
            // its own id.
            if (info is { IsLinkedDevice: true } && BufferedStatusTrackers.TryGetValue(info.AgentId, out bufferTracker))
            {
                Log.Debug($"Processing connected message for linked device {deviceId} with agent {info.AgentId}");
                // If the carrier agent connected message comes after the linked device connected message, suppress the linked device's connected message as it will be reporting a disconnected status.
                // When a device gets a new link ('normal' state), the linked device's connected message is suppressed before the linked device swap comes in.
                // Since that swap changes the link state back to 'linked', we don't need to report to MSE.
                //      Carrier Agent Connected => Agent Disconnected => Linked Device Swapped => Agent Connected (REPORT) => Linked Device Connected (SUPPRESSED)
                var shouldMessageBeBlocked = false;
                // In both branches this connected message is not forwarded. The flag only decides
                // whether the tracker ends now or later, when the agent's own connect reaches the
                // check above.
                lock (bufferTracker.Lock)
                {
                    bufferTracker.IsConnectedMessageReceivedForLinkedDevice = true;
                    if (bufferTracker.IsConnectedMessageReceivedForSelf)
                    {
                        bufferTracker.Dispose();
                    }
                    else
                    {
                        shouldMessageBeBlocked = true;
                    }
                }

                if (shouldMessageBeBlocked)
                {
                    Log.Warn($"Linked device {deviceId} with agent {info.AgentId} has not had the agent's connected message processed yet. " +
                        $"The linked device's connected message will be suppressed");
                }
                return;
            }

            // No window is open for this device or its agent, so the message passes through
            // unchanged.
            Log.Debug($"Device {deviceId} or its agent does not have a disconnected message being tracked, allowing connected message to continue");
            AllowMessageToContinue(discoveredDevice);
        }

        /// <summary>
        /// Clears all possible connection status states from this module.
        /// It will clear and dispose of all status messages waiting to be sent and stop the timeout timer.
        /// </summary>
        public void ClearAll()
        {
            // Enumerating a ConcurrentDictionary while removing from it does not throw. Held
            // messages are discarded here, not released, and no event is raised for them.
            foreach (var (key, tracker) in BufferedStatusTrackers)
            {
                tracker.Dispose();
                _ = BufferedStatusTrackers.TryRemove(key, out _);
            }
        }

        private void AllowMessageToContinue(DiscoveredDevice discoveredDevice)
        {
            // The direction comes from the device object, not from which Process method was
            // called. With no subscriber the message is dropped silently.
            if (discoveredDevice.IsDisconnected)
            {
                OnDisconnectedMessageAllowed?.Invoke(discoveredDevice);
            }
            else
            {
                OnConnectedMessageAllowed?.Invoke(discoveredDevice);
            }
        }

        /// <summary>
        /// Handlers for when the wait time window for sending a disconnect has been exhausted.
        /// </summary>
        /// <param name="discoveredDevice">The discovered device associated with the disconnect message which is the first parameter in accompanying event.</param>
        public delegate void DisconnectedMessageAllowed(DiscoveredDevice discoveredDevice);
        
        /// <summary>
        /// Handlers for when the wait time window for sending a connect has been exhausted.
        /// </summary>
        /// <param name="discoveredDevice">The discovered device associated with the connect message which is the first parameter in accompanying event.</param>
        public delegate void ConnectedMessageAllowed(DiscoveredDevice discoveredDevice);

        /// <summary>
        /// A disconnect message is only sent when this window expires without receiving a connected message.
        /// It has a timer for the wait time window, a class to confirm when a connect or disconnect is received before the window expires, and an event to raise that proceeds with sending the message into the pipeline.
        /// </summary>
        private class BufferedStatusTracker : IDisposable
        {
            /// <summary>
            /// The timer is one-shot and starts counting as soon as the tracker is built. It can
            /// fire on a thread pool thread while a Process method runs for the same device. For
            /// example, with WaitTimeSeconds 5 and no connect from the agent, the disconnect is
            /// forwarded about 5 seconds after it arrived.
            /// </summary>
            public BufferedStatusTracker(
                int waitTimeSeconds,
                DiscoveredDevice discoveredDevice,
                TimeProvider timeProvider,
                Action<DiscoveredDevice> onAllowMessageToContinue,
                Action onDispose)
            {
                DiscoveredDevice = discoveredDevice;
                OnAllowMessageToContinue = onAllowMessageToContinue;
                OnDispose = onDispose;
                WaitTimeTimer = timeProvider.CreateTimer(_ => OnMaxWaitTimeElapsed(), null, TimeSpan.FromSeconds(waitTimeSeconds), Timeout.InfiniteTimeSpan);
            }

            /// <summary>
            /// These toggles make release and disposal happen at most once each. A true result from
            /// SetValue(true) is treated throughout as "was already set".
            /// </summary>
            public InterlockedToggle IsCompleted { get; } = new();
            public InterlockedToggle IsDisposed { get; } = new();
            /// <summary>
            /// Guards the two connected flags and the decisions the Process methods make on them.
            /// </summary>
            public object Lock { get; } = new();

            private DiscoveredDevice DiscoveredDevice { get; }
            private Action<DiscoveredDevice> OnAllowMessageToContinue { get; }
            private Action OnDispose { get; }
            public bool IsConnectedMessageReceivedForSelf { get; set; }
            public bool IsConnectedMessageReceivedForLinkedDevice { get; set; }
            private ITimer WaitTimeTimer { get; }

            /// <summary>
            /// Pass false only when the caller has already claimed IsCompleted itself.
            /// </summary>
            public void AllowMessageAndDispose(bool checkIfDisposedOrComplete = true)
            {
                // IsDisposed is tested first, so a disposed tracker never claims IsCompleted.
                if (checkIfDisposedOrComplete && (IsDisposed || IsCompleted.SetValue(true)))
                {
                    return;
                }

                Log.Debug($"Allowing tracked {(DiscoveredDevice.IsDisconnected ? "disconnected" : "connected")} message to continue for device {DiscoveredDevice.Id}");
                // The message is released before Dispose, so the dictionary entry still exists
                // while subscribers run.
                OnAllowMessageToContinue?.Invoke(DiscoveredDevice);
                Dispose();
            }

            public void Dispose()
            {
                // Only the first call disposes the timer and removes the dictionary entry; later
                // calls return here.
                if (IsDisposed.SetValue(true))
                {
                    return;
                }

                // A callback that has already started can still run after this point. Its
                // IsDisposed check then stops a release.
                WaitTimeTimer.Dispose();
                OnDispose?.Invoke();
            }

            private void OnMaxWaitTimeElapsed()
            {
                Log.Debug($"Max wait time elapsed for device {DiscoveredDevice.Id}");
                // If the agent's own connect arrived during the window, the held disconnect is
                // dropped instead of released.
                // The release runs under the lock, so a connected message processed after it sees
                // the tracker completed and is forwarded after the disconnect.
                lock (Lock)
                {
                    if (!IsConnectedMessageReceivedForSelf)
                    {
                        AllowMessageAndDispose(checkIfDisposedOrComplete: true);
                    }
                    else
                    {
                        Dispose();
                    }
                }
            }
        }
    }
}

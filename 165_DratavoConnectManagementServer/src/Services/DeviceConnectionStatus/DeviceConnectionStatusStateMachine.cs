/*
 * Decides a device's next connection status by looking up a (current status, event) pair in a
 * transition table. The public static DeviceTransitions table serves the static GetNext directly.
 * Each instance instead works from its own concurrent copy of whatever table it was built with,
 * keyed against its CurrentConnectionStatus. A pair that has no entry yields null rather than an
 * exception, so callers can tell an event that does not apply from a real transition. Neither
 * GetNext overload writes a status back: a caller that wants the machine to advance must assign
 * the result to CurrentConnectionStatus itself, and should skip the assignment on null.
 */
using System.Collections.Concurrent;
using Serilog;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Services.DeviceConnectionStatus
{
    /// <summary>
    /// Represents a state machine for managing connection status transitions.
    /// </summary>
    public class DeviceConnectionStatusStateMachine
    {
        /// <summary>
        /// Represents the transitions between device connection states.
        /// </summary>
        public static Dictionary<ConnectionStatusChange, ConnectionStatus> DeviceTransitions = new()
        {
            {new ConnectionStatusChange(ConnectionStatus.DeviceOnline, ConnectionStatusEvent.PingFail), ConnectionStatus.Offline},
            {new ConnectionStatusChange(ConnectionStatus.Idle, ConnectionStatusEvent.PingFail), ConnectionStatus.Offline},
            {new ConnectionStatusChange(ConnectionStatus.DisconnectOnSessionTimeout, ConnectionStatusEvent.PingFail), ConnectionStatus.Offline},
            {new ConnectionStatusChange(ConnectionStatus.DisconnectOnControlLost, ConnectionStatusEvent.PingFail), ConnectionStatus.Offline},
            {new ConnectionStatusChange(ConnectionStatus.Disconnected, ConnectionStatusEvent.PingFail), ConnectionStatus.Offline},
            {new ConnectionStatusChange(ConnectionStatus.WaitingOnPing, ConnectionStatusEvent.PingFail), ConnectionStatus.Offline},
            {new ConnectionStatusChange(ConnectionStatus.DeviceOnline, ConnectionStatusEvent.ControlConnectionSuccess), ConnectionStatus.Idle},
            {new ConnectionStatusChange(ConnectionStatus.Offline, ConnectionStatusEvent.ControlConnectionSuccess), ConnectionStatus.Idle},
            {new ConnectionStatusChange(ConnectionStatus.WaitingOnPing, ConnectionStatusEvent.ControlConnectionSuccess), ConnectionStatus.Idle},
            {new ConnectionStatusChange(ConnectionStatus.DeviceOnline, ConnectionStatusEvent.ControlConnectionFailure), ConnectionStatus.Offline},
            {new ConnectionStatusChange(ConnectionStatus.Idle, ConnectionStatusEvent.ControlConnectionFailure), ConnectionStatus.Offline},
            {new ConnectionStatusChange(ConnectionStatus.WaitingOnPing, ConnectionStatusEvent.ControlConnectionFailure), ConnectionStatus.Offline},
            {new ConnectionStatusChange(ConnectionStatus.Disconnected, ConnectionStatusEvent.ControlConnectionFailure), ConnectionStatus.Offline},
            {new ConnectionStatusChange(ConnectionStatus.DeviceOnline, ConnectionStatusEvent.SessionConnectionSuccess), ConnectionStatus.Idle},
            {new ConnectionStatusChange(ConnectionStatus.Offline, ConnectionStatusEvent.SessionConnectionSuccess), ConnectionStatus.Idle},
            {new ConnectionStatusChange(ConnectionStatus.WaitingOnPing, ConnectionStatusEvent.SessionConnectionSuccess), ConnectionStatus.Idle},
            {new ConnectionStatusChange(ConnectionStatus.Disconnected, ConnectionStatusEvent.SessionConnectionSuccess), ConnectionStatus.Idle},
            {new ConnectionStatusChange(ConnectionStatus.DeviceOnline, ConnectionStatusEvent.HelperAppSessionConnectionSuccess), ConnectionStatus.Idle},
            {new ConnectionStatusChange(ConnectionStatus.Offline, ConnectionStatusEvent.HelperAppSessionConnectionSuccess), ConnectionStatus.Idle},
            {new ConnectionStatusChange(ConnectionStatus.WaitingOnPing, ConnectionStatusEvent.HelperAppSessionConnectionSuccess), ConnectionStatus.Idle},
            {new ConnectionStatusChange(ConnectionStatus.DeviceOnline, ConnectionStatusEvent.SessionConnectionFailure), ConnectionStatus.Offline},
            {new ConnectionStatusChange(ConnectionStatus.Idle, ConnectionStatusEvent.SessionConnectionFailure), ConnectionStatus.Offline},
            {new ConnectionStatusChange(ConnectionStatus.WaitingOnPing, ConnectionStatusEvent.SessionConnectionFailure), ConnectionStatus.Offline},
            {new ConnectionStatusChange(ConnectionStatus.DisconnectOnSessionTimeout, ConnectionStatusEvent.SessionPingSuccess), ConnectionStatus.DeviceOnline},
            {new ConnectionStatusChange(ConnectionStatus.DisconnectOnSessionTimeout, ConnectionStatusEvent.Activity), ConnectionStatus.DeviceOnline},
            {new ConnectionStatusChange(ConnectionStatus.WaitingOnPing, ConnectionStatusEvent.Activity), ConnectionStatus.DeviceOnline},
            {new ConnectionStatusChange(ConnectionStatus.DisconnectOnControlLost, ConnectionStatusEvent.Activity), ConnectionStatus.DeviceOnline},
            {new ConnectionStatusChange(ConnectionStatus.Disconnected, ConnectionStatusEvent.Activity), ConnectionStatus.DeviceOnline},
            {new ConnectionStatusChange(ConnectionStatus.Offline, ConnectionStatusEvent.DeviceDisconnectedByControlClient), ConnectionStatus.Disconnected},
            {new ConnectionStatusChange(ConnectionStatus.Idle, ConnectionStatusEvent.DeviceDisconnectedByControlClient), ConnectionStatus.Disconnected},
            {new ConnectionStatusChange(ConnectionStatus.WaitingOnPing, ConnectionStatusEvent.DeviceDisconnectedByControlClient), ConnectionStatus.Disconnected},
            {new ConnectionStatusChange(ConnectionStatus.DeviceOnline, ConnectionStatusEvent.DeviceDisconnectedByControlClient), ConnectionStatus.Disconnected},
            {new ConnectionStatusChange(ConnectionStatus.Disconnected, ConnectionStatusEvent.PendingConnectionRequestResponse), ConnectionStatus.DeviceOnline},
            {new ConnectionStatusChange(ConnectionStatus.Offline, ConnectionStatusEvent.DeviceDisconnectedByHelperApp), ConnectionStatus.Disconnected},
            {new ConnectionStatusChange(ConnectionStatus.Idle, ConnectionStatusEvent.DeviceDisconnectedByHelperApp), ConnectionStatus.Disconnected},
            {new ConnectionStatusChange(ConnectionStatus.WaitingOnPing, ConnectionStatusEvent.DeviceDisconnectedByHelperApp), ConnectionStatus.Disconnected},
            {new ConnectionStatusChange(ConnectionStatus.DeviceOnline, ConnectionStatusEvent.DeviceDisconnectedByHelperApp), ConnectionStatus.Disconnected},
            {new ConnectionStatusChange(ConnectionStatus.Offline, ConnectionStatusEvent.AgentConnectionPingedByManagementServer), ConnectionStatus.WaitingOnPing},
            {new ConnectionStatusChange(ConnectionStatus.DeviceOnline, ConnectionStatusEvent.AgentConnectionPingedByManagementServer), ConnectionStatus.WaitingOnPing},
            {new ConnectionStatusChange(ConnectionStatus.WaitingOnPing, ConnectionStatusEvent.SessionPingFailure), ConnectionStatus.Offline},
            {new ConnectionStatusChange(ConnectionStatus.WaitingOnPing, ConnectionStatusEvent.ControlPingFailure), ConnectionStatus.Offline},
            {new ConnectionStatusChange(ConnectionStatus.DeviceOnline, ConnectionStatusEvent.ControlPingFailure), ConnectionStatus.Offline},
            {new ConnectionStatusChange(ConnectionStatus.Disconnected, ConnectionStatusEvent.ControlPingFailure), ConnectionStatus.Offline},
            {new ConnectionStatusChange(ConnectionStatus.Offline, ConnectionStatusEvent.SessionLost), ConnectionStatus.DisconnectOnSessionTimeout},
            {new ConnectionStatusChange(ConnectionStatus.DeviceOnline, ConnectionStatusEvent.SessionLost), ConnectionStatus.DisconnectOnSessionTimeout},
            {new ConnectionStatusChange(ConnectionStatus.Idle, ConnectionStatusEvent.SessionLost), ConnectionStatus.DisconnectOnSessionTimeout},
            {new ConnectionStatusChange(ConnectionStatus.Disconnected, ConnectionStatusEvent.SessionLost), ConnectionStatus.DisconnectOnSessionTimeout},
            {new ConnectionStatusChange(ConnectionStatus.WaitingOnPing, ConnectionStatusEvent.SessionLost), ConnectionStatus.DisconnectOnSessionTimeout},
            {new ConnectionStatusChange(ConnectionStatus.DisconnectOnSessionTimeout, ConnectionStatusEvent.SessionLost), ConnectionStatus.DisconnectOnSessionTimeout},
            {new ConnectionStatusChange(ConnectionStatus.Offline, ConnectionStatusEvent.ControlLost), ConnectionStatus.DisconnectOnControlLost},
            {new ConnectionStatusChange(ConnectionStatus.DeviceOnline, ConnectionStatusEvent.ControlLost), ConnectionStatus.DisconnectOnControlLost},
            {new ConnectionStatusChange(ConnectionStatus.Idle, ConnectionStatusEvent.ControlLost), ConnectionStatus.DisconnectOnControlLost},
            {new ConnectionStatusChange(ConnectionStatus.Disconnected, ConnectionStatusEvent.ControlLost), ConnectionStatus.DisconnectOnControlLost},
            {new ConnectionStatusChange(ConnectionStatus.WaitingOnPing, ConnectionStatusEvent.ControlLost), ConnectionStatus.DisconnectOnControlLost},
            {new ConnectionStatusChange(ConnectionStatus.DisconnectOnSessionTimeout, ConnectionStatusEvent.ControlLost), ConnectionStatus.DisconnectOnControlLost},
        };

        /// <summary>
        /// Per-instance lookup table, filled once in the constructor and only read afterwards.
        /// Because the ConcurrentDictionary constructor enumerates the source and adds each pair,
        /// later edits to the dictionary passed in (including the static DeviceTransitions, if that
        /// was the source) do not reach an instance that already exists. Lookups can therefore run
        /// from several threads against this copy.
        /// </summary>
        private readonly ConcurrentDictionary<ConnectionStatusChange, ConnectionStatus> transitions;


        /// <summary>
        /// Gets or sets the current connection status.
        /// </summary>
        public ConnectionStatus CurrentConnectionStatus { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceConnectionStatusStateMachine" /> class.
        /// </summary>
        /// <param name="transitions">Represents the transitions between connection states</param>
        /// <param name="currentConnectionStatus">Represents the current connection status of the device. Default value is Online.</param>
        public DeviceConnectionStatusStateMachine(Dictionary<ConnectionStatusChange, ConnectionStatus> transitions, ConnectionStatus currentConnectionStatus = ConnectionStatus.DeviceOnline)
        {
            // A null or empty table is rejected up front, because with no entries every GetNext
            // call would return null and the machine could never move. Any() stops at the first
            // element, so the check costs the same for any non-empty table.
            if (transitions is null || !transitions.Any())
            {
                // A plain Exception is raised here rather than an argument-specific type, so
                // callers that catch ArgumentException will not see it and must catch Exception to
                // handle it.
                throw new Exception("Invalid device connection status transitions table");
            }
            // If the caller omits the status, the machine starts in DeviceOnline, as the
            // parameter's default value states. That start state matters for the first lookup:
            // from DeviceOnline, PingFail leads to Offline, whereas from Offline the same event
            // has no entry in the static table and returns null.
            CurrentConnectionStatus = currentConnectionStatus;
            // Each instance gets its own table from here on. Building two machines from the same
            // source dictionary gives two independent copies, and the only per-instance state that
            // changes over time is CurrentConnectionStatus.
            this.transitions = new ConcurrentDictionary<ConnectionStatusChange, ConnectionStatus>(transitions);
        }

        /// <summary>
        /// Performs a transition based on the fired event and returns the next state.
        /// </summary>
        /// <param name="command">Represents the fired trigger or event.</param>
        /// <returns> Return the next state. </returns>
        public ConnectionStatus? GetNext(ConnectionStatusEvent command)
        {
            // ConnectionStatusChange is a record struct, which gives it value equality and a hash
            // code built from both of its fields. A freshly built key therefore matches the table
            // entry that has the same status and event; it does not have to be the same object.
            ConnectionStatusChange key = new(CurrentConnectionStatus, command);
            // When the pair is absent, the event is treated as not applicable in the current state
            // and null is returned. Example with the static table: from WaitingOnPing, Activity
            // leads to DeviceOnline, but from Idle the same Activity event has no entry and
            // returns null. Some pairs map back to their own status: DisconnectOnSessionTimeout
            // plus SessionLost returns DisconnectOnSessionTimeout, a non-null result that leaves
            // the status unchanged. CurrentConnectionStatus is not modified by this method.
            return transitions.TryGetValue(key, out var nextStatus) ? nextStatus : null;
        }

        /// <summary>
        /// Performs a transition based on the fired event and returns the next state.
        /// </summary>
        /// <param name="currentConnectionStatus">Represents the current state.</param>
        /// <param name="cse">Represents the fired trigger or event.</param>
        /// <returns> Return the next state. </returns>
        public static ConnectionStatus? GetNext(ConnectionStatus currentConnectionStatus, ConnectionStatusEvent cse)
        {
            // This overload reads no instance state, so it can be called without building a
            // machine. The caller supplies the current status explicitly, and the lookup happens
            // in the shared static table rather than in any instance's copy.
            ConnectionStatusChange key = new(currentConnectionStatus, cse);
            // DeviceTransitions is a public, mutable static field, and this lookup uses its
            // contents as they stand at the moment of the call. Entries added to or removed from
            // it after startup change what this overload returns, while instances built earlier
            // keep the copy taken in their constructor. Example: Offline plus
            // AgentConnectionPingedByManagementServer returns WaitingOnPing, while Idle plus the
            // same event has no entry and returns null.
            return DeviceTransitions.TryGetValue(key, out var nextStatus) ? nextStatus : null;
        }
    }
}

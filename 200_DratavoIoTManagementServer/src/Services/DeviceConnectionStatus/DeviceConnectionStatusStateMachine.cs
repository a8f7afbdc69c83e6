/*
 * Resolves device connection status transitions from a table that maps each (current status,
 * event) pair to the next status. The static DeviceTransitions table can be queried directly
 * through the static GetNext, or passed to the constructor, which copies it into a per-instance
 * concurrent dictionary. The instance GetNext keys its lookup on CurrentConnectionStatus but never
 * writes to it, so a caller that wants the machine to advance must assign the returned status back
 * to CurrentConnectionStatus itself. Both lookups return null for any pair the table does not
 * list, and callers can treat that as a rejected event.
 */
using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.IoT.ManagementServer.Services.DeviceConnectionStatus
{

    /// <summary>
    /// Finite state machine for Device connection status.
    /// </summary>
    public class DeviceConnectionStatusStateMachine
    {
        /// <summary>
        /// Common client <see cref="ConnectionStatus"/> state machine transitions
        /// </summary>
        public static Dictionary<ConnectionStatusChange, ConnectionStatus> DeviceTransitions = new()
        {
            { new (ConnectionStatus.DISCONNECTED, ConnectionStatusEvent.REGISTER), ConnectionStatus.LOCATING },
            { new (ConnectionStatus.UNREGISTERED, ConnectionStatusEvent.REGISTER), ConnectionStatus.LOCATING },
            { new (ConnectionStatus.CONNECTED, ConnectionStatusEvent.REGISTER), ConnectionStatus.LOCATING },
            { new (ConnectionStatus.CONNECTION_LOST, ConnectionStatusEvent.REGISTER), ConnectionStatus.LOCATING },
            { new (ConnectionStatus.CONNECTING, ConnectionStatusEvent.REGISTER), ConnectionStatus.LOCATING },
            { new (ConnectionStatus.REGISTERED, ConnectionStatusEvent.REGISTER), ConnectionStatus.LOCATING },

            { new (ConnectionStatus.DISCONNECTED, ConnectionStatusEvent.UNREGISTER), ConnectionStatus.UNREGISTERED },
            { new (ConnectionStatus.LOCATING, ConnectionStatusEvent.UNREGISTER), ConnectionStatus.UNREGISTERED },
            { new (ConnectionStatus.REGISTERED, ConnectionStatusEvent.UNREGISTER), ConnectionStatus.UNREGISTERED },

            { new (ConnectionStatus.DISCONNECTED, ConnectionStatusEvent.LOCATION_CHANGED), ConnectionStatus.LOCATING },
            { new (ConnectionStatus.UNREGISTERED, ConnectionStatusEvent.LOCATION_CHANGED), ConnectionStatus.LOCATING },
            { new (ConnectionStatus.REGISTERED, ConnectionStatusEvent.LOCATION_CHANGED), ConnectionStatus.LOCATING },
            { new (ConnectionStatus.CONNECTING, ConnectionStatusEvent.LOCATION_CHANGED), ConnectionStatus.LOCATING },

            { new (ConnectionStatus.DISCONNECTED, ConnectionStatusEvent.REGISTRATION_FAILED), ConnectionStatus.UNREGISTERED },
            { new (ConnectionStatus.LOCATING, ConnectionStatusEvent.REGISTRATION_FAILED), ConnectionStatus.UNREGISTERED },
            { new (ConnectionStatus.REGISTERED, ConnectionStatusEvent.REGISTRATION_FAILED), ConnectionStatus.UNREGISTERED },
            { new (ConnectionStatus.CONNECTING, ConnectionStatusEvent.REGISTRATION_FAILED), ConnectionStatus.UNREGISTERED },

            { new (ConnectionStatus.DISCONNECTED, ConnectionStatusEvent.UNREGISTERED), ConnectionStatus.UNREGISTERED },
            { new (ConnectionStatus.LOCATING, ConnectionStatusEvent.UNREGISTERED), ConnectionStatus.UNREGISTERED },
            { new (ConnectionStatus.REGISTERED, ConnectionStatusEvent.UNREGISTERED), ConnectionStatus.UNREGISTERED },

            { new (ConnectionStatus.DISCONNECTED, ConnectionStatusEvent.RELOCATE), ConnectionStatus.LOCATING },
            { new (ConnectionStatus.UNREGISTERED, ConnectionStatusEvent.RELOCATE), ConnectionStatus.LOCATING },
            { new (ConnectionStatus.REGISTERED, ConnectionStatusEvent.RELOCATE), ConnectionStatus.LOCATING },

            { new (ConnectionStatus.CONNECTED, ConnectionStatusEvent.DISCONNECT), ConnectionStatus.DISCONNECTED },

            { new (ConnectionStatus.CONNECTED, ConnectionStatusEvent.DISCONNECTED), ConnectionStatus.DISCONNECTED },
            { new (ConnectionStatus.REGISTERED, ConnectionStatusEvent.DISCONNECTED), ConnectionStatus.DISCONNECTED },
            { new (ConnectionStatus.CONNECTION_LOST, ConnectionStatusEvent.DISCONNECTED), ConnectionStatus.DISCONNECTED },
            { new (ConnectionStatus.CONNECTING, ConnectionStatusEvent.DISCONNECTED), ConnectionStatus.DISCONNECTED },

            { new (ConnectionStatus.LOCATING, ConnectionStatusEvent.CONNECT), ConnectionStatus.CONNECTING },
            { new (ConnectionStatus.UNREGISTERED, ConnectionStatusEvent.CONNECT), ConnectionStatus.CONNECTING },
            { new (ConnectionStatus.REGISTERED, ConnectionStatusEvent.CONNECT), ConnectionStatus.CONNECTING },
            { new (ConnectionStatus.DISCONNECTED, ConnectionStatusEvent.CONNECT), ConnectionStatus.CONNECTING },

            { new (ConnectionStatus.CONNECTING, ConnectionStatusEvent.CONNECTION_FAILED), ConnectionStatus.DISCONNECTED },

            { new (ConnectionStatus.LOCATING, ConnectionStatusEvent.CONNECTION_RECOVERED), ConnectionStatus.CONNECTING },
            { new (ConnectionStatus.UNREGISTERED, ConnectionStatusEvent.CONNECTION_RECOVERED), ConnectionStatus.CONNECTING },
            { new (ConnectionStatus.REGISTERED, ConnectionStatusEvent.CONNECTION_RECOVERED), ConnectionStatus.CONNECTING },
            { new (ConnectionStatus.DISCONNECTED, ConnectionStatusEvent.CONNECTION_RECOVERED), ConnectionStatus.CONNECTING },

            { new (ConnectionStatus.LOCATING, ConnectionStatusEvent.REGISTERED), ConnectionStatus.REGISTERED },
            { new (ConnectionStatus.DISCONNECTED, ConnectionStatusEvent.REGISTERED), ConnectionStatus.REGISTERED },

            { new (ConnectionStatus.REGISTERED, ConnectionStatusEvent.LOCATE), ConnectionStatus.LOCATING },

            { new (ConnectionStatus.REGISTERED, ConnectionStatusEvent.LOCATION_REQUESTED), ConnectionStatus.LOCATING },
            { new (ConnectionStatus.DISCONNECTED, ConnectionStatusEvent.LOCATION_REQUESTED), ConnectionStatus.LOCATING },
            { new (ConnectionStatus.CONNECTING, ConnectionStatusEvent.LOCATION_REQUESTED), ConnectionStatus.LOCATING },

            { new (ConnectionStatus.LOCATING, ConnectionStatusEvent.CONNECTED), ConnectionStatus.CONNECTED },
            { new (ConnectionStatus.DISCONNECTED, ConnectionStatusEvent.CONNECTED), ConnectionStatus.CONNECTED },
            { new (ConnectionStatus.UNREGISTERED, ConnectionStatusEvent.CONNECTED), ConnectionStatus.CONNECTED },
            { new (ConnectionStatus.CONNECTING, ConnectionStatusEvent.CONNECTED), ConnectionStatus.CONNECTED },
            { new (ConnectionStatus.REGISTERED, ConnectionStatusEvent.CONNECTED), ConnectionStatus.CONNECTED },
            { new (ConnectionStatus.CONNECTED, ConnectionStatusEvent.CONNECTED), ConnectionStatus.CONNECTED },

            { new (ConnectionStatus.LOCATING, ConnectionStatusEvent.CONNECTION_LOST), ConnectionStatus.CONNECTION_LOST },
            { new (ConnectionStatus.DISCONNECTED, ConnectionStatusEvent.CONNECTION_LOST), ConnectionStatus.CONNECTION_LOST },
            { new (ConnectionStatus.UNREGISTERED, ConnectionStatusEvent.CONNECTION_LOST), ConnectionStatus.CONNECTION_LOST },
            { new (ConnectionStatus.CONNECTING, ConnectionStatusEvent.CONNECTION_LOST), ConnectionStatus.CONNECTION_LOST },
            { new (ConnectionStatus.REGISTERED, ConnectionStatusEvent.CONNECTION_LOST), ConnectionStatus.CONNECTION_LOST },
            { new (ConnectionStatus.CONNECTED, ConnectionStatusEvent.CONNECTION_LOST), ConnectionStatus.CONNECTION_LOST },
        };

        /// <summary>
        /// Per-instance copy of the table passed to the constructor. Because it is a separate
        /// dictionary, later edits to the source dictionary, including the public static
        /// DeviceTransitions, do not change an instance that already exists. Keys are
        /// ConnectionStatusChange record structs, which compare by value, so a freshly built key
        /// finds an entry made with the same status and event.
        /// </summary>
        private readonly ConcurrentDictionary<ConnectionStatusChange, ConnectionStatus> transitions;

        /// <summary>
        /// Current device connection status.
        /// </summary>
        public ConnectionStatus CurrentConnectionStatus { get; set; }

        /// <summary>
        /// The starting status defaults to DISCONNECTED. Nothing checks that this status appears as
        /// the current status in any key of the table. If it does not appear, every GetNext call
        /// returns null until CurrentConnectionStatus is set from outside.
        /// </summary>
        public DeviceConnectionStatusStateMachine(Dictionary<ConnectionStatusChange, ConnectionStatus> transitions, ConnectionStatus currentConnectionStatus = ConnectionStatus.DISCONNECTED)
        {
            // Rejects both a null table and an empty one. Without this check an instance could
            // exist whose lookups could never succeed.
            if (transitions == null || !transitions.Any())
            {
                // A plain Exception is thrown rather than an argument exception type, so callers
                // catching ArgumentException will not see it.
                throw new Exception("Invalid device connection status transitions table");
            }

            // The status is assigned before the table is copied. Since the constructor throws
            // before reaching this line on a bad table, no partly built instance is ever returned.
            CurrentConnectionStatus = currentConnectionStatus;
            // Copies every pair from the source dictionary. The source is a Dictionary, so its
            // keys are already unique and the copy cannot meet a duplicate.
            this.transitions = new ConcurrentDictionary<ConnectionStatusChange, ConnectionStatus>(transitions);
        }

        /// <summary>
        /// Returns next connection status for given command.
        /// </summary>
        /// <param name="command">Connection status event.</param>
        /// <returns>Next connection status based on given command.</returns>
        public ConnectionStatus? GetNext(ConnectionStatusEvent command)
        {
            // Builds the lookup key from the status held at the moment of the call. If another
            // thread assigns CurrentConnectionStatus at the same time, the key reflects whichever
            // value this read observed.
            var key = new ConnectionStatusChange(CurrentConnectionStatus, command);

            // A missing pair yields null instead of throwing. For example, with
            // CurrentConnectionStatus REGISTERED and event CONNECT the table gives CONNECTING.
            // With CONNECTED and CONNECT there is no entry, so the result is null. Some pairs map
            // a status to itself: CONNECTED with event CONNECTED returns CONNECTED, which is a
            // valid result and is not the same as null.
            return transitions.TryGetValue(key, out var connectionStatus) ? connectionStatus : null;
        }

        /// <summary>
        /// Returns next connection status for given current connection status and connection status event.
        /// </summary>
        /// <param name="currentConnectionStatus">Current connection status.</param>
        /// <param name="cse">Connection status event.</param>
        /// <returns>Next connection status based on given command.</returns>
        public static ConnectionStatus? GetNext(ConnectionStatus currentConnectionStatus, ConnectionStatusEvent cse)
        {
            // Stateless counterpart to the instance method. It always consults the static
            // DeviceTransitions table and ignores any table held by an instance, so the two
            // methods can disagree when an instance was built from a different table.
            var key = new ConnectionStatusChange(currentConnectionStatus, cse);
            // Trace: DISCONNECTED with CONNECTION_FAILED has no entry and gives null, because only
            // CONNECTING lists that event and it leads to DISCONNECTED. LOCATING with REGISTERED
            // gives REGISTERED.
            return DeviceTransitions.TryGetValue(key, out var connectionStatus) ? connectionStatus : null;
        }
    }
}

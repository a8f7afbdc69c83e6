/*
 * Routes every incoming server message to the registered connections set that owns the sender's
 * endpoint. One process-wide instance registers the message type and its handler with the
 * communication library when it is first used. Sets are keyed by origin connection type, so
 * registering a second set of the same type replaces the first.
 */
using CommCommon;

using Dratavo.Comm.Protocol;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;

using System.Collections.Concurrent;

namespace Dratavo.Connect.Protocols.Stacks.Base.Communication
{
    /// <summary>
    /// Attached to Comm Library for message handling.
    /// </summary>
    public class CommMessageHandler
    {
        public static readonly CommMessageHandler Instance = new CommMessageHandler();
        private readonly ConcurrentDictionary<ConnectionType, NetworkConnectionsSet> NetworkConnectionsSets = new();

        private CommMessageHandler()
        {
            MessageFactory.Register<MessageFromServer>();
            MessageProcessorFactory.GlobalInstance.Register<MessageFromServer>(OnMessageReceived, true);
        }

        public void RegisterNetworkConnectionSet(NetworkConnectionsSet set)
        {
            NetworkConnectionsSets[set.OriginConnectionType] = set;
        }

        /// <summary>
        /// The sets are checked in dictionary order and the first one containing the sender's
        /// remote endpoint string takes the message; false means no registered set claimed it.
        /// </summary>
        private bool OnMessageReceived(MessageFromServer message)
        {
            foreach (var set in NetworkConnectionsSets.Values)
            {
                if (set.ContainsEndpoint(message.Connection.DataLink.RemoteEndPointAsString))
                {
                    return set.Connection_MessageReceived(message);
                }
            }

            return false;
        }
    }
}

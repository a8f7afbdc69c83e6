using System;
using Dratavo.CloudLink.Abstractions;
using Dratavo.CloudLink.Abstractions.Heartbeat;


namespace Dratavo.CloudLink.Server.HeartbeatService
{
    /// <summary>
    /// Registers the heartbeat ping so remote callers can check that the server is reachable.
    /// </summary>
    public static class BrokerServerActionsExtension
    {
        /// <summary>
        /// Initialize the heartbeat service's remote actions
        /// </summary>
        /// <param name="actions">Action that relate to heartbeat</param>
        public static BrokerServerActions AddHeartbeatRemoteActions(this BrokerServerActions actions)
        {
            // The expression x => x.Ping only names the action; the lambda performs the call on
            // the resolved IHeartbeatService.
            actions.AddAction<IHeartbeatService, VoidRequest, VoidResponse>(x => x.Ping, (ds, r) => ds.Ping(r));
            return actions;
        }
    }
}

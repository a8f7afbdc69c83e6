using System;
using Priorities = Dratavo.Connect.Common.ProcessingPriorities.Priorities;

namespace Dratavo.Connect.TransactionEngine.Connections
{
    /// <summary>
    /// Outgoing side of the adapter server. Both members identify the adapter by its client ID.
    /// </summary>
    internal interface IProtocolAdapterServer
    {
        /// <summary>
        /// Send message from the server to PA using information saved by init message from that PA
        /// </summary>
        /// <param name="stackId">The stack tracking Guid</param>
        /// <param name="data">The serialized message</param>
        bool SendMessage(string stackId, string data);
        /// <summary>
        /// Closes the adapter's session. Clean-up of its tracking happens through the server's
        /// disconnect handling.
        /// </summary>
        void DisconnectClient(string clientId);
    }
}

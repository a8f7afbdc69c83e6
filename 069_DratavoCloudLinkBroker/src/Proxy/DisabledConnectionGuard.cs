using System;
using Microsoft.Extensions.Logging;

namespace Dratavo.CloudLink.Broker.Proxy
{
    /// <summary>
    /// Used when connection blocking is turned off: it never blocks anyone and logs block attempts.
    /// </summary>
    internal sealed class DisabledConnectionGuard : IConnectionGuard
    {
        private readonly ILogger<DisabledConnectionGuard> _logger;

        public DisabledConnectionGuard(ILogger<DisabledConnectionGuard> logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public bool IsBlocked(string agentIdentifier)
        {
            // Connections are never blocked when ConnectionGuard is disabled.
            return false;
        }

        public bool IsClaBlocked(string agentIdentifier)
        {
            // Cla are never blocked when ConnectionGuard is disabled.
            return false;
        }

        public bool Unblock(string agentIdentifier)
        {
            // Connections cannot be blocked when ConnectionGuard is disabled.
            return false;
        }

        public void Block(string agentIdentifier, string reason)
        {
            _logger.LogWarning($"An attempt to block '{agentIdentifier}' connection with the '{reason}' reason.");
        }
    }
}

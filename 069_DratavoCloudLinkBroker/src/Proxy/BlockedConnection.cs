using System;

namespace Dratavo.CloudLink.Broker.Proxy
{
    /// <summary>
    /// Represents blocked connection.
    /// </summary>
    public sealed class BlockedConnection
    {
        /// <summary>
        /// Gets agent identifier.
        /// </summary>
        public string AgentIdentifier { get; }
        
        /// <summary>
        /// Gets a blocking reason.
        /// </summary>
        public string Reason { get; }
        
        /// <summary>
        /// Gets a blocking time.
        /// </summary>
        public DateTime Time { get; }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="BlockedConnection"/> class.
        /// </summary>
        /// <param name="agentIdentifier">A blocked agent identifier.</param>
        /// <param name="reason">Blocking reason.</param>
        /// <param name="time">Block time.</param>
        public BlockedConnection(string agentIdentifier, string reason, DateTime time)
        {
            // Both identifier and reason must be non-blank; Time is stored as given, and callers
            // pass UTC.
            AgentIdentifier = !string.IsNullOrWhiteSpace(agentIdentifier)
                ? agentIdentifier
                : throw new ArgumentException(nameof(agentIdentifier));

            Reason = !string.IsNullOrWhiteSpace(reason) ? reason : throw new ArgumentException(nameof(reason));
            Time = time;
        }
    }
}

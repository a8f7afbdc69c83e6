namespace Dratavo.CloudLink.Broker.Proxy
{
    /// <summary>
    /// The block list of agent connections.
    /// </summary>
    public interface IConnectionGuard
    {
        bool IsBlocked(string agentIdentifier);

        /// <summary>
        /// True when any blocked identifier starts with the given agent identifier.
        /// </summary>
        bool IsClaBlocked(string claIdentifier);

        bool Unblock(string claIdentifier);

        void Block(string agentIdentifier, string reason);
    }
}

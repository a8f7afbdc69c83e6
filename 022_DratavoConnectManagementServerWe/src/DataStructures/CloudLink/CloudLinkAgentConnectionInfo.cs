namespace Dratavo.Connect.ManagementServer.DataStructures.CloudLink
{
    /// <summary>
    /// Connection information for connecting the device with a cloudlink agent
    /// </summary>
    public class CloudLinkAgentConnectionInfo
    {
        /// <summary>
        /// Endpoint application descriptor.
        /// </summary>
        public const string Application = "Connect";

        /// <summary>
        /// Scope name for the CloudLink Agent.
        /// </summary>
        public const string Scope = "CloudLinkAgent";

        /// <summary>
        /// Gets the API endpoint used by devices for the authorization phase (CSR signing, AgentID issuance).
        /// </summary>
        public string AuthorizationEndpoint { get; init; }

        /// <summary>
        /// Gets the API endpoint used by devices for accessing the configuration.
        /// </summary>
        public string ConfigurationEndpoint { get; init; }
    }
}

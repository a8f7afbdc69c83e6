namespace Dratavo.CloudLink.Abstractions.Data
{
    /// <summary>
    /// Identity Service: Initialize API Response
    /// Represents the response of the CloudLink Initialization API.
    /// </summary>
    public sealed class CloudLinkInitializationResponse
    {
        /// <summary>
        /// Agent name.
        /// </summary>
        public string AgentName { get; set; }

        /// <summary>
        /// Agent identifier.
        /// </summary>
        public string AgentIdentifier { get; set; }

        /// <summary>
        /// Application Name.
        /// </summary>
        public string Application { get; set; }

        /// <summary>
        /// Agent client identifier.
        /// </summary>
        public string AgentClientId { get; set; }

        /// <summary>
        /// Agent client secret.
        /// </summary>
        public string AgentClientSecret { get; set; }

        /// <summary>
        /// Scope.
        /// </summary>
        public string Scope { get; set; }

        /// <summary>
        /// Authorization Endpoint,
        /// </summary>
        public string AuthorizationEndpoint { get; set; }

        /// <summary>
        /// Discovery Endpoint.
        /// </summary>
        public string DiscoveryEndpoint { get; set; }
    }
}

namespace Dratavo.CloudLink.Abstractions.Data
{
    /// <summary>
    /// Identity Service: CloudLink Discovery Response
    /// Represents the response of a request to retrieve the CloudLink Services.
    /// </summary>
    public sealed class CloudLinkDiscoveryResponse
    {
        /// <summary>
        /// Broker Endpoint.
        /// </summary>
        public string BrokerEndpoint { get; set; }

        /// <summary>
        /// Configuration Endpoint.
        /// </summary>
        public string ConfigurationEndpoint { get; set; }

        /// <summary>
        /// Client Certificates Endpoint.
        /// </summary>
        public string ClientCertificatesEndpoint { get; set; }
    }
}

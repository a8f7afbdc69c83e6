namespace Dratavo.CloudLinkAgent.NetCore.Setup
{
    /// <summary>
    /// Server details of this agent machine to report to one configured connection: where to send
    /// them, the bearer token to send them with, and the details (DNS name, IPv4 addresses joined
    /// by "|", agent version).
    /// </summary>
    public sealed class CloudLinkServerInfoUpdateRequest
    {
        public string AgentName { get; set; }
        public string ServerInfoEndpoint { get; set; }
        public string AccessToken { get; set; }
        public string Dns { get; set; }
        public string Ip { get; set; }
        public string Version { get; set; }
    }
}

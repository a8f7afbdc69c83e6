namespace Dratavo.CloudLinkAgent.NetCore.Setup
{
    /// <summary>
    /// One agent connection as stored (Base64 of this object's JSON) in the broker entries of the
    /// "outbound" section: who the agent is, where it gets its token and configuration, and its
    /// transport certificates (Base64; the agent ones as password-protected PFX).
    /// </summary>
    public sealed class CloudLinkAgentConfigurationData
    {
        public string AgentIdentifier { get; set; }
        public string AgentName { get; set; }
        public string Application { get; set; }
        public string AgentClientId { get; set; }
        public string AgentClientSecret { get; set; }
        public string Scope { get; set; }
        public string AuthorizationEndpoint { get; set; }
        public string ConfigurationEndpoint { get; set; }
        public string ClientCertificatesEndpoint { get; set; }
        public string BrokerEndpoint { get; set; }

        public string AgentSigningCertificate { get; set; }
        public string AgentSigningCertificatePassword { get; set; }
        public string AgentEncryptionCertificate { get; set; }
        public string AgentEncryptionCertificatePassword { get; set; }
        public string ClientSigningCertificate { get; set; }
        public string ClientEncryptionCertificate { get; set; }
        public System.Collections.Generic.Dictionary<string, CloudLinkAgentConfigurationCertificates> Certificates { get; set; } = new System.Collections.Generic.Dictionary<string, CloudLinkAgentConfigurationCertificates>();
    }
}

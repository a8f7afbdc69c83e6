/*
 * A plain data holder for identity setup values; each of its six properties is a settable string
 * that starts out null.
 */
namespace Dratavo.CloudLinkAgent.NetCore.Setup
{
    internal sealed class IdentityConfigurationRequest
    {
        public string Application { get; set; }
        public string AgentClientId { get; set; }
        public string AgentClientSecret { get; set; }
        public string Scope { get; set; }
        public string AuthorizationEndpoint { get; set; }
        public string ConfigurationEndpoint { get; set; }
    }
}

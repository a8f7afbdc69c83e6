/*
 * Carries the health result for one directory connection: whether its configuration exists and is
 * reachable, its address, root certificate and error text, and flags that tell bad credentials
 * apart from CloudLink agent or broker outages.
 */
using Dratavo.IoT.Common.HealthCheck;

namespace Dratavo.IoT.ManagementServer.Services.Ldap;

public class DirectoryConnectionHealthState
{
    public string Name { get; set; }

    public bool ConfigurationExists { get; set; }

    public bool Accessible { get; set; }

    public string Address { get; set; }

    public CertificateData RootCertificate { get; set; }

    public string Error { get; set; }

    public bool InvalidCredentials { get; set; }

    public bool CloudLinkAgentUnavailable { get; set; }

    public bool CloudLinkBrokerUnavailable { get; set; }
}

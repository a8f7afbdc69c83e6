/*
 * Holds one directory connection's health result: configuration, reachability, address, root
 * certificate, error text, bad credentials and Cloud Link agent or broker unavailability.
 */
using Dratavo.Connect.Common.HealthCheck;

namespace Dratavo.Connect.ManagementServer.Services.Ldap;

public class DirectoryConnectionHealthState
{
    public string Name { get; set; }
    public bool ConfigurationExists { get; set; }
    public bool Accessible { get; set; }
    public string Address { get; set; }
    public CertificateData? RootCertificate { get; set; }
    public string Error { get; set; }
    public bool InvalidCredentials { get; set; }
    public bool CloudLinkAgentUnavailable { get; set; }
    public bool CloudLinkBrokerUnavailable { get; set; }
}

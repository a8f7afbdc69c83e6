/*
 * Data holder for a SAML configuration's health: whether settings exist, accessibility, address,
 * root certificate and any error text.
 */
using Dratavo.IoT.Common.HealthCheck;

namespace Dratavo.IoT.ManagementServer.Services.Ldap
{
    public class SAMLHealthState
    {
        public string Name { get; set; }
        public bool SettingsExists { get; set; }
        public bool Accessible { get; set; }
        public string Address { get; set; }
        public CertificateData RootCertificate { get; set; }
        public string Error { get; set; }
    }
}

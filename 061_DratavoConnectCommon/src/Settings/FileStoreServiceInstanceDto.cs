/*
 * Holds one file store service instance's connection details: host, certificate thumbprints, FQDN,
 * an optional HTTPS port and a remaining config update count.
 */
namespace Dratavo.Connect.Common.Settings
{
    public class FileStoreServiceInstanceDto
    {
        public string ComponentId { get; set; }
        public string Host { get; set; }
        public string HttpsCertificateThumbprint { get; set; }
        public string RootCertificateThumbprint { get; set; }
        public int RemainingConfigUpdatesCount { get; set; }
        public string InstanceFqdn { get; set; }
        public int? InstanceHttpsPort { get; set; }
    }
}

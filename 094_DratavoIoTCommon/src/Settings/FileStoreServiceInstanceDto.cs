/*
 * A plain data holder for one file store service instance: component id, host, HTTPS and root
 * certificate thumbprints, remaining config update count, and an optional FQDN and HTTPS port.
 */
namespace Dratavo.IoT.Common.Settings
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

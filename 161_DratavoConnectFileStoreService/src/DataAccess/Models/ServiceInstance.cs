using System.ComponentModel.DataAnnotations;

namespace Dratavo.Connect.FileStoreService.DataAccess.Models
{
    /// <summary>
    /// Represents service instance
    /// </summary>
    public class ServiceInstance
    {
        /// <summary>
        /// Component id
        /// </summary>
        [Key]
        public string ComponentId { get; set; }
        /// <summary>
        /// Host
        /// </summary>
        public string Host { get; set; }
        /// <summary>
        /// https certificate thumbprint
        /// </summary>
        public string HttpsCertificateThumbprint { get; set; }
        /// <summary>
        /// Root certificate thumbprint
        /// </summary>
        public string RootCertificateThumbprint { get; set; }
        /// <summary>
        /// Remaining config updates count
        /// </summary>
        public int RemainingConfigUpdatesCount { get; set; }
        /// <summary>
        /// Instance FQDN
        /// </summary>
        public string InstanceFqdn { get; set; }
        /// <summary>
        /// Instance https port
        /// </summary>
        public int? InstanceHttpsPort { get; set; }
    }
}

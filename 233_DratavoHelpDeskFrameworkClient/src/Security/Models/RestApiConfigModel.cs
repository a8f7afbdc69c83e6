namespace Dratavo.HelpDesk.Framework.Security.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// A REST API configuration built in code.
    /// </summary>
    public class RestApiConfigModel : IRestApiConfig
    {
        public string Name { get; set; }

        public string BaseUri { get; set; }

        /// <summary>
        /// 0 keeps the port of BaseUri. RestApiConnection applies only positive values.
        /// </summary>
        public int PortNumber { get; set; }

        public string CertificatePath { get; set; }

        public string CertificateSerialNumber { get; set; }

        public bool IsUntrustedCertificate { get; set; }

        public IEnumerable<IEndPointConfig> ApiEndPoints { get; set; }
    }
}

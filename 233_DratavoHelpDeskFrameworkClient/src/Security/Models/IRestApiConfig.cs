namespace Dratavo.HelpDesk.Framework.Security.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// Where a REST API is reached: its base URI and port, how its certificate is treated, and its end points by name.
    /// </summary>
    public interface IRestApiConfig
    {
        string Name { get; set; }

        string BaseUri { get; set; }

        /// <summary>
        /// Replaces the port of <see cref="BaseUri"/> when set (above 0).
        /// </summary>
        int PortNumber { get; set; }

        /// <summary>
        /// A client certificate file presented to the API; empty for none.
        /// </summary>
        string CertificatePath { get; set; }

        /// <summary>
        /// The serial number of a client certificate in the certificate stores; empty for none.
        /// </summary>
        string CertificateSerialNumber { get; set; }

        /// <summary>
        /// Whether the API's server certificate is accepted without validation.
        /// </summary>
        bool IsUntrustedCertificate { get; set; }

        IEnumerable<IEndPointConfig> ApiEndPoints { get; set; }
    }

    /// <summary>
    /// A named path under the API's base URI; "{0}", "{1}" are filled from the request's arguments.
    /// </summary>
    public interface IEndPointConfig
    {
        string Name { get; set; }

        string Path { get; set; }
    }
}

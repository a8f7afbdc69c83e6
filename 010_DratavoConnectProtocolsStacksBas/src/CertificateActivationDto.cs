using System.Security.Cryptography.X509Certificates;
using Dratavo.Connect.Common;

namespace Dratavo.Connect.Protocols.Stacks.Base
{
    /// <summary>
    /// Data transfer object storing activation certificate credentials.
    /// </summary>
    public class CertificateActivationDto
    {
        /// <summary>
        /// Gets or sets the client certificate for device activation.
        /// </summary>
        public X509Certificate2 Certificate { get; set; }

        /// <summary>
        /// Gets or sets the certificate password.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the root certificate thumbprint.
        /// </summary>
        public string RootThumbprint { get; set; }

        /// <summary>
        /// Gets a value indicating whether the loaded certificate is the root certificate.
        /// </summary>
        public bool IsRoot => Certificate?.Thumbprint == RootThumbprint;

        /// <summary>
        /// Gets or sets the component type connected to the device.
        /// </summary>
        public ComponentType ComponentConnectedTo { get; set; }

        /// <summary>
        /// Gets or sets the component type connected from the device.
        /// </summary>
        public ComponentType ComponentConnectedFrom { get; set; }
    }
}

using Dratavo.IoT.Common;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.IoT.Protocols.Stacks.Base;

public class CertificateActivationDto
{
    /// <summary>
    /// The unique instance of the certificate being used to connect.
    /// </summary>
    public X509Certificate2 Certificate { get; set; }

    /// <summary>
    /// Password associated with the certificate being used to connect.
    /// </summary>
    public string Password { get; set; }

    /// <summary>
    /// Thumbprint of the Root certificate.
    /// </summary>
    public string RootThumbprint { get; set; }

    /// <summary>
    /// True, if the certificate being used is a Root.
    /// </summary>
    public bool IsRoot
    {
        // Also true when both Certificate and RootThumbprint are null, because null == null.
        get => Certificate?.Thumbprint == RootThumbprint;
    }

    /// <summary>
    /// Target of the connection being secured with the certificate, either MSC or an agent.
    /// </summary>
    public ComponentType ComponentConnectedTo { get; set; }

    /// <summary>
    /// Source of the connection being secured with the certificate, either MSC or an agent.
    /// </summary>
    public ComponentType ComponentConnectedFrom { get; set; }
}

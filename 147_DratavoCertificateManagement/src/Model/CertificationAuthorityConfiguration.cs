namespace Dratavo.CertificateManagement.Model;

/// <summary>
///     Base class for PKI configuration settings.
/// </summary>
public abstract class CertificationAuthorityConfiguration
{
    /// <summary>
    /// Prevents a default instance of the <see cref="CertificationAuthorityConfiguration"/> class from being created.
    /// </summary>
    protected CertificationAuthorityConfiguration()
    {
    }
}

/*
 * Wraps an optional EST configuration as a single request object.
 */
namespace Dratavo.CertificateManagement.Model;

public class CreateEjbCaEstCertificationAuthorityManagerRequest
{
    public EstConfiguration? EstConfiguration { get; set; }
}

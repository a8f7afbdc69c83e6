/*
 * Builds a certificate authority manager from a stored authority template, with an optional
 * server-side authority name that defaults to null.
 */
using Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities;

namespace Dratavo.IoT.ManagementServer.Services.Certificate
{
    public interface ICertificationAuthorityManagerFactory
    {
        ICertificationAuthorityManager CreateManager(CertificateAuthorityTemplate certificationAuthority,
            string? caAuthorityNameServerSide = null);
    }
}

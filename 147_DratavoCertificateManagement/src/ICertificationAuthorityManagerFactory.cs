/*
 * Builds a manager for one certification authority, given certificates looked up by string key.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Dratavo.CertificateManagement.Model;

namespace Dratavo.CertificateManagement
{
    public interface ICertificationAuthorityManagerFactory
    {
        ICertificationAuthorityManager CreateManager(CertificationAuthority certificationAuthority, IDictionary<string, X509Certificate2> certificates);
    }
}

/*
 * Parameterless delegate supplying a sequence of certificate store search configurations.
 */
namespace Dratavo.NetStandard.Abstractions
{
    using System.Collections.Generic;

    public delegate IEnumerable<CertificateStoreSearchConfiguration> CertificateStoreConfigurationSupplier();
}

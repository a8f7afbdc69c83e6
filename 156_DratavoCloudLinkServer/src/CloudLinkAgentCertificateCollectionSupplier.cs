/*
 * Defines a parameterless callback that yields agent certificate settings keyed by string, a shape
 * UpdateClientCertificates also accepts.
 */
using Dratavo.CloudLinkAgent.NetCore.Setup;
using Dratavo.CloudLink.Server.CertificateManagement;
using System.Collections.Generic;

namespace Dratavo.CloudLink.Server
{
    public delegate Dictionary<string, CloudLinkAgentConfigurationCertificates> CloudLinkAgentCertificateCollectionSupplier();
}

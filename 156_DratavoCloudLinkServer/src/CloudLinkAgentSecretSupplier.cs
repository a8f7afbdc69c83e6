/*
 * Defines a parameterless callback that returns a node id string.
 */
using Dratavo.CloudLink.Server.CertificateManagement;

namespace Dratavo.CloudLink.Server
{
    public delegate string CloudLinkAgentNodeIdSupplier();
}

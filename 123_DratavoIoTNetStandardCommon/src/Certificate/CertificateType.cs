/*
 * Lowercase names for root, client and server certificate kinds.
 */
namespace Dratavo.IoT.NetStandardCommon.Certificate
{
    public enum CertificateType
    {
        root,
        client,
        server
    }
}

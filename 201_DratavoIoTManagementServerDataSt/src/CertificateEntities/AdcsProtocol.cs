/*
 * Transport choice for ADCS: Https at zero and DCOM at one, numbered implicitly.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities
{
    public enum AdcsProtocol
    {
        Https,
        DCOM
    }
}

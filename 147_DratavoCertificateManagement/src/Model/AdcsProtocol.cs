/*
 * Transport used to reach an ADCS authority; None is value zero and so the default.
 */
namespace Dratavo.CertificateManagement.Model
{
    public enum AdcsProtocol
    {
        None,
        Https,
        DCOM
    }
}

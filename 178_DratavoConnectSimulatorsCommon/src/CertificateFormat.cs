/*
 * Certificate source formats; values follow declaration order from Pem = 0.
 */
namespace Dratavo.Connect.Simulators.Common;

public enum CertificateFormat
{
    Pem,
    Pfx,
    Default,
    ServerUrl,
    ACMEServerUrl,
}

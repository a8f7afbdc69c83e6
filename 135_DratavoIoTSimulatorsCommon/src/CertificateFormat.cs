namespace Dratavo.IoT.Simulators.Common;

/// <summary>
/// PEM is 0, the default.
/// </summary>
public enum CertificateFormat
{
    PEM,
    PKCS12,
}

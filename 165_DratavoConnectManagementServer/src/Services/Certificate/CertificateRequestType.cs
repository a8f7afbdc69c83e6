namespace Dratavo.Connect.ManagementServer.Services.Certificate;

/// <summary>
/// Encoding flag passed to the AD CS ICertRequest calls (CR_IN_*).
/// </summary>
public enum CertificateRequestType
{
    Base64 = 0x1,
}

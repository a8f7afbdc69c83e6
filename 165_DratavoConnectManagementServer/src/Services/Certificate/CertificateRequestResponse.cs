namespace Dratavo.Connect.ManagementServer.Services.Certificate;

/// <summary>
/// Disposition returned by the AD CS ICertRequest Submit and RetrievePending calls (CR_DISP_*).
/// </summary>
public enum CertificateRequestResponse
{
    Denied = 0x2,
    Issued = 0x3,
}

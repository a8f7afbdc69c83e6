/*
 * Integer codes for certificate-enrollment calls; values repeat (0, 1), so each constant only
 * means something in its own parameter.
 */
namespace Dratavo.CertificateManagement.Implementation.Interop;

internal class AdcsConstants
{
    public const int DefaultConfig = 0;
    public const int UiPickConfig = 1;
    public const int InBase64 = 1;
    public const int InBinary = 2;
    public const int InFormatAny = 0;
    /// <summary>
    /// 256 shares no bits with 1 or 2, so 256|1 gives 257.
    /// </summary>
    public const int InPkcs10 = 256;
    public const int DispIssued = 3;
    public const int DispDenied = 2;
    public const int DispUnderSubmission = 5;
    public const int OutBase64 = 1;
    public const int OutChain = 256;
    public const int FullResponse = 1;
    public const int PropTypeBinary = 3;
}

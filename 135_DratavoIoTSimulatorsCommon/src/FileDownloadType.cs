namespace Dratavo.IoT.Simulators.Common;

/// <summary>
/// File download types.
/// </summary>
public enum FileDownloadType
{
    /// <summary>
    /// 0 is the default for an unset value.
    /// </summary>
    UnSpecified,
    RootCertificate,
    ClientCertificate,
    ClientKey,
    Firmware,
    ClientCertificatePfx,
    WebhookCertificate
}

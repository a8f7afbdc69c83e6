namespace Dratavo.Connect.ManagementServer.WebEntities;

/// <summary>
/// Starts at 1, so 0 names no format.
/// </summary>
public enum ConfigCertificateFormats
{
    /// <summary>
    /// PFX encoded as base64 bytes
    /// </summary>
    PfxBase64Bytes = 1
}

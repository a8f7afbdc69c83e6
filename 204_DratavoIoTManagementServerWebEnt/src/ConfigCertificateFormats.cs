namespace Dratavo.IoT.ManagementServer.WebEntities;

/// <summary>
/// Enum for Config Certificate Formats
/// </summary>
public enum ConfigCertificateFormats
{
    /// <summary>
    /// The pfx base64 bytes.
    /// </summary>
    PfxBase64Bytes = 1
}

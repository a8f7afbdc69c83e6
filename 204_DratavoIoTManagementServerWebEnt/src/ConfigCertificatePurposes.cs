namespace Dratavo.IoT.ManagementServer.WebEntities;

/// <summary>
/// Enum for Config Certificate Purposes
/// </summary>
public enum ConfigCertificatePurposes
{
    /// <summary>
    /// The Web service ca purpose
    /// </summary>
    MsCa = 1,
    /// <summary>
    /// The https Web service purpose
    /// </summary>
    MsHttps = 2,
    /// <summary>
    /// The logstore encryption purpose
    /// </summary>
    MsEncryption = 3
}

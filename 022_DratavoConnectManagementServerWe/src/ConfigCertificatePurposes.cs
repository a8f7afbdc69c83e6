namespace Dratavo.Connect.ManagementServer.WebEntities;

/// <summary>
/// Starts at 1, so a default of 0 names no certificate purpose.
/// </summary>
public enum ConfigCertificatePurposes
{
    /// <summary>
    /// MS's CA cert
    /// </summary>
    MsCa = 1,

    /// <summary>
    /// MS's HTTPS server cert
    /// </summary>
    MsHttps = 2,

    /// <summary>
    /// MS's encryption key cert
    /// </summary>
    MsEncryption = 3
}

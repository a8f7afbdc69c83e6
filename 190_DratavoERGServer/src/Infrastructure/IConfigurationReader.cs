namespace Dratavo.ERG.Infrastructure
{
    /// <summary>
    /// ERG settings read by the authentication and device-sync code.
    /// </summary>
    public interface IConfigurationReader
    {
        string IpAddress { get; }
        int DevicIDSyncPort { get; }
        string ServerDetailFilePath { get; }
        string MobiControlAuthenticationUri { get; }
        bool IsExternalProxyEnabled { get; }
        string ExternalProxyServerName { get; }
        int ExternalProxyServerPort { get; }
        bool IsProxyAuthenticationEnabled { get; }
        /// <summary>
        /// These are properties despite the Get prefix, so read them without parentheses.
        /// </summary>
        string GetProxyAuthUsername { get; }
        string GetProxyAuthPassword { get; }
    }
}

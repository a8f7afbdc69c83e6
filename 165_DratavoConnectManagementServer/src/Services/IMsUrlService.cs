namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Contract for building the server and file store addresses that clients and devices use to reach
/// this server.
/// </summary>
public interface IMsUrlService
{
    /// <summary>
    ///     Get the management server fqdn
    /// </summary>
    /// <returns>The management server fqdn</returns>
    string GetFqdn();

    /// <summary>
    /// Re-reads the values the other members build URLs from; call it after they change so later
    /// URLs use the new settings.
    /// </summary>
    void Refresh();

    /// <summary>
    /// Construct a url to access the server with the valid fqdn and the specific port to access the server.
    /// </summary>
    /// <returns>The constructed URL</returns>
    string GetServerAccessUrl();

    /// <summary>
    ///     Gets the File Store fully qualified domain name
    /// </summary>
    string GetFileStoreFqdn();

    /// <summary>
    ///     Gets the unsecured file store root certificate download endpoint URL
    /// </summary>
    /// <param name="guaranteeIntegrity">Indicate whether generate a local file store root cert download endpoint url with NSwag builder.
    /// The NSwag builder will guarantee the integrity of the file, but cannot support for the extra path, such as file token,
    /// since NSwag builder can generate the endpoint to download the certificate. In this case the extra path cannot be used
    /// to identify an file, thus a different approach to generate endpoint url is required, in order to generate correct endpoint url.
    /// But that approach cannot guarantee the integrity of the downloaded file, thus the file integrity must be confirmed in other
    /// three ways: HTTPS key, certificate thumbprint and website cert.</param>
    /// <returns>Unsecured file store root certificate download endpoint URL as a string.</returns>
    string GetFileStoreRootCertDownloadUnsecuredUrl(bool guaranteeIntegrity = false);

    /// <summary>
    ///     Gets the File Store base URL for file transfers (includes server host + FileStorePathBase + /cm/api)
    /// </summary>
    /// <param name="path">the original path to the endpoint</param>
    string GetFileStoreBaseUrl(string path = "cm/api");

    /// <summary>
    ///     Gets the unsecured File Store base URL for file transfers (includes server host + UnsecuredPort + FileStorePathBase + /cm/api)
    /// </summary>
    string GetFileStoreBaseUnsecuredUrl();
}

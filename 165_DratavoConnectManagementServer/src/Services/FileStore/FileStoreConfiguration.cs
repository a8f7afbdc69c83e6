namespace Dratavo.Connect.ManagementServer.Services.FileStore;

/// <summary>
/// File Store HTTPS configuration
/// </summary>
public class FileStoreConfiguration(string baseUrl, string portHttps, string portHttp)
{
    /// <summary>
    /// Base URL of the server.
    /// </summary>
    public string BaseUrl => baseUrl;

    /// <summary>
    /// HTTPS port of the server.
    /// </summary>
    public string PortHttps => portHttps;

    /// <summary>
    /// HTTP port of the server.
    /// </summary>
    public string PortHttp => portHttp;
}

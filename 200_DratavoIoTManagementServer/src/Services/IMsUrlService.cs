/*
 * Declares lookups for this server's FQDN and access URL and for the file store's URLs, plus a
 * Refresh call.
 */
namespace Dratavo.IoT.ManagementServer.Services;

public interface IMsUrlService
{
    string GetFqdn();
    void Refresh();
    string GetServerAccessUrl();
    string GetFileStoreFqdn();
    public string GetFileStoreRootCertDownloadUnsecuredUrl(bool guaranteeIntegrity = false);
    string GetFileStoreBaseUrl(string path = "cm/api");
    string GetFileStoreBaseUnsecuredUrl();
}

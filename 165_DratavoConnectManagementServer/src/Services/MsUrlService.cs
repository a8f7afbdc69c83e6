/*
 * Builds the management server's access URL and the file store URLs from the application
 * configuration. The MS FQDN is loaded when the object is constructed or refreshed, and the file
 * store host and ports are turned into cached http and https base URLs. Getters read the cache
 * under a reader lock. If the requested base URL is empty, they reload the configuration once and
 * return an empty string if it is still missing. The async configuration calls are run on the
 * thread pool and blocked on, so every method here is synchronous.
 */
using System.Reflection;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.Services.FileStore;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Service helping with MS URL management.
/// </summary>
public class MsUrlService : IMsUrlService
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);
    /// <summary>
    /// Guards the three file store fields. With NoRecursion, code that already holds this lock must
    /// not call FetchAndUpdateFileStoreConfig, which takes the write lock.
    /// </summary>
    private readonly ReaderWriterLockSlim locker = new(LockRecursionPolicy.NoRecursion);

    private string Fqdn;
    private string FileStoreBaseUrlUnsecured;

    private string FileStoreBaseUrl;
    private string FileStoreFqdn;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="applicationConfigService"><see cref="IApplicationConfigService"/></param>
    public MsUrlService(IApplicationConfigService applicationConfigService)
    {
        ApplicationConfigService = applicationConfigService;
        // The constructor blocks until the FQDN and file store configuration have been loaded.
        Refresh();
    }

    private IApplicationConfigService ApplicationConfigService { get; }

    /// <summary>
    /// <see cref="IMsUrlService.GetFqdn"/>
    /// </summary>
    public string GetFqdn() => Fqdn;

    /// <summary>
    /// <see cref="IMsUrlService.Refresh"/>
    /// </summary>
    public void Refresh()
    {
        // Task.Run moves the async call off the caller's synchronization context before blocking
        // on its result.
        Fqdn = Task.Run(() => ApplicationConfigService.GetMsFqdnAsync()).ConfigureAwait(false).GetAwaiter().GetResult();
        FetchAndUpdateFileStoreConfig();
    }

    /// <summary>
    /// <see cref="IMsUrlService.GetServerAccessUrl"/>
    /// </summary>
    public string GetServerAccessUrl() => ConnectUrlHelper.FqdnToConnectUrlString(Fqdn);

    /// <summary>
    /// <see cref="IMsUrlService.GetFileStoreRootCertDownloadUnsecuredUrl"/>
    /// </summary>
    public string GetFileStoreRootCertDownloadUnsecuredUrl(bool guaranteeIntegrity = false)
    {
        var path = "cm/api/root-download";
        if (guaranteeIntegrity)
        {
            path += "?guaranteeIntegrity=true";
        }

        return GetOrFetchFileStoreRelatedUrlSafe(() => FileStoreBaseUrlUnsecured, "File Store root cert download unsecured url", path);
    }

    /// <summary>
    /// <see cref="IMsUrlService.GetFileStoreFqdn"/>
    /// </summary>
    public string GetFileStoreFqdn()
    {
        // A null path returns the bare host, with no scheme or port.
        return GetOrFetchFileStoreRelatedUrlSafe(() => FileStoreFqdn, "File Store fqdn", null);
    }

    /// <summary>
    /// <see cref="IMsUrlService.GetFileStoreBaseUrl"/>
    /// </summary>
    public string GetFileStoreBaseUrl(string path = "cm/api")
    {
        return GetOrFetchFileStoreRelatedUrlSafe(() => FileStoreBaseUrl, "File Store base url", path);
    }

    /// <summary>
    /// <see cref="IMsUrlService.GetFileStoreBaseUnsecuredUrl"/>
    /// </summary>
    public string GetFileStoreBaseUnsecuredUrl()
    {
        return GetOrFetchFileStoreRelatedUrlSafe(() => FileStoreBaseUrlUnsecured, "File Store base unsecured url", "cm/api");
    }

    /// <summary>
    /// Reads the cached base URL and refetches the configuration only when it is empty. While the
    /// configuration stays missing, every call queries it again.
    /// </summary>
    private string GetOrFetchFileStoreRelatedUrlSafe(Func<string> baseUrlGetter, string nameForLog, string pathPart)
    {
        string baseUrl = null;

        locker.EnterReadLock();
        try
        {
            baseUrl = baseUrlGetter.Invoke();
        }
        finally
        {
            locker.ExitReadLock();
        }

        if (string.IsNullOrEmpty(baseUrl))
        {
            // The read lock is released before this call, because the update needs the write lock
            // and the lock does not allow recursion.
            FetchAndUpdateFileStoreConfig();

            locker.EnterReadLock();
            try
            {
                baseUrl = baseUrlGetter.Invoke();
            }
            finally
            {
                locker.ExitReadLock();
            }

            if (string.IsNullOrEmpty(baseUrl))
            {
                return string.Empty;
            }
        }

        try
        {
            return string.IsNullOrEmpty(pathPart) ? baseUrl : Path.Combine(new Uri(baseUrl).AbsoluteUri, pathPart);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to build {NameForLog} from {BaseUrl}", nameForLog, baseUrl ?? "?");
            return string.Empty;
        }
    }

    private void FetchAndUpdateFileStoreConfig()
    {
        try
        {
            // Errors are logged and swallowed, and a null configuration leaves the previously
            // cached values unchanged.
            FileStoreConfiguration fsConfig = Task.Run(() => ApplicationConfigService.GetFileStoreConfigurationAsync()).ConfigureAwait(false).GetAwaiter().GetResult();
            if (fsConfig is not null)
            {
                locker.EnterWriteLock();
                try
                {
                    FileStoreBaseUrlUnsecured = $"http://{fsConfig.BaseUrl}:{fsConfig.PortHttp}";
                    FileStoreBaseUrl = $"https://{fsConfig.BaseUrl}:{fsConfig.PortHttps}";
                    FileStoreFqdn = fsConfig.BaseUrl;
                }
                finally
                {
                    locker.ExitWriteLock();
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to load FileStore service configuration from db");
        }
    }
}

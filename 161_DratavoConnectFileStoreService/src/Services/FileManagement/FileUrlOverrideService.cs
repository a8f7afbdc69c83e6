using Microsoft.Extensions.Options;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.FileStoreService.Options;

namespace Dratavo.Connect.FileStoreService.Services.FileManagement;

/// <summary>
/// Scoped per request: download links point at this instance unless the request overrides the base.
/// </summary>
public class FileUrlOverrideService(IOptions<FileStoreOptions> options) : IFileUrlOverrideService
{
    public string BaseUrlDownload { get; private set; } =
        $"https://{options.Value.HostName}:{options.Value.PortHttps}/cm/api/{FileStoreCommonConstants.DownloadUrl}";

    public void OverrideBaseDownloadUrl(string baseUrlDownload)
    {
        BaseUrlDownload = baseUrlDownload.TrimEnd('/');
    }
}

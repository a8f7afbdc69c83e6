using System.Threading.Tasks;

namespace Dratavo.SurfBrowser.WindowsModern.Abstractions
{
    /// <summary>
    /// Downloads the favicon of a page.
    /// </summary>
    public interface IFaviconDownloader
    {
        Task<byte[]> DownloadFaviconAsync(string faviconUrl);
    }
}

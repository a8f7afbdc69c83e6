using System.Threading.Tasks;

namespace Dratavo.SurfBrowser.WindowsModern.Abstractions
{
    /// <summary>
    /// Decides whether a url may be opened under the url filtering settings of the payload.
    /// </summary>
    public interface IUrlFilteringService
    {
        Task<bool> IsUrlAllowedAsync(string url);
    }
}

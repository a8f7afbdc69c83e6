using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.SurfBrowser.WindowsModern.Model;

namespace Dratavo.SurfBrowser.WindowsModern.Abstractions
{
    /// <summary>
    /// Entries of the app catalogue built from the corporate bookmarks of the payload.
    /// </summary>
    public interface IAppCatalogService
    {
        Task<IList<AppCatalogModel>> GetAppCatalogs();
    }
}

using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.SurfBrowser.WindowsModern.Model;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Services
{
    /// <summary>
    /// Web filter categories of a url, from the local cache or the category service.
    /// </summary>
    internal interface ICategoryService
    {
        Task<(List<string>, CategoryErrorCodes)> GetCategories(string url);

        void ClearExpiredCategories();
    }
}

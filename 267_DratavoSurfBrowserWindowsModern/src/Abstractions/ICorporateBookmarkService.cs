using System.Collections.Generic;
using Dratavo.SurfBrowser.WindowsModern.Model.Configuration;

namespace Dratavo.SurfBrowser.WindowsModern.Abstractions
{
    /// <summary>
    /// Corporate bookmarks and home screen link of the payload.
    /// </summary>
    public interface ICorporateBookmarkService
    {
        bool IsHomeScreenUrlEnabled();

        string GetHomeScreenUrlLink();

        List<Bookmark> GetAllCorporateBookmarks();
    }
}

using System.Collections.Generic;

namespace Dratavo.SurfBrowser.WindowsModern.Model.Configuration
{
    /// <summary>
    /// Home screen link and the corporate bookmarks shown there.
    /// </summary>
    public class HomeScreenSettings
    {
        public string HomeScreenLink { get; set; }

        public List<Bookmark> CorporateBookmarks { get; set; }
    }
}

using System.Collections.Generic;

namespace Dratavo.SurfBrowser.WindowsModern.Model.Configuration
{
    /// <summary>
    /// Corporate bookmarks and home screen.
    /// </summary>
    public class BookmarkSettings
    {
        public bool Enabled { get; set; }

        public bool WebsiteOrderFirst { get; set; }

        /// <summary>
        /// There is no initializer, so both lists are null unless set.
        /// </summary>
        public List<Bookmark> Bookmarks { get; set; }

        public List<BookmarkFolders> BookmarkFolders { get; set; }

        public bool HomeScreenUrlEnabled { get; set; }

        public HomeScreenSettings HomeScreenSettings { get; set; }
    }
}

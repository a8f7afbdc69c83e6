using System.Collections.Generic;

namespace Dratavo.SurfBrowser.WindowsModern.Model.Configuration
{
    /// <summary>
    /// A folder of corporate bookmarks.
    /// </summary>
    public class BookmarkFolders
    {
        public string Name { get; set; }

        public List<Bookmark> Bookmarks { get; set; }
    }
}

using System.Collections.Generic;
using Dratavo.SurfBrowser.WindowsModern.Model.Configuration;

namespace Dratavo.SurfBrowser.WindowsModern.Model
{
    /// <summary>
    /// An entry of the app catalogue: a corporate bookmark or a bookmark folder.
    /// </summary>
    public class AppCatalogModel
    {
        public string Title { get; set; }

        public string Url { get; set; }

        public string ImageUrl { get; set; }

        public byte[] CachedImageData { get; set; }

        public List<Bookmark> Bookmarks { get; set; }

        public AppCatalogType AppCatalogType { get; set; }
    }
}

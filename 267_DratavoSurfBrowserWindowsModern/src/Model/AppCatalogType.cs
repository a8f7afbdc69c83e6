namespace Dratavo.SurfBrowser.WindowsModern.Model
{
    /// <summary>
    /// Specifies the catalog type. It can either be bookmark or bookmark folder.
    /// </summary>
    public enum AppCatalogType
    {
        /// <summary>
        /// Bookmark type
        /// </summary>
        Bookmark = 0,

        /// <summary>
        /// Bookmark folder type
        /// </summary>
        BookmarkFolder = 1
    }
}

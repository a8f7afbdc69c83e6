namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Converter
{
    using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities;
    using Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels;
    using Dratavo.SurfBrowser.WindowsModern.Model;
    using Dratavo.SurfBrowser.WindowsModern.Model.Configuration;

    /// <summary>
    /// Personal and corporate bookmarks to the items of the bookmark page. Only personal bookmarks
    /// can be edited, and only while the payload allows bookmark links.
    /// </summary>
    public static class BookmarkConverter
    {
        public static BookMarkItemViewModel ToViewModel(BookmarkModel bookmark, bool isHyperlinkAllowed)
        {
            return new BookMarkItemViewModel
            {
                BookMarkId = bookmark.BookmarkId,
                BookMarkTitle = bookmark.Title,
                BookMarkUrl = bookmark.Url,
                BookMarkType = bookmark.BookmarkType,
                BookMarkFavIcon = bookmark.FavIcon,
                IsEditAllowed = isHyperlinkAllowed,
                BookMarkTypeCorporate = false,
            };
        }

        /// <summary>
        /// Corporate bookmarks have no id; their position in the list stands for it.
        /// </summary>
        public static BookMarkItemViewModel ToCorporateViewModel(Bookmark bookmark, int index, bool showIcon, bool isHyperlinkAllowed)
        {
            return new BookMarkItemViewModel
            {
                BookMarkId = index,
                BookMarkTitle = bookmark.Title,
                BookMarkUrl = bookmark.Url,
                BookMarkType = (int)BookMarkType.Corporate,
                BookMarkIconToShow = showIcon,
                CachedImageData = bookmark.CachedImageData ?? new byte[0],
                IsEditAllowed = false,
                BookMarkTypeCorporate = isHyperlinkAllowed,
            };
        }
    }
}

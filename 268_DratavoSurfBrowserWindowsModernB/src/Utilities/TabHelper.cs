namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities
{
    using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Models;

    /// <summary>
    /// Address, icon and title of the browser's own pages.
    /// </summary>
    public static class TabHelper
    {
        /// <summary>
        /// The home page has no address. Any type not listed gets empty strings for all three
        /// parts, never null, so callers can bind the result directly.
        /// </summary>
        public static (string PageUrl, string PageIcon, string PageName) GetTabInfoByType(TabType tabType)
        {
            switch (tabType)
            {
                case TabType.BookmarkPage:
                    return ("surf://bookmarks", "/Assets/BookmarksPageFavicon_v2026.png", "Bookmarks");
                case TabType.HistoryPage:
                    return ("surf://history", "/Assets/HistoryPageFavicon_v2026.png", "History");
                case TabType.SettingsPage:
                    return ("surf://settings", "/Assets/SettingsPageFavIcon_v2026.png", "Settings");
                case TabType.DownloadPage:
                    return ("surf://downloads", "/Assets/DownloadsPageFavicon_v2026.png", "Downloads");
                case TabType.HomePage:
                    return (string.Empty, "/Assets/DefaultTabIcon_v2026.png", "New Tab");
                default:
                    return (string.Empty, string.Empty, string.Empty);
            }
        }
    }
}

/*
 * Tab content kinds: a web view or one of five built-in pages.
 */
namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Models
{
    public enum TabType
    {
        WebView,
        SettingsPage,
        HomePage,
        BookmarkPage,
        HistoryPage,
        DownloadPage
    }
}

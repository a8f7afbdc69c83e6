/*
 * Names the user settings. Values are implicit, so TextScaling is 0 and
 * OpenFileAutomaticallyAfterDownloading is 6, and reordering the names changes the values.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Database
{
    public enum UserSettingsKey
    {
        TextScaling,
        FullScreenMode,
        RestoreTabsOnStartup,
        OpenLinksInNewTab,
        UrlSuggestion,
        DownloadLocation,
        OpenFileAutomaticallyAfterDownloading
    };
}

using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Models;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service
{
    /// <summary>
    /// Interface to inject Navigation manager
    /// </summary>
    public interface INavigationController
    {
        /// <summary>
        /// Navigates to bookmark page.
        /// </summary>
        /// <param name="parameter">The parameter which contains information about bookmark page parameter.</param>
        void NavigateBookmarkPage(object parameter);

        /// <summary>
        /// Navigates to history page.
        /// </summary>
        /// <param name="parameter">The parameter which contains information about history page parameter.</param>
        void NavigateHistoryPage(object parameter);

        /// <summary>
        /// Navigates to file manager page.
        /// </summary>
        /// <param name="parameter">File manager page parameter.</param>
        void NavigateToDownloadsPage(object parameter);

        /// <summary>
        /// This method navigates url to its corresponding tab
        /// </summary>
        /// <param name="url">Url to navigate.</param>
        /// <param name="currentViewModelBase">Caller's view model.</param>
        void NavigatePageByUrl(string url, IViewModelBase currentViewModelBase);

        /// <summary>
        /// This method navigates url by its <see cref="TabType"/>
        /// </summary>
        /// <param name="pageType">Page type of tab.</param>
        /// <param name="currentViewModelBase">Caller's view model.</param>
        void NavigatePageByPageType(TabType pageType, IViewModelBase currentViewModelBase);

        /// <summary>
        /// Gets the tab information by page url.
        /// </summary>
        /// <param name="pageUrl">Page url</param>
        /// <returns>Returns tupple with page url, page title as well as view</returns>
        (string PageName, string PageIcon, string TabType) GetTabInfoByPageUrl(string pageUrl);

        /// <summary>
        /// Navigates to settings page.
        /// </summary>
        /// <param name="parameter">Settings page parameter.</param>
        void NavigateSettingsPage(object parameter);
    }
}

using Microsoft.Web.WebView2.Wpf;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Commands;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Models;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities;
using Dratavo.SurfBrowser.WindowsModern.Model;
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    /// <summary>
    /// The bar above the page: back, forward, reload, the address bar (web addresses and the
    /// browser's own surf:// pages) and the bookmark star of the current page.
    /// </summary>
    public class NavBarViewModel : ViewModelBase, INavBarViewModel
    {
        private const string BookmarkedIcon = "/Assets/Bookmarked.png";
        private const string NotBookmarkedIcon = "/Assets/NotBookmarked.png";
        /// <summary>
        /// Addresses starting with this prefix, in any case, go to the navigation controller
        /// instead of a web view.
        /// </summary>
        private const string InternalScheme = "surf://";
        private readonly IPersonalBookmarkService _personalBookmarkService;
        private readonly INavigationHelperService _navigationHelperService;
        private readonly INavigationController _navigationController;
        private WebView2 _currentWebView;
        private string _address = string.Empty;
        private string _bookmarkIconSource = NotBookmarkedIcon;

        public NavBarViewModel(IUserInfoViewModel userInfoViewModel, IPersonalBookmarkService personalBookmarkService, INavigationHelperService navigationHelperService, INavigationController navigationController)
        {
            UserInfoViewModel = userInfoViewModel ?? throw new ArgumentNullException(nameof(userInfoViewModel));
            _personalBookmarkService = personalBookmarkService ?? throw new ArgumentNullException(nameof(personalBookmarkService));
            _navigationHelperService = navigationHelperService ?? throw new ArgumentNullException(nameof(navigationHelperService));
            _navigationController = navigationController ?? throw new ArgumentNullException(nameof(navigationController));
            EventAggregator.Instance.WebViewChanged += OnWebViewChanged;
            EventAggregator.Instance.NavigateUrlEventHandler += OnNavigateUrl;
            EventAggregator.Instance.AddressBarTextChanged += (sender, e) => Address = e.AddressBarText;
            EventAggregator.Instance.NotifyBookmarkEventHandler += (sender, e) => UpdateBookmarkIcon();
        }

        public IUserInfoViewModel UserInfoViewModel { get; set; }

        public Button ThreeDotButton { get; set; }

        public string Address
        {
            get => _address;
            set
            {
                // Null becomes empty. Every set, whether from the web view, the address-bar event
                // or typing, rechecks the bookmark star.
                _address = value ?? string.Empty;
                OnPropertyChanged();
                UpdateBookmarkIcon();
            }
        }

        public string BookmarkIconSource
        {
            get => _bookmarkIconSource;
            set
            {
                _bookmarkIconSource = value;
                OnPropertyChanged();
            }
        }

        public ICommand NavigateCommand => new RelayCommands(_ => Navigate(Address));

        /// <summary>
        /// With no current web view, back and forward cannot execute.
        /// </summary>
        public ICommand GoBackCommand => new RelayCommands(_ => _currentWebView?.GoBack(), _ => _currentWebView?.CanGoBack == true);

        public ICommand GoForwardCommand => new RelayCommands(_ => _currentWebView?.GoForward(), _ => _currentWebView?.CanGoForward == true);

        public ICommand ReloadCommand => new RelayCommands(_ => _currentWebView?.Reload());

        /// <summary>
        /// Adds the current page to the personal bookmarks, or removes it when it is one.
        /// </summary>
        public ICommand ToggleBookmarkCommand => new RelayCommands(_ => ToggleBookmark());

        public ICommand OpenUserInfoCommand => new RelayCommands(_ =>
        {
            // A click while IsUserInfoJustClosed is set does not toggle the panel. Every click
            // then clears the flag, so only one click is swallowed.
            if (!UserInfoViewModel.IsUserInfoJustClosed)
            {
                UserInfoViewModel.IsUserInfoVisible = !UserInfoViewModel.IsUserInfoVisible;
            }

            UserInfoViewModel.IsUserInfoJustClosed = false;
        });

        private void Navigate(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            text = text.Trim();
            if (text.StartsWith(InternalScheme, StringComparison.OrdinalIgnoreCase))
            {
                _navigationController.NavigatePageByUrl(text, this);
                return;
            }

            // Text that IsUrl rejects is dropped; nothing is searched.
            if (!_navigationHelperService.IsUrl(text))
            {
                return;
            }

            var url = Uri.TryCreate(text, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) ? uri : new Uri(Uri.UriSchemeHttps + "://" + text);
            // With no current web view, the address opens in a new tab.
            if (_currentWebView == null)
            {
                EventAggregator.Instance.PublishCreateNewTabCommand(this, new CreateTabEventArgs(url.AbsoluteUri, null));
                return;
            }

            _currentWebView.Source = url;
        }

        private void OnNavigateUrl(object sender, EventArgs<string> e)
        {
            Navigate(e.Value);
        }

        private void OnWebViewChanged(object sender, WebViewChangedEventArgs e)
        {
            // The handler moves from the old web view to the new one, so only the current web view
            // updates the address. A null web view leaves Address as it was.
            if (_currentWebView != null)
            {
                _currentWebView.SourceChanged -= OnSourceChanged;
            }

            _currentWebView = e.WebView;
            if (_currentWebView != null)
            {
                _currentWebView.SourceChanged += OnSourceChanged;
                Address = _currentWebView.Source?.AbsoluteUri ?? string.Empty;
            }
        }

        private void OnSourceChanged(object sender, EventArgs e)
        {
            Address = _currentWebView?.Source?.AbsoluteUri ?? string.Empty;
        }

        private void ToggleBookmark()
        {
            // Addresses that IsUrl rejects are never bookmarked or unbookmarked.
            if (!_navigationHelperService.IsUrl(Address))
            {
                return;
            }

            if (_personalBookmarkService.IsAlreadyInBookmark(Address, (int)BookMarkType.Personal))
            {
                // Lookup and removal are both by address, so the star follows the address text,
                // not the page.
                _personalBookmarkService.DeleteBookmark(Address);
            }
            else
            {
                var title = _currentWebView?.CoreWebView2?.DocumentTitle;
                _personalBookmarkService.AddBookmark(new BookmarkModel
                {
                    Url = Address,
                    Title = string.IsNullOrWhiteSpace(title) ? Address : title,
                    BookmarkType = (int)BookMarkType.Personal,
                    Timestamp = DateTime.Now.ToFileTime().ToString(),
                    FavIcon = _currentWebView?.CoreWebView2?.FaviconUri is { Length: > 0 } favIcon ? favIcon : "/Assets/DratavoSurfIcon.png",
                });
            }

            // Published after the change, so every subscriber, including this view model's own
            // handler, refreshes its star.
            EventAggregator.Instance.PublishNotifyBookmarkCommand();
        }

        private void UpdateBookmarkIcon()
        {
            // For addresses that IsUrl rejects, the star stays unfilled without asking the
            // bookmark service.
            BookmarkIconSource = _navigationHelperService.IsUrl(Address) && _personalBookmarkService.IsAlreadyInBookmark(Address, (int)BookMarkType.Personal) ? BookmarkedIcon : NotBookmarkedIcon;
        }
    }
}

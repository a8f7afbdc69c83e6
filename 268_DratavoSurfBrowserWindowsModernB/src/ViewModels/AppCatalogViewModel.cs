/*
 * Shows the app catalog by fetching items from the catalog service and replacing ListItems, both
 * on page load and whenever the image cache service raises CatalogRefreshHandler. Selecting a
 * bookmark item raises the shared EventAggregator navigation event with its URL. Selecting a
 * bookmark folder opens a popup whose contents are pushed into the injected bookmark folder view
 * model. The IsBookmarkFolderPopupVisible flag ties these together: it blocks further selections
 * while open and is cleared by Escape, the close command, replacing the list, navigating or
 * Dispose.
 */
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Commands;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities;
using Dratavo.SurfBrowser.WindowsModern.Model;
using Dratavo.SurfBrowser.WindowsModern.Model.Configuration;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    public class AppCatalogViewModel : ViewModelBase, IAppCatalogViewModel
    {
        #region Private Members
        private readonly IAppCatalogService _appCatalogService;
        private readonly IImageCacheService _imageCacheService;
        private ObservableCollection<AppCatalogModel> _listItems;
        private bool _isBookmarkFolderPopupVisible = false;
        private IBookmarkFolderViewModel _bookmarkFolderViewModel;
        #endregion

        #region Constructor
        public AppCatalogViewModel(IAppCatalogService appCatalogService, IBookmarkFolderViewModel bookmarkFolderViewModel, IImageCacheService imageCacheService)
        {
            _appCatalogService = appCatalogService ?? throw new ArgumentNullException(nameof(appCatalogService));
            _bookmarkFolderViewModel = bookmarkFolderViewModel ?? throw new ArgumentNullException(nameof(bookmarkFolderViewModel));
            _imageCacheService = imageCacheService ?? throw new ArgumentNullException(nameof(imageCacheService));
            // Subscribed at construction; each refresh reloads the whole catalog.
            _imageCacheService.CatalogRefreshHandler += OnRefreshReceived;
        }
        #endregion

        #region Public Members
        public ObservableCollection<AppCatalogModel> ListItems
        {
            get => _listItems;
            set
            {
                // Assigning the same collection again does nothing; a new collection closes any
                // open folder popup before the view is notified.
                if (Equals(value, _listItems)) return;

                _listItems = value;
                IsBookmarkFolderPopupVisible = false;
                OnPropertyChanged(nameof(ListItems));
            }
        }

        public ICommand OnItemSelectedCommand => new RelayCommands(RedirectToUrl);

        public ICommand PageLoadedCommand => new AsyncRelayCommand(LoadAppCatalogItem);

        public ICommand CloseBookmarkPopupCommand => new RelayCommands(CloseBookMarkPopUp);

        public ICommand KeyDownEventCommand => new RelayCommands(CloseBookMarkPopUpOnEscape);

        public bool IsBookmarkFolderPopupVisible
        {
            get => _isBookmarkFolderPopupVisible;
            set
            {
                _isBookmarkFolderPopupVisible = value;
                OnPropertyChanged(nameof(IsBookmarkFolderPopupVisible));
            }
        }

        public IBookmarkFolderViewModel BookmarkFolderViewModelInstance
        {
            get => _bookmarkFolderViewModel;
            set
            {
                _bookmarkFolderViewModel = value;
                OnPropertyChanged(nameof(BookmarkFolderViewModelInstance));
            }
        }

        public override void Dispose()
        {
            IsBookmarkFolderPopupVisible = false;
        }
        #endregion

        #region Commands
        private void CloseBookMarkPopUp(object obj)
        {
            IsBookmarkFolderPopupVisible = false;
        }

        private void CloseBookMarkPopUpOnEscape(object obj)
        {
            if (obj is System.Windows.Input.KeyEventArgs args && args.Key == Key.Escape)
            {
                IsBookmarkFolderPopupVisible = false;
            }
        }

        private void RedirectToUrl(object item)
        {
            // While the folder popup is open, clicks on the catalog behind it are ignored.
            if(IsBookmarkFolderPopupVisible)
            {
                return;
            }

            if (item is AppCatalogModel selectedItem && selectedItem.AppCatalogType == AppCatalogType.BookmarkFolder)
            {
                IsBookmarkFolderPopupVisible = true;
                var bookmarks = selectedItem.Bookmarks;
                // Copies cached thumbnail data onto each bookmark object in place before they are
                // shown; bookmarks with no cache entry keep their current data.
                foreach(var bookmark in bookmarks) 
                {
                    var cachedImage = _imageCacheService.GetImage(bookmark.Url);
                    if(cachedImage != null) { bookmark.CachedImageData = cachedImage.CachedImageData; }
                }
                // A new collection is assigned on each open, so the folder view model gets a fresh
                // list.
                BookmarkFolderViewModelInstance.ListItems = new ObservableCollection<Bookmark>(bookmarks);
                BookmarkFolderViewModelInstance.FolderName = selectedItem.Title;

            }
            else if (item is AppCatalogModel selectedItemModel && selectedItemModel.AppCatalogType == AppCatalogType.Bookmark)
            {
                RedirectBookmarkUrl(selectedItemModel.Url);
            }
        }

        private async Task LoadAppCatalogItem(object args)
        {
            var items = await _appCatalogService.GetAppCatalogs();
            ListItems = new ObservableCollection<AppCatalogModel>(items);
        }
        #endregion

        #region Private Methods
        private void RedirectBookmarkUrl(string url)
        {
            // The popup is closed even when the URL is empty and no navigation is raised.
            IsBookmarkFolderPopupVisible = false;
            if(!string.IsNullOrEmpty(url))
            {
                EventRaiser.Raise(EventAggregator.Instance.NavigateUrlEventHandler, this, url);
            }
        }
        #endregion

        #region Eventhandler
        private async void OnRefreshReceived(object sender, EventArgs args)
        {
            // Reuses the page-load path; LoadAppCatalogItem does not use its argument.
            await LoadAppCatalogItem(default);
        }
        #endregion
    }
}

/*
 * View model for a bookmark folder page: it holds the folder name and the list of bookmarks to
 * bind, and it turns a selected bookmark into a navigation request raised on the shared
 * EventAggregator.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Commands;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    using Dratavo.SurfBrowser.WindowsModern.Abstractions;

    public class BookmarkFolderViewModel : ViewModelBase, IBookmarkFolderViewModel
    {
        private ObservableCollection<Dratavo.SurfBrowser.WindowsModern.Model.Configuration.Bookmark> _listItems;
        private string _folderName;

        private readonly IAppCatalogService appCatalogService;
        public BookmarkFolderViewModel(
            IAppCatalogService appCatalogService)
        {
            this.appCatalogService = appCatalogService ?? throw new ArgumentNullException(nameof(appCatalogService));
        }

        public ObservableCollection<Dratavo.SurfBrowser.WindowsModern.Model.Configuration.Bookmark> ListItems
        {
            get => _listItems;
            set
            {
                // For a collection, Equals compares references, so assigning the same instance
                // again raises no notification.
                if (Equals(value, _listItems)) return;
                _listItems = value;
                OnPropertyChanged(nameof(ListItems));
            }
        }

        public string FolderName
        {
            get => _folderName;
            set
            {
                if (Equals(value, _folderName)) return;
                _folderName = value;
                OnPropertyChanged(nameof(FolderName));
            }
        }

        public ICommand OnItemSelectedCommand => new RelayCommands(OnItemSelected);

        public ICommand PageLoadedCommand => new RelayCommands(PageLoaded);

        private void OnItemSelected(object selectedObj)
        {
            // Parameters that are not a Bookmark, null included, are ignored.
            if (selectedObj is Dratavo.SurfBrowser.WindowsModern.Model.Configuration.Bookmark bookmark)
            {
                LoadBookmarkUrl(bookmark.Url);
            }
        }

        private void PageLoaded(object _)
        {
            // Each page load puts in a new empty collection, which drops any previous items;
            // because it is a new instance, the change notification fires.
            ListItems = new ObservableCollection<Dratavo.SurfBrowser.WindowsModern.Model.Configuration.Bookmark>();
        }

        private void LoadBookmarkUrl(string url)
        {
            // A null or empty URL does not navigate.
            if (!string.IsNullOrEmpty(url))
            {
                // Raises the shared navigate-URL handler with this view model as sender and the
                // URL as payload.
                EventRaiser.Raise(EventAggregator.Instance.NavigateUrlEventHandler, this, url);
            }
        }

    }
}

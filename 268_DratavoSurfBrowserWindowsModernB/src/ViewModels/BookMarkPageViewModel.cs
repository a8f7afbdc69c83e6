using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Commands;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Converter;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Models;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Views;
using Dratavo.SurfBrowser.WindowsModern.Model;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    /// <summary>
    /// View model for the bookmarks page. Type codes used throughout: 0 shows all bookmarks, 1
    /// personal and 2 corporate. Corporate items are always placed ahead of personal ones in
    /// Bookmarks.
    /// </summary>
    public class BookMarkPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Provides access to operations for managing personal bookmarks.
        /// </summary>
        private readonly IPersonalBookmarkService personalBookmarkService;

        /// <summary>
        /// Provides access to corporate bookmark management functionality.
        /// </summary>
        private readonly ICorporateBookmarkService corporateBookmarkService;

        /// <summary>
        /// Provides access to the cached images of the bookmarked sites.
        /// </summary>
        private readonly IImageCacheService imageCacheService;

        /// <summary>
        /// Provides navigation helper operations, such as resolving the domain of a URL.
        /// </summary>
        private readonly INavigationHelperService navigationHelperService;

        /// <summary>
        /// Provides access to the payload configuration.
        /// </summary>
        private readonly ISurfPayloadService surfPayloadService;//Payload feature

        /// <summary>
        /// The currently selected bookmark.
        /// </summary>
        private BookmarkModel selectedBookmark;
        
        /// <summary>
        /// Represents the text used to filter the bookmarks.
        /// </summary>
        private string searchTerm = string.Empty;

        /// <summary>
        /// Indicates whether corporate bookmarks are available.
        /// </summary>
        private bool isPersonalBookMark;

        /// <summary>
        /// Used to track the index of selected boot mark type
        /// </summary>
        private int selectedBookMarkIndex;

        /// <summary>
        /// Indicates whether the edit remove popup is shown.
        /// </summary>
        private bool enableEditRemovePopup;

        /// <summary>
        /// Indicates whether the edit popup is shown.
        /// </summary>
        private bool enableEditPopup;

        /// <summary>
        /// Indicates whether the delete popup is shown.
        /// </summary>
        private bool enableDeletePopup;

        /// <summary>
        /// The URL of the selected bookmark before it has been changed.
        /// </summary>
        private string previousUrl;

        /// <summary>
        /// Represents the collection of bookmarks associated with an application, where each item provides a
        /// view model for a bookmark and is identified by its unique index.
        /// </summary>
        private ObservableCollection<BookMarkItemViewModel> bookmarks = new ObservableCollection<BookMarkItemViewModel>();

        /// <summary>
        /// Indicates whether bookmarks are currently available.
        /// </summary>
        private bool bookMarksAvailability = true;

        /// <summary>
        /// Used for hyperlink disable functionality
        /// </summary>
        private bool isEditAllowed = true;
        #region Constructor

        /// <summary>
        /// All five services are required; a null argument throws before the event subscription is
        /// made.
        /// </summary>
        public BookMarkPageViewModel(
            IPersonalBookmarkService personalBookmarkService,
            ICorporateBookmarkService corporateBookmarkService,
            IImageCacheService imageCacheService,
            INavigationHelperService navigationHelperService,
            ISurfPayloadService surfPayloadService)
        {
            this.personalBookmarkService = personalBookmarkService ?? throw new ArgumentNullException(nameof(personalBookmarkService));
            // SelectedBookmark starts as an empty model rather than null, so the save and delete
            // paths can read it before any item has been selected.
            this.selectedBookmark = new BookmarkModel();
            this.corporateBookmarkService = corporateBookmarkService ?? throw new ArgumentNullException(nameof(corporateBookmarkService));
            this.imageCacheService = imageCacheService ?? throw new ArgumentNullException(nameof(imageCacheService));
            this.navigationHelperService = navigationHelperService ?? throw new ArgumentNullException(nameof(navigationHelperService));
            this.surfPayloadService = surfPayloadService ?? throw new ArgumentNullException(nameof(surfPayloadService));
            // Lets other parts of the browser clear the search text when the bookmark page is
            // addressed; see ClearSearchedTexts.
            EventAggregator.Instance.ClearSearchedTextEventHandler += ClearSearchedTexts;
        }

        #endregion
        #region Commands

        /// <summary>
        /// Gets a command that retrieves all corporate bookmarks and updates the UI.
        /// </summary>
        public ICommand CorporateBookMarkCommand => new RelayCommands(async _ =>
        {
            // 2 selects corporate bookmarks only; SearchBookmarksAsync reads this code, so it must
            // be set before the search runs.
            BookMarkTypeSelected = 2; //It is representing corporate book mark type
            await this.SearchBookmarksAsync(null);
        });

        /// <summary>
        /// Gets a command that retrieves all personal bookmarks and updates the UI.
        /// </summary>
        public ICommand PersonalBookMarkCommand => new AsyncRelayCommand(async _ =>
        {
            // 1 selects personal bookmarks only; set before the search for the same reason.
            BookMarkTypeSelected = 1; //It is representing personal book mark type
            await this.SearchBookmarksAsync(null);
        });

        /// <summary>
        /// Gets a command that opens a url in a new tab
        /// </summary>
        public ICommand DoubleClickBookMarkCommand => new RelayCommands(CreateNewTab);

        /// <summary>
        /// Gets a command that opens a url in a new tab
        /// </summary>
        public ICommand CreateNewTabCommand => new RelayCommands(CreateNewTab);

        /// <summary>
        /// Gets a command that shows the edit bookmark UI
        /// </summary>
        public ICommand EditBookMarkCommand => new RelayCommands(HandleShowingEditPopup);

        /// <summary>
        /// Gets a command that hides the edit bookmark UI
        /// </summary>
        public ICommand CancelEditBookMarkCommand => new RelayCommands(HandleHidingEditPopup);

        /// <summary>
        /// Gets a command that saves the edited bookmark and refreshes the page content.
        /// </summary>
        public ICommand SaveEditedBookMarkCommand => new AsyncRelayCommand(async _ =>
        {
            // An empty title skips the save and leaves the edit popup open. Titles taken from a
            // selected item are never null because SetSelectedBookMarkItemState turns null into an
            // empty string.
            if (SelectedBookmark.Title != string.Empty)
            {
                // Only the type and id are copied into the model that is passed on; the old URL,
                // new URL and new title go to EditBookmark as separate arguments.
                BookmarkModel selectedBookmark = new BookmarkModel();
                selectedBookmark.BookmarkType = SelectedBookmark.BookmarkType;
                selectedBookmark.BookmarkId = SelectedBookmark.BookmarkId;
                // PreviousUrl holds the URL as it was when the item was selected, and
                // SelectedBookmark.Url holds the edited value. Both are needed here.
                this.personalBookmarkService.EditBookmark(selectedBookmark, PreviousUrl, SelectedBookmark.Url, SelectedBookmark.Title);
                this.EnableEditPopup = false;
                // Reloads from the services so the edited values come from storage rather than
                // from the edited model.
                await this.SearchBookmarksAsync(null);
            }
        });

        /// <summary>
        /// Gets a command that shows the delete bookmark UI
        /// </summary>
        public ICommand OpenDeleteBookMarkPopupCommand => new RelayCommands(HandleShowingRemovePopup);

        /// <summary>
        /// Gets a command that deletes a bookmark. Hides the delete bookmark UI
        /// </summary>
        public ICommand DeleteBookmarkCommand => new RelayCommands(HandleDeletingBookmark);

        /// <summary>
        /// Gets a command that hides the delete bookmark UI
        /// </summary>
        public ICommand CancelDeleteBookmarkCommand => new RelayCommands(HandleHidingRemovePopup);

        /// <summary>
        /// Clears the search text and refreshes the bookmark page content.
        /// </summary>
        public ICommand ClearSearchItem => new AsyncRelayCommand(async _ =>
        {
            // Set before refreshing because the search reads SearchTerm. The setter raises a
            // change only if the value actually differs.
            SearchTerm = string.Empty;
            await this.RefreshPageContentAsync(null);
        });


        /// <summary>
        /// Gets a command that shows the edit delete UI
        /// </summary>
        public ICommand OpenEditDeleteBookMarkPopupCommand => new RelayCommands(HandelOpenEditDeleteBookMarkPopup);

        /// <summary>
        /// Gets a command that hides the edit delete UI
        /// </summary>
        public ICommand CloseEditDeleteBookMarkPopupCommand => new RelayCommands(HandelCloseEditDeleteBookMarkPopup);

        /// <summary>
        /// Gets a command that hides the delete UI
        /// </summary>
        public ICommand CloseDeleteBookMarkPopupCommand => new RelayCommands(HandelCloseDeleteBookMarkPopup);

        /// <summary>
        /// Gets a command that hides the edit UI
        /// </summary>
        public ICommand CloseEditBookMarkPopupCommand => new RelayCommands(HandelCloseEditBookMarkPopup);

        /// <summary>
        /// Gets a command that searches and shows the bookmarks of the selected type
        /// </summary>
        public ICommand SearchCommand => new AsyncRelayCommand(SearchBookmarksAsync);

        /// <summary>
        /// Gets a command that loads the bookmarks of the page
        /// </summary>
        public ICommand PageLoadedCommand => new AsyncRelayCommand(RefreshPageContentAsync);

        /// <summary>
        /// Gets a command that refreshes the bookmarks based on the searched text.
        /// </summary>
        public ICommand PreviewKeyUpCommand => new AsyncRelayCommand(async _ => 
        {
            await this.SearchBookmarksAsync(null);
        });
        #endregion

        #region Public Properties
        /// <summary>
        /// Used for Hyperlink disable functionality.
        /// </summary>
        public bool IsEditAllowed
        {
            // Read from the payload configuration on every get. A missing configuration counts as
            // not disabled, so editing is allowed.
            get => !(this.surfPayloadService.GetPayloadConfig()?.CvPayloadList?.CvPayload?.ApplicationSettings?.DisableBookmarks ?? false);
            set
            {
                this.isEditAllowed = value;
                OnPropertyChanged(nameof(IsEditAllowed));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether bookmarks are currently available.
        /// </summary>
        public bool BookMarksAvailability
        {
            get => this.bookMarksAvailability;
            set
            {
                this.bookMarksAvailability = value;
                OnPropertyChanged(nameof(BookMarksAvailability));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether corporate bookmarks are available for the current user.
        /// </summary>
        public bool BookMarkTypeCorporate
        {
            get
            {
                return this.isPersonalBookMark;
            }

            set
            {
                this.isPersonalBookMark = value;
                OnPropertyChanged(nameof(BookMarkTypeCorporate));
            }
        }

        /// <summary>
        /// Gets or sets the index of the selected bookmark type.
        /// </summary>
        public int BookMarkTypeSelected
        {
            get
            {
                return this.selectedBookMarkIndex;
            }

            set
            {
                this.selectedBookMarkIndex = value;

                OnPropertyChanged(nameof(BookMarkTypeSelected));
            }
        }

        /// <summary>
        /// Gets or sets the collection of bookmarks to display in the UI.
        /// </summary>
        public ObservableCollection<BookMarkItemViewModel> Bookmarks
        {
            get
            {
                return this.bookmarks;
            }

            set
            {
                this.bookmarks = value;
                OnPropertyChanged(nameof(Bookmarks));
            }
        }

        /// <summary>
        /// Used for filtering the books based on a search term
        /// </summary>
        public string SearchTerm
        {
            get
            {
                return this.searchTerm;
            }

            set
            {
                // Skips the notification when the value is unchanged, which avoids redundant
                // binding updates on each key press.
                if (this.searchTerm != value)
                {
                    this.searchTerm = value;
                    OnPropertyChanged(nameof(SearchTerm));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the edit remove popup is enabled.
        /// </summary>
        public bool EnableEditRemovePopup
        {
            get => this.enableEditRemovePopup;
            set
            {
                this.enableEditRemovePopup = value;
                OnPropertyChanged(nameof(this.EnableEditRemovePopup));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the edit popup is enabled.
        /// </summary>
        public bool EnableEditPopup
        {
            get => this.enableEditPopup;
            set
            {
                this.enableEditPopup = value;
                OnPropertyChanged(nameof(this.EnableEditPopup));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the delete popup is enabled.
        /// </summary>
        public bool EnableDeletePopup
        {
            get => this.enableDeletePopup;
            set
            {
                this.enableDeletePopup = value;
                OnPropertyChanged(nameof(this.EnableDeletePopup));
            }
        }

        /// <summary>
        /// Gets or sets the URL before it has been changed.
        /// </summary>
        public string PreviousUrl
        {
            get => this.previousUrl;
            set
            {
                this.previousUrl = value;
                OnPropertyChanged(nameof(this.PreviousUrl));
            }
        }


        /// <summary>
        /// Selected Book Mark modal, This will maintain the currently selected Book Mark Details.
        /// </summary>
        public BookmarkModel SelectedBookmark 
        {            
            get => selectedBookmark;
            set
            {
                // Reference comparison only. Changes made to properties of the same instance do
                // not pass this check, so they need an explicit notification.
                if (selectedBookmark != value)
                {
                    selectedBookmark = value;                   
                    OnPropertyChanged(nameof(SelectedBookmark));
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Searches the bookmarks of the selected type by the search term and shows them.
        /// </summary>
        /// <param name="parameter">The command parameter. Not used.</param>
        private async Task SearchBookmarksAsync(object parameter)
        {
            // Corporate items must be inserted before personal ones. The corporate
            // InsertToCollection overload clears Bookmarks again, so running it second would wipe
            // the personal results.
            this.Bookmarks.Clear();

            // 0 represents all bookmark types, 2 the corporate bookmark type
            if (this.BookMarkTypeSelected == 0 || this.BookMarkTypeSelected == 2)
            {
                List<Dratavo.SurfBrowser.WindowsModern.Model.Configuration.Bookmark> searchCorporateBookmarks =
                    this.corporateBookmarkService.GetAllCorporateBookmarks()?
                        .Where(a => a.Title.IndexOf(this.SearchTerm, StringComparison.OrdinalIgnoreCase) >= 0 ||
                            a.Url.IndexOf(this.SearchTerm, StringComparison.OrdinalIgnoreCase) >= 0)
                        .ToList();

                // A null service result or an empty match leaves the corporate part out, so
                // BookMarkTypeCorporate is left as it was.
                if (searchCorporateBookmarks != null && searchCorporateBookmarks.Any())
                {
                    ConvertAndPushModelToCorporateViewModel(searchCorporateBookmarks);
                }
            }

            // 0 represents all bookmark types, 1 the personal bookmark type
            if (this.BookMarkTypeSelected == 0 || this.BookMarkTypeSelected == 1)
            {
                // Personal filtering is done by the service with the same SearchTerm. The returned
                // list is passed on directly, and ObservableCollection throws on a null list.
                List<BookmarkModel> bookmarks = await this.personalBookmarkService.FilterBookmarkByTitleAndUrl(this.SearchTerm);
                ConvertAndPushModelToViewModel(bookmarks);
            }

            // Computed after both sources have run, so "no bookmarks" is shown only when neither
            // type produced a match.
            this.BookMarksAvailability = this.Bookmarks.Count > 0;
        }

        /// <summary>
        /// Reloads the bookmarks shown on the page.
        /// </summary>
        /// <param name="parameter">The command parameter. Not used.</param>
        private async Task RefreshPageContentAsync(object parameter)
        {
            await this.SearchBookmarksAsync(null);
        }

        /// <summary>
        /// Converts a collection of bookmark models to their corresponding view models and adds them to the current
        /// collection.
        /// </summary>
        /// <remarks>The method does not clear existing items in the collection before adding new ones.</remarks>
        /// <param name="bookmarks">The list of bookmark models to be converted and inserted into the collection. Cannot be null.</param>
        /// <param name="showIcon">true to display the bookmark icon; otherwise, false. Defaults to true.</param>
        private void ConvertAndPushModelToViewModel(List<BookmarkModel> bookmarks, bool showIcon = true)
        {
            // Wraps the list so it matches the personal InsertToCollection overload. Icons are
            // applied afterwards, once the items are in Bookmarks.
            ObservableCollection<BookmarkModel> modalBookMark = new ObservableCollection<BookmarkModel>(bookmarks);
            this.InsertToCollection(modalBookMark, showIcon);
            // Runs after the insert because CacheImages works over the items already in Bookmarks.
            this.CacheImages();
        }

        /// <summary>
        /// Adds new tab with bookmarked title without closing the current tab
        /// </summary>
        /// <param name="sender">Object-that fired events</param>
        /// <param name="e">Additional event arguments.</param>
        private void HandelCreateNewBookMarkTab(object sender, EventArgs e)
        {
            EventAggregator.Instance.PublishCreateNewTabCommand(sender, new CreateTabEventArgs());
        }

        /// <summary>
        /// Converts the collection of bookmark to corporate bookmark models to their corresponding view models and adds them to the current
        /// collection.
        /// </summary>
        /// <remarks>Each bookmark view model is configured to use the default favorite icon (BookmarksAppMenu.png).</remarks>
        /// <param name="corporateBookmarks">The list of corporate bookmark models to be converted and inserted into the collection. Cannot be null.</param>
        /// <param name="showIcon">true to display the default bookmark favicon; otherwise, false. Defaults to true.</param>
        private void ConvertAndPushModelToCorporateViewModel(List<Dratavo.SurfBrowser.WindowsModern.Model.Configuration.Bookmark> corporateBookmarks, bool showIcon = true)
        {
            ObservableCollection<Dratavo.SurfBrowser.WindowsModern.Model.Configuration.Bookmark> modalBookMark = new ObservableCollection<Dratavo.SurfBrowser.WindowsModern.Model.Configuration.Bookmark>(corporateBookmarks);
            // Always true in practice, because the only caller passes a non-empty list.
            this.BookMarkTypeCorporate = (modalBookMark.Count == 0) ? false : true;
            this.InsertToCollection(modalBookMark, showIcon);
        }

        /// <summary>
        /// Adds the specified personal bookmarks to the current collection and subscribes to their open requests.
        /// </summary>
        /// <param name="bookmarks">The collection of bookmark models to insert. Cannot be null.</param>
        /// <param name="showIcon">A value indicating whether to display an icon for each bookmark.</param>
        private void InsertToCollection(ObservableCollection<BookmarkModel> bookmarks, bool showIcon = true)
        {
            // Evaluated once per batch, and every item in the batch gets the same hyperlink
            // setting. A missing configuration means hyperlinks are allowed.
            bool isHyperlinkAllowed = !(this.surfPayloadService.GetPayloadConfig()?.CvPayloadList?.CvPayload?.ApplicationSettings?.DisableBookmarks ?? false);
            foreach (BookmarkModel bookmark in bookmarks)
            {
                BookMarkItemViewModel bookMarkItemViewModel = BookmarkConverter.ToViewModel(bookmark, isHyperlinkAllowed);
                // Edit, delete and selection requests from each personal item come back through
                // HandleBookMarkOpenRequested. Corporate items are not subscribed, so they cannot
                // open these popups.
                bookMarkItemViewModel.OpenRequested += HandleBookMarkOpenRequested;
                bookMarkItemViewModel.BookMarkIconToShow = showIcon;
                this.Bookmarks.Add(bookMarkItemViewModel);
            }
        }

        /// <summary>
        /// Replaces the current collection with the specified corporate bookmarks.
        /// </summary>
        /// <param name="bookmarks">The collection of bookmark models to insert. Each bookmark is converted to a view model and added to the
        /// current collection. Cannot be null.</param>
        /// <param name="showIcon">A value indicating whether to display an icon for each bookmark. If <see langword="true"/>, icons are shown;
        /// otherwise, they are hidden.</param>
        private void InsertToCollection(ObservableCollection<Dratavo.SurfBrowser.WindowsModern.Model.Configuration.Bookmark> bookmarks, bool showIcon = true)
        {
            bool isHyperlinkAllowed = !(this.surfPayloadService.GetPayloadConfig()?.CvPayloadList?.CvPayload?.ApplicationSettings?.DisableBookmarks ?? false);
            // This overload replaces the whole collection. Callers that combine types must call it
            // before adding personal items.
            this.Bookmarks.Clear();
            for (int i = 0; i < bookmarks.Count; i++)
            {
                // The item's position in the filtered list is passed along with it, so the same
                // bookmark can get a different value after a different search.
                BookMarkItemViewModel bookMarkItemViewModel = BookmarkConverter.ToCorporateViewModel(bookmarks[i], i, showIcon, isHyperlinkAllowed);
                // Corporate items always use this fixed asset and are skipped by CacheImages.
                bookMarkItemViewModel.BookMarkFavIcon = "/Assets/BookmarksAppMenu.png";
                this.Bookmarks.Add(bookMarkItemViewModel);
            }
        }

        /// <summary>
        /// Opens the URL of the given bookmark in a new tab.
        /// </summary>
        /// <param name="obj">A BookMarkItemViewModel or a corporate bookmark whose URL is opened.</param>
        private void CreateNewTab(object obj)
        {
            string url = string.Empty;
            BookMarkItemViewModel bookMarkItem = obj as BookMarkItemViewModel;
            // A view model's URL takes priority. A raw corporate model is used only when obj is
            // not a view model.
            if (bookMarkItem?.BookMarkUrl != null)
            {
                url = bookMarkItem.BookMarkUrl;
            }
            else if (bookMarkItem == null && obj is Dratavo.SurfBrowser.WindowsModern.Model.Configuration.Bookmark bookmark && bookmark.Url != null)
            {
                url = bookmark.Url;
            }

            // Published even when no URL was found; in that case the new tab gets an empty string.
            EventAggregator.Instance.PublishCreateNewTabCommand(this, new CreateTabEventArgs(url, null));
        }

        /// <summary>
        /// Sets the selected bookmark or toggles the visibility of specific popups based on the provided event data.
        /// </summary>
        /// <remarks>
        /// If the event data is a CloseTabEventArgs holding a BookMarkItemViewModel, its state is set as the selected
        /// bookmark. If the sender is a string, certain values toggle the visibility of specific popups.
        /// </remarks>
        /// <param name="sender">The source of the event, which may be a string value indicating the desired popup to display.</param>
        /// <param name="e">Additional event data.</param>
        private void HandleBookMarkOpenRequested(object sender, EventArgs e)
        {
            // The selection is copied before any popup flag is set, so an opening popup already
            // binds to this item's data.
            if (e is CloseTabEventArgs closeTabEventArgs)
            {
                if (closeTabEventArgs.Element is BookMarkItemViewModel bookMarkItem)
                {
                    this.SetSelectedBookMarkItemState(bookMarkItem);
                }
            }


            // To show the existing edit popup on click of three dots
            if (sender is string isEditBookMarkOnThreeDots && isEditBookMarkOnThreeDots == "OpenEditBookmarkOnThreeDots")
            {
                this.EnableEditRemovePopup = true;
            }

            // To show the existing edit popup
            if (sender is string isEditBookMark && isEditBookMark == "OpenEditBookmarkPopup")
            {
                this.EnableEditPopup = true;
            }

            // To show the existing delete popup
            if (sender is string isBookMarkDeletePopup && isBookMarkDeletePopup == "OpenDeleteBookmarkPopup")
            {
                this.EnableDeletePopup = true;
            }
        }

        /// <summary>
        /// Removes the bookmark for the selected URL from the bookmarks collection and deletes it by ID.
        /// </summary>
        private void RemoveBookmarkByURL()
        {
            // The list entry is removed only when the selected item has a URL. Deletion from
            // storage by id happens in either case.
            string url = this.SelectedBookmark.Url;
            // Matching requires type 1 as well, so a corporate item whose number equals the id is
            // never removed. Only the first match is removed.
            int type = 1; // Representing personal bookmark type;
            var bookmarkId = this.SelectedBookmark.BookmarkId;
            if (!string.IsNullOrEmpty(url))
            {
                for (int i = 0; i < this.Bookmarks.Count; i++)
                {
                    if (this.Bookmarks[i].BookMarkId == bookmarkId && this.Bookmarks[i].BookMarkType == type)
                    {
                        this.Bookmarks.RemoveAt(i);
                        break;
                    }
                }
            }

            this.DeleteBookmarkById(bookmarkId);
        }

        /// <summary>
        /// Deletes a bookmark with the specified identifier from persistent storage.
        /// </summary>
        /// <param name="bookmarkId">The unique identifier of the bookmark to delete. Must be a valid, existing bookmark ID.</param>
        private void DeleteBookmarkById(int bookmarkId)
        {
            // The property notification is raised only when the service reports more than zero
            // affected rows. The in-memory removal above has already happened either way.
            long result = this.personalBookmarkService.DeleteBookmark(bookmarkId);
            if (result > 0)
            {
                OnPropertyChanged(nameof(Bookmarks));
            }
        }

        /// <summary>
        /// Enables editing mode for the bookmarks by hiding the edit remove popup and displaying the edit popup.
        /// </summary>
        /// <param name="obj">The command parameter. May be null.</param>
        private void HandleShowingEditPopup(object obj)
        {
            // All three flags are set so that only the edit popup is visible, even if the delete
            // popup was open.
            this.EnableEditRemovePopup = false;
            this.EnableEditPopup = true;
            this.EnableDeletePopup = false;
        }

        /// <summary>
        /// Hides the edit popup from view.
        /// </summary>
        /// <param name="obj">The command parameter. May be null.</param>
        private void HandleHidingEditPopup(object obj)
        {
            this.EnableEditPopup = false;
        }

        /// <summary>
        /// Handles the deletion of the currently selected bookmark, updates popup visibility, and refreshes the
        /// bookmarks page content.
        /// </summary>
        /// <param name="obj">The command parameter. May be null.</param>
        private void HandleDeletingBookmark(object obj)
        {
            // The popups are closed before the deletion runs, so they are hidden even if the
            // deletion throws.
            this.EnableEditRemovePopup = false;
            this.EnableDeletePopup = false;
            this.DeleteBookmarkAndRefreshPageContent();
        }

        /// <summary>
        /// Deletes the currently selected bookmark and refreshes the bookmark display and availability state.
        /// </summary>
        private void DeleteBookmarkAndRefreshPageContent()
        {
            this.RemoveBookmarkByURL();
            // Recomputed because deleting the last item must switch the page to its empty state.
            this.BookMarksAvailability = this.Bookmarks.Count > 0;
        }

        /// <summary>
        /// Displays the remove popup by updating the visibility state of related popups.
        /// </summary>
        /// <param name="obj">The command parameter. May be null.</param>
        private void HandleShowingRemovePopup(object obj)
        {
            this.EnableEditRemovePopup = false;
            this.EnableDeletePopup = true;
        }

        /// <summary>
        /// Hides the delete popup by updating the corresponding flag.
        /// </summary>
        /// <param name="obj">The command parameter. May be null.</param>
        private void HandleHidingRemovePopup(object obj)
        {
            this.EnableDeletePopup = false;
        }

        /// <summary>
        /// Sets the state of the selected bookmark item in the current context using the specified view model.
        /// </summary>
        /// <param name="obj">The bookmark item view model representing the selected bookmark. All properties are copied to the selected
        /// bookmark context; properties are set to an empty string if their value is null.</param>
        private void SetSelectedBookMarkItemState(BookMarkItemViewModel obj)
        {
            // Populate the selected Book Mark details
            this.SelectedBookmark.Url = !string.IsNullOrEmpty(obj.BookMarkUrl) ? obj.BookMarkUrl : string.Empty;
            // Null or empty values become string.Empty; the save command relies on this when it
            // compares Title.
            this.SelectedBookmark.Title = !string.IsNullOrEmpty(obj.BookMarkTitle) ? obj.BookMarkTitle : string.Empty;
            // Must follow the Url assignment. It records the value before the edit popup changes
            // it, and EditBookmark needs that old value.
            this.PreviousUrl = this.SelectedBookmark.Url;
            this.SelectedBookmark.BookmarkType = obj.BookMarkType;
            this.SelectedBookmark.BookmarkId = obj.BookMarkId;
            // Raised explicitly because the properties of the existing instance were changed in
            // place, and the setter's reference check would not fire.
            this.OnPropertyChanged(nameof(this.SelectedBookmark));
        }

        /// <summary>
        /// Hides the edit and remove popup UI elements from the display.
        /// </summary>
        /// <param name="obj">The command parameter. May be null.</param>
        private void HandelCloseEditDeleteBookMarkPopup(object obj)
        {
            this.EnableEditRemovePopup = false;
        }

        /// <summary>
        /// Opens the context menu for editing or deleting bookmarks by showing the edit/delete options.
        /// </summary>
        /// <param name="obj">The command parameter. May be null.</param>
        private void HandelOpenEditDeleteBookMarkPopup(object obj)
        {
            this.EnableEditRemovePopup = true;
        }

        /// <summary>
        /// Hides the delete popup from the display.
        /// </summary>
        /// <param name="obj">The command parameter. May be null.</param>
        private void HandelCloseDeleteBookMarkPopup(object obj)
        {
            this.EnableDeletePopup = false;
        }

        /// <summary>
        /// Closes the edit bookmark popup by disabling its visibility.
        /// </summary>
        /// <param name="obj">The command parameter. May be null.</param>
        private void HandelCloseEditBookMarkPopup(object obj)
        {
            this.EnableEditPopup = false;
        }

        /// <summary>
        /// Applies cached image data to the personal bookmark items.
        /// </summary>
        /// <remarks>This method updates the CachedImageData property of each personal bookmark item in the
        /// collection by matching cached images to the domains of the bookmark URLs.</remarks>
        private void CacheImages()
        {
            // Set cached images for personal bookmarks from the local device.
            List<string> bookmarkUrls = new List<string>();
            // Only non-corporate URLs are passed to the image cache. Corporate items use a fixed
            // icon.
            for (int i = 0; i < this.Bookmarks.Count; i++)
            {
                if (this.Bookmarks[i].BookMarkType != 2) //2 is representing corporate book mark type
                {
                    bookmarkUrls.Add(this.Bookmarks[i].BookMarkUrl);
                }
            }

            // The returned dictionary is keyed by domain, not by full URL, so bookmarks on the
            // same domain share one image.
            Dictionary<string, byte[]> cachedImages = this.imageCacheService.GetImages(bookmarkUrls);

            for (int i = 0; i < this.Bookmarks.Count; i++)
            {
                // The domain is resolved for every item, including corporate ones, but corporate
                // items are excluded by the type check below.
                string domain = this.navigationHelperService.GetDomain(this.Bookmarks[i].BookMarkUrl);

                // Items whose domain has no cached image keep their current CachedImageData.
                if (this.Bookmarks[i].BookMarkType != 2 && cachedImages.TryGetValue(domain, out byte[] image))
                {
                    this.Bookmarks[i].CachedImageData = image;
                }
            }
        }

        /// <summary>
        /// Clears the search text when the bookmark page is addressed.
        /// </summary>
        /// <param name="sender">Object-that fired events</param>
        /// <param name="e">Additional event arguments.</param>
        private void ClearSearchedTexts(object sender, EventArgs<string> e)
        {
            // Compared against the enum's name string, so renaming TabType.BookmarkPage changes
            // which event value clears the search.
            if (e.Value == TabType.BookmarkPage.ToString())
            {
                // Only the text is cleared. The list is not filtered again until the next search
                // or refresh.
                this.SearchTerm = string.Empty;
            }
        }

        /// <summary>
        /// Determines whether the current search term matches the specified bookmark's title or URL using a
        /// case-insensitive comparison.
        /// </summary>
        /// <param name="a">The bookmark to evaluate for a match against the search term.</param>
        /// <returns>true if the bookmark's title or URL contains the search term, ignoring case; otherwise, false.</returns>
        private bool GetSearchedResult(Dratavo.SurfBrowser.WindowsModern.Model.Configuration.Bookmark a) => a.Title.IndexOf(this.SearchTerm, StringComparison.OrdinalIgnoreCase) >= 0 ||
                        a.Url.IndexOf(this.SearchTerm, StringComparison.OrdinalIgnoreCase) >= 0;
        #endregion
    }
}

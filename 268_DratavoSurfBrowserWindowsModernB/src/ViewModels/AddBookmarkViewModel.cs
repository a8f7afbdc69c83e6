using System;
using System.ComponentModel;
using System.Windows.Input;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Commands;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities;
using Dratavo.SurfBrowser.WindowsModern.Model;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    /// <summary>
    /// Represents AddBookmark view model.
    /// </summary>
    public class AddBookmarkViewModel : ViewModelBase, IDataErrorInfo
    {
        /// <summary>
        /// Holds the fields of the page currently shown in the popup; URL is the key used for
        /// lookup, edit and delete.
        /// </summary>
        private readonly IPersonalBookmarkService mPersonalBookmarkService;
        private string mTitle;
        private string mURL;
        private string mFavIcon;
        private string mText;
        private bool mIsAddBookMarkPopupVisible;

        /// <summary>
        /// Initializes a new instance of the <see cref="AddBookmarkViewModel"/> class.
        /// </summary>
        /// <param name="personalBookmarkService">personal Bookmark service Instance.</param>
        public AddBookmarkViewModel(IPersonalBookmarkService personalBookmarkService)
        {
            mPersonalBookmarkService = personalBookmarkService ?? throw new ArgumentNullException(nameof(personalBookmarkService));
        }

        /// <summary>
        /// Gets or sets bookmark title.
        /// </summary>
        public string Title
        {
            get
            {
                return mTitle;
            }

            set
            {
                if (mTitle != value)
                {
                    mTitle = value;
                    OnPropertyChanged(nameof(Title));
                }
            }
        }

        /// <summary>
        /// Gets or sets bookmark url.
        /// </summary>
        public string URL
        {
            get
            {
                return mURL;
            }

            set
            {
                if (mURL != value)
                {
                    mURL = value;
                    OnPropertyChanged(nameof(URL));
                }
            }
        }

        /// <summary>
        /// Gets or sets favIcon string.
        /// </summary>
        public string FavIcon
        {
            get
            {
                return mFavIcon;
            }

            set
            {
                if (mFavIcon != value)
                {
                    mFavIcon = value;
                    OnPropertyChanged(nameof(FavIcon));
                }
            }
        }

        /// <summary>
        /// Gets or sets display text.
        /// </summary>
        public string Text
        {
            get
            {
                return mText;
            }

            set
            {
                if (mText != value)
                {
                    mText = value;
                    OnPropertyChanged(nameof(Text));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is add bookmark popup visible.
        /// </summary>
        public bool IsAddBookMarkPopupVisible
        {
            get
            {
                return mIsAddBookMarkPopupVisible;
            }

            set
            {
                mIsAddBookMarkPopupVisible = value;
                OnPropertyChanged(nameof(IsAddBookMarkPopupVisible));
            }
        }

        /// <summary>
        /// Gets remove bookmark popup command.
        /// </summary>
        public ICommand RemoveBookmarkCommand
        {
            get
            {
                return new RelayCommands(parameters =>
                {
                    // The bookmark is deleted by URL, and listeners are notified before the popup
                    // closes so they see the change first.
                    RemoveBookmark();
                    EventAggregator.Instance.PublishNotifyBookmarkCommand();
                    IsAddBookMarkPopupVisible = false;
                });
            }
        }

        /// <summary>
        /// Gets bookmark added command.
        /// </summary>
        public ICommand BookmarkAddedCommand
        {
            get
            {
                return new RelayCommands(parameters =>
                {
                    // Empty titles are ignored and the popup stays open; whitespace-only titles
                    // still pass here although the validator below flags them.
                    if (!string.IsNullOrEmpty(Title))
                    {
                        // The popup has already created or found the bookmark, so confirming only
                        // rewrites its title.
                        EditBookmark();
                        IsAddBookMarkPopupVisible = false;
                    }
                });
            }
        }

        /// <summary>
        /// Gets the close popup command.
        /// </summary>
        public ICommand ClosePopupCommand
        {
            get
            {
                return new RelayCommands(parameters =>
                {
                    IsAddBookMarkPopupVisible = false;
                });
            }
        }

        /// <summary>
        /// Gets the close popup command.
        /// </summary>
        public ICommand CloseAddBookMarkPopupCommand
        {
            get
            {
                return new RelayCommands(parameters =>
                {
                    IsAddBookMarkPopupVisible = false;
                });
            }
        }

        /// <summary>
        /// Gets error.
        /// </summary>
        public string Error
        {
            get
            {
                // No object-level error; validation is per property through the indexer.
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets this.
        /// </summary>
        /// <param name="columnName">column name.</param>
        /// <returns>value.</returns>
        public string this[string columnName]
        {
            get
            {
                // Only Title is validated; every other column reports no error.
                if (columnName == "Title")
                {
                    if (string.IsNullOrWhiteSpace(Title))
                    {
                        return "This is required";
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Open bookmark popup display dialog to add bookmark.
        /// </summary>
        /// <param name="title">page title.</param>
        /// <param name="favIconUrl">favourite icon url string.</param>
        /// <param name="address">url address string.</param>
        public void OpenAddBookmarkPopup(string title, string favIconUrl, string address)
        {
            // Fields are set before the lookup because AddBookmark reads them from the properties.
            Title = title;
            FavIcon = favIconUrl;
            URL = address;
            IsAddBookMarkPopupVisible = true;

            // A null URL skips the lookup and is bookmarked immediately.
            if (URL != null && IsBookmarkAlreadyAdded(URL))
            {
                BookmarkModel bookmarkModel = GetBookmark(URL);

                // For an existing bookmark the stored title replaces the page title, so the popup
                // shows what the user saved earlier.
                Title = bookmarkModel.Title;
                Text = "Edit bookmark";
            }
            else
            {
                // Opening the popup on a page that is not yet bookmarked saves it at once; the
                // popup then offers rename or remove.
                AddBookmark();
                Text = "Bookmark added";
            }
        }

        /// <summary>
        /// Adds Bookmark to the bookmark file.
        /// </summary>
        internal void AddBookmark()
        {
            BookmarkModel bookmark = new BookmarkModel();

            bookmark.Title = Title;
            // Timestamp is the local time as a Windows file time (100-nanosecond ticks since
            // 1601), stored as a decimal string.
            bookmark.Timestamp = DateTime.Now.ToFileTime().ToString();
            bookmark.Url = URL;
            bookmark.BookmarkType = (int)BookMarkType.Personal;

            // A missing icon or the tab default icon is replaced by the app icon, and FavIcon
            // itself is overwritten so the popup shows the saved icon.
            if (string.IsNullOrEmpty(FavIcon) || FavIcon == "/Assets/SurfTabDefaultFavIcon.png")
            {
                FavIcon = "/Assets/DratavoSurfIcon.png";
            }

            bookmark.FavIcon = FavIcon;

            // Saved with the current Title even if empty; the required-title check applies only
            // when confirming.
            mPersonalBookmarkService.AddBookmark(bookmark);
            EventAggregator.Instance.PublishNotifyBookmarkCommand();
        }

        /// <summary>
        /// Remove Bookmark from file.
        /// </summary>
        internal void RemoveBookmark()
        {
            mPersonalBookmarkService.DeleteBookmark(URL);
        }

        /// <summary>
        /// check if bookmark already added.
        /// </summary>
        /// <param name="url">url string.</param>
        /// <returns>returns true if already added.</returns>
        internal bool IsBookmarkAlreadyAdded(string url)
        {
            // Only personal bookmarks count, so a URL present under another bookmark type still
            // gets a new personal entry.
            return mPersonalBookmarkService.IsAlreadyInBookmark(url, (int)BookMarkType.Personal);
        }

        /// <summary>
        /// Gets bookmark.
        /// </summary>
        /// <param name="url">url string.</param>
        /// <returns>returns book mark model.</returns>
        internal BookmarkModel GetBookmark(string url)
        {
            return mPersonalBookmarkService.GetBookmark(url);
        }

        /// <summary>
        /// Edit Bookmark.
        /// </summary>
        private void EditBookmark()
        {
            var bookmarkModelToEdit = mPersonalBookmarkService.GetBookmark(URL);
            // The URL is passed as both old and new value, so only the title changes.
            mPersonalBookmarkService.EditBookmark(bookmarkModelToEdit, URL, URL, Title);
        }
    }
}

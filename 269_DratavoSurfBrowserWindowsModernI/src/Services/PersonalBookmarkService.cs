/*
 * Checks bookmark arguments and forwards each call to the injected bookmark provider, which does
 * the storage work; results come back from the provider unchanged. Adding requires a non-empty
 * Url, Title, Timestamp and FavIcon, while updating requires a positive BookmarkId plus Url and
 * Title. Ids must be at least 1 wherever one is taken. The list-returning methods await the
 * provider's task and hand its list straight back. Lookup by URL and the duplicate check pass
 * their arguments through without any check.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.Implementation.DataProviders;
using Dratavo.SurfBrowser.WindowsModern.Model;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Services
{
    /// <summary>
    /// Service that implements the personal bookmark interface
    /// </summary>
    internal sealed class PersonalBookmarkService : IPersonalBookmarkService
    {
        #region Private Members

        /// <summary>
        /// Set once in the constructor and never null afterwards; every public method delegates to
        /// it.
        /// </summary>
        private readonly IBookmarkProvider _bookmarkDataProvider;

        #endregion Private Members

        #region Constructor/Destructor

        public PersonalBookmarkService(IBookmarkProvider bookmarkDataProvider)
        {
            _bookmarkDataProvider = bookmarkDataProvider ?? throw new ArgumentNullException("bookmarkDataProvider");
        }

        #endregion Constructor/Destructor

        #region Public Methods

        /// <summary>
        /// Fields are checked in the order Url, Title, Timestamp, FavIcon, and the first empty one
        /// names the exception. IsNullOrEmpty lets whitespace-only values through, so a Title of "
        /// " is accepted.
        /// </summary>
        public long AddBookmark(BookmarkModel bookmarkModel)
        {
            if (bookmarkModel == null)
            {
                throw new ArgumentNullException("bookmarkModel");
            }

            if (string.IsNullOrEmpty(bookmarkModel.Url))
            {
                throw new ArgumentException("Url");
            }

            if (string.IsNullOrEmpty(bookmarkModel.Title))
            {
                throw new ArgumentException("Title");
            }

            if (string.IsNullOrEmpty(bookmarkModel.Timestamp))
            {
                throw new ArgumentException("Timestamp");
            }

            if (string.IsNullOrEmpty(bookmarkModel.FavIcon))
            {
                throw new ArgumentException("FavIcon");
            }

            return _bookmarkDataProvider.AddBookmark(bookmarkModel);
        }

        /// <summary>
        /// Only positive ids reach the provider; 0 and negative values throw first.
        /// </summary>
        public long DeleteBookmark(int bookmarkId)
        {
            if (bookmarkId <= 0)
            {
                throw new ArgumentOutOfRangeException("bookmarkId");
            }

            return _bookmarkDataProvider.DeleteBookmark(bookmarkId);
        }

        /// <summary>
        /// Unlike the other string checks in this class, this one uses IsNullOrWhiteSpace, so a URL
        /// of "   " is rejected here.
        /// </summary>
        public long DeleteBookmark(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                throw new ArgumentException("url");
            }

            return _bookmarkDataProvider.DeleteBookmark(url);
        }

        /// <summary>
        /// Title, bookmarkUrl and previousUrl are checked in that order, and the first empty one is
        /// named. bookmarkModel is passed on without a check of its own.
        /// </summary>
        public void EditBookmark(BookmarkModel bookmarkModel, string previousUrl, string bookmarkUrl, string title)
        {
            if (string.IsNullOrEmpty(title))
            {
                throw new ArgumentException("title");
            }

            if (string.IsNullOrEmpty(bookmarkUrl))
            {
                throw new ArgumentException("bookmarkUrl");
            }

            if (string.IsNullOrEmpty(previousUrl))
            {
                throw new ArgumentException("previousUrl");
            }

            _bookmarkDataProvider.EditBookmark(bookmarkModel, previousUrl, bookmarkUrl, title);
        }

        /// <summary>
        /// The URL goes to the provider as given, including null or empty.
        /// </summary>
        public BookmarkModel GetBookmark(string url)
        {
            return _bookmarkDataProvider.GetBookmark(url);
        }

        public BookmarkModel GetBookmarkById(int bookmarkId)
        {
            if (bookmarkId <= 0)
            {
                throw new ArgumentOutOfRangeException("bookmarkId");
            }

            return _bookmarkDataProvider.GetBookmarkById(bookmarkId);
        }

        /// <summary>
        /// Both arguments go to the provider with no check, so any bookmarkType value is accepted
        /// here.
        /// </summary>
        public bool IsAlreadyInBookmark(string url, int bookmarkType)
        {
            return _bookmarkDataProvider.IsAlreadyInBookmark(url, bookmarkType);
        }

        /// <summary>
        /// Unlike AddBookmark, an update does not require Timestamp or FavIcon; only the id, Url
        /// and Title are checked.
        /// </summary>
        public long UpdateBookmark(BookmarkModel bookmarkModel)
        {
            if (bookmarkModel == null)
            {
                throw new ArgumentNullException("bookmarkModel");
            }

            if (bookmarkModel.BookmarkId <= 0)
            {
                throw new ArgumentOutOfRangeException("BookmarkId");
            }

            if (string.IsNullOrEmpty(bookmarkModel.Url))
            {
                throw new ArgumentException("Url");
            }

            if (string.IsNullOrEmpty(bookmarkModel.Title))
            {
                throw new ArgumentException("Title");
            }

            return _bookmarkDataProvider.UpdateBookmark(bookmarkModel);
        }

        public async Task<List<BookmarkModel>> GetAllBookMarks()
        {
            return await _bookmarkDataProvider.GetAllBookMarks();
        }

        /// <summary>
        /// Only the null check applies here; none of the model's fields are inspected before the
        /// provider gets it.
        /// </summary>
        public long UpdateBookmarkedFavIcon(BookmarkModel bookmarkModel)
        {
            if (bookmarkModel != null)
            {
                return _bookmarkDataProvider.UpdateBookmarkedFavIcon(bookmarkModel);
            }

            throw new ArgumentNullException("bookmarkModel", "Bookmark model cannot be null.");
        }

        /// <summary>
        /// Only null is rejected, so an empty substring is allowed. A maxResultCount of 0 also
        /// passes, for example ("", 0) goes straight to the provider.
        /// </summary>
        public async Task<List<BookmarkModel>> GetFilteredBookmarks(string urlSubstring, int maxResultCount)
        {
            if (urlSubstring == null)
            {
                throw new ArgumentException(nameof(urlSubstring));
            }
            if (maxResultCount < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(maxResultCount));
            }
            return await _bookmarkDataProvider.GetFilteredBookmarks(urlSubstring, maxResultCount);
        }

        /// <summary>
        /// Filters bookmarks by title and URL using a search string.
        /// </summary>
        /// <param name="searchString">The search string to filter by.</param>
        /// <returns>A list of filtered BookmarkModel objects.</returns>
        public async Task<List<BookmarkModel>> FilterBookmarkByTitleAndUrl(string searchString)
        {
            // An empty search string is not rejected and is forwarded as is.
            if (searchString == null)
            {
                throw new ArgumentException(nameof(searchString));
            }
            return await _bookmarkDataProvider.FilterBookmarkByTitleAndUrl(searchString);
        }

        #endregion Public Methods
    }
}

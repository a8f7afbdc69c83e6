using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.SurfBrowser.WindowsModern.Model;

namespace Dratavo.SurfBrowser.WindowsModern.Abstractions
{
    /// <summary>
    /// Personal bookmarks of the current user.
    /// </summary>
    public interface IPersonalBookmarkService
    {
        long AddBookmark(BookmarkModel bookmarkModel);

        long DeleteBookmark(int bookmarkId);

        long DeleteBookmark(string url);

        /// <summary>
        /// previousUrl is the url before the edit and bookmarkUrl the new one, so an edit can
        /// change the url.
        /// </summary>
        void EditBookmark(BookmarkModel bookmarkModel, string previousUrl, string bookmarkUrl, string title);

        BookmarkModel GetBookmark(string url);

        BookmarkModel GetBookmarkById(int bookmarkId);

        /// <summary>
        /// bookmarkType narrows the check to one kind of bookmark.
        /// </summary>
        bool IsAlreadyInBookmark(string url, int bookmarkType);

        long UpdateBookmark(BookmarkModel bookmarkModel);

        Task<List<BookmarkModel>> GetAllBookMarks();

        long UpdateBookmarkedFavIcon(BookmarkModel bookmarkModel);

        /// <summary>
        /// maxResultCount caps how many bookmarks come back.
        /// </summary>
        Task<List<BookmarkModel>> GetFilteredBookmarks(string urlSubstring, int maxResultCount);

        Task<List<BookmarkModel>> FilterBookmarkByTitleAndUrl(string searchString);
    }
}

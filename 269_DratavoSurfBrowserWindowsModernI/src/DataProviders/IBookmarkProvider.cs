/*
 * Declares bookmark storage: add, look up by URL or id, update, edit, delete, check for an
 * existing URL of a given type, refresh the favicon, and filtered searches. List queries return
 * tasks and writes return a long result.
 */
using Microsoft.Extensions.DependencyInjection;

using Dratavo.SurfBrowser.WindowsModern.Model;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.DataProviders
{
    internal interface IBookmarkProvider
    {
        long AddBookmark(BookmarkModel bookmarkModel);

        BookmarkModel GetBookmark(string url);

        BookmarkModel GetBookmarkById(int bookmarkId);

        long DeleteBookmark(int bookmarkId);

        long DeleteBookmark(string url);

        long UpdateBookmark(BookmarkModel bookmarkModel);

        bool IsAlreadyInBookmark(string url, int bookmarkType);

        void EditBookmark(BookmarkModel bookmarkModel, string previousUrl, string bookmarkUrl, string title);

        Task<List<BookmarkModel>> GetAllBookMarks();

        long UpdateBookmarkedFavIcon(BookmarkModel bookmarkModel);
        
        Task<List<BookmarkModel>> GetFilteredBookmarks(string urlSubstring, int maxResultCount);

        /// <summary>
        /// The task itself is nullable, so callers must check for null before awaiting it.
        /// </summary>
        Task<List<BookmarkModel>>? FilterBookmarkByTitleAndUrl(string searchString);
    }
}

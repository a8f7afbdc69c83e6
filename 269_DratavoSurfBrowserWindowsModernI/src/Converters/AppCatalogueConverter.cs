/*
 * Maps bookmark model objects onto AppCatalogModel entries through two extension methods, one for
 * folders and one for single bookmarks. Each throws ArgumentNullException on null input and tags
 * its result with an AppCatalogType so callers can tell the two kinds of entry apart.
 */
using Dratavo.SurfBrowser.WindowsModern.Model;
using Dratavo.SurfBrowser.WindowsModern.Model.Configuration;
using System;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Converters
{
    public static class AppCatalogueConverter
    {
        public static AppCatalogModel BookmarkFolderToAppCatalogueModel(this BookmarkFolders bookmarkFolder)
        {
            if (bookmarkFolder == null)
            {
                throw new ArgumentNullException(nameof(bookmarkFolder));
            }

            // A folder entry carries the folder's bookmark collection and a fixed folder icon
            // path, and leaves Url unset; a single bookmark entry leaves Bookmarks unset.
            return new AppCatalogModel
            {
                Title = bookmarkFolder.Name,
                Bookmarks = bookmarkFolder.Bookmarks,
                ImageUrl = "/Assets/Folder.png",
                AppCatalogType = AppCatalogType.BookmarkFolder
            };
        }

        public static AppCatalogModel BookmarkToAppCatalogueModel(this Bookmark bookmark)
        {
            if (bookmark == null)
            {
                throw new ArgumentNullException(nameof(bookmark));
            }

            return new AppCatalogModel
            {
                Title = bookmark.Title,
                Url = bookmark.Url,
                ImageUrl = bookmark.ImageUrl,
                AppCatalogType = AppCatalogType.Bookmark
            };
        }
    }
}

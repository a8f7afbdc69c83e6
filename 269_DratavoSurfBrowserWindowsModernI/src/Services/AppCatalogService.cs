/*
 * Builds the list of catalog entries from the bookmark settings in the payload configuration,
 * running the work on the thread pool. When bookmarks are enabled, individual bookmarks and
 * bookmark folders are converted to AppCatalogModel items. WebsiteOrderFirst chooses whether
 * bookmarks come before folders. Bookmark items pick up image data from the image cache when it
 * has an entry for their URL.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Converters;
using Dratavo.SurfBrowser.WindowsModern.Model;
using Dratavo.SurfBrowser.WindowsModern.Model.Configuration;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Services;

internal sealed class AppCatalogService : IAppCatalogService
{
    private readonly IImageCacheService _imageCacheService;
    private readonly ISurfPayloadService _surfPayloadService;

    public AppCatalogService(ISurfPayloadService surfPayloadService,
        IImageCacheService imageCacheService)
    {
        _surfPayloadService = surfPayloadService ?? throw new ArgumentNullException(nameof(surfPayloadService));
        _imageCacheService = imageCacheService ?? throw new ArgumentNullException(nameof(imageCacheService));
    }


    public async Task<IList<AppCatalogModel>> GetAppCatalogs()
    {
        return await Task.Run(() =>
        {
            SurfConfiguration surfConfiguration = _surfPayloadService?.GetPayloadConfig();
            BookmarkSettings bookmarkSettings = surfConfiguration?.CvPayloadList.BookmarkSettings;

            var lst = new List<AppCatalogModel>();

            // A missing configuration, missing settings or Enabled set to false all yield an empty
            // list.
            if (bookmarkSettings is { Enabled: true })
            {
                if (bookmarkSettings.WebsiteOrderFirst)
                {
                    foreach (var bookmark in bookmarkSettings.Bookmarks)
                    {
                        var item = AppCatalogueConverter.BookmarkToAppCatalogueModel(bookmark);
                        // Folders get no cached image; only bookmark items are looked up by Url,
                        // and a cache miss leaves CachedImageData as the converter set it.
                        var imgData = _imageCacheService.GetImage(item.Url);
                        if (imgData != null)
                        {
                            item.CachedImageData = imgData.CachedImageData;
                        }

                        lst.Add(item);
                    }

                    foreach (var bookmarkFolder in bookmarkSettings.BookmarkFolders)
                    {
                        lst.Add(AppCatalogueConverter.BookmarkFolderToAppCatalogueModel(bookmarkFolder));
                    }
                }
                else
                {
                    foreach (var bookmarkFolder in bookmarkSettings.BookmarkFolders)
                    {
                        lst.Add(AppCatalogueConverter.BookmarkFolderToAppCatalogueModel(bookmarkFolder));
                    }

                    foreach (var bookmark in bookmarkSettings.Bookmarks)
                    {
                        var item = AppCatalogueConverter.BookmarkToAppCatalogueModel(bookmark);
                        var imgData = _imageCacheService.GetImage(item.Url);
                        if (imgData != null)
                        {
                            item.CachedImageData = imgData.CachedImageData;
                        }

                        lst.Add(item);
                    }
                }
            }

            return lst;
        });
    }
}

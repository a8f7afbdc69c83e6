using System;
using System.Collections.Generic;
using Dratavo.SurfBrowser.WindowsModern.Implementation.DataProviders;

namespace Dratavo.SurfBrowser.WindowsModern.Abstractions
{
    /// <summary>
    /// Cached images (favicons, catalogue icons) by domain.
    /// </summary>
    public interface IImageCacheService
    {
        /// <summary>
        /// Raised when a cached image changes, so the app catalogue reloads its icons.
        /// </summary>
        EventHandler<EventArgs> CatalogRefreshHandler { get; set; }

        long AddOrUpdateImage(string cacheUrl, byte[] favIcon);

        ImageCache GetImage(string url);

        Dictionary<string, byte[]> GetImages(List<string> urlList);

        byte[] RemoveBlackBackgroundFromPng(byte[] imageBytes);
    }
}

/*
 * Caches favicon bytes keyed by the domain of a URL rather than the full URL, so every page on a
 * domain shares one image. Writes go through AddOrUpdateImage, which asks the provider whether the
 * domain is already cached, chooses update or add, and then raises CatalogRefreshHandler. Reads
 * map URLs to domains with the navigation helper before querying the provider.
 * RemoveBlackBackgroundFromPng works on raw bytes and does not touch the cache.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.Implementation.DataProviders;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Utils;
using Dratavo.SurfBrowser.WindowsModern.Logging;
using Dratavo.SurfBrowser.WindowsModern.Model;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Services
{
    internal sealed class ImageCacheService : IImageCacheService
    {
        private const string _classKeyword = nameof(ImageCacheService);

        private readonly IImageCacheProvider _imageCacheProvider;
        private readonly INavigationHelperService _navigationHelperService;
        private readonly ITraceLogger _traceLogger;

        public ImageCacheService(IImageCacheProvider imageCacheProvider, INavigationHelperService navigationHelperService, ITraceLogger traceLogger)
        {
            _imageCacheProvider = imageCacheProvider ?? throw new ArgumentNullException(nameof(imageCacheProvider));
            _navigationHelperService = navigationHelperService ?? throw new ArgumentNullException(nameof(navigationHelperService));
            _traceLogger = traceLogger ?? throw new ArgumentNullException(nameof(traceLogger));
        }

        /// <summary>
        /// Raised after each successful add or update. It may be null when nothing has been
        /// assigned.
        /// </summary>
        public EventHandler<EventArgs> CatalogRefreshHandler { get; set; }

        public long AddOrUpdateImage(string cacheUrl, byte[] favIcon)
        {
            CommonUtils.ValidateParam(cacheUrl, nameof(cacheUrl));
            CommonUtils.ValidateParam(favIcon, nameof(favIcon));

            // Input that is not a URL is logged at debug level and reports 0 without touching the
            // cache.
            if (!_navigationHelperService.IsUrl(cacheUrl))
            {
                _traceLogger.Debug($"{_classKeyword} url: {cacheUrl}");
                return 0;
            }

            try
            {
                string domainValue = _navigationHelperService.GetDomain(cacheUrl);

                var imageCache = new ImageCache
                {
                    ImageUrl = domainValue,
                    CachedImageData = favIcon,
                };
                long response;
                // The choice between add and update is made by domain, so a later icon for the
                // same domain replaces the earlier one.
                bool isCached = _imageCacheProvider.IsImageCached(imageCache.ImageUrl);
                if (isCached)
                {
                    response = _imageCacheProvider.UpdateImage(imageCache);
                }
                else
                {
                    response = _imageCacheProvider.AddImage(imageCache);
                }
                // The handler runs inside the try. An exception thrown by a subscriber is logged
                // and the method returns 0, even though the write has already happened.
                CatalogRefreshHandler?.Invoke(this, EventArgs.Empty);
                return response;
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, and callers see 0.
                _traceLogger.Error($"{_classKeyword} url: {cacheUrl} error: {ex.Message}");
            }
            return 0;
        }

        public ImageCache GetImage(string url)
        {
            CommonUtils.ValidateParam(url, nameof(url));

            string domainValue = _navigationHelperService.GetDomain(url);
            return _imageCacheProvider.GetImage(domainValue);
        }

        public Dictionary<string, byte[]> GetImages(List<string> urlList)
        {
            // Removes blank entries from the caller's own list, walking backwards so RemoveAt does
            // not shift indexes not yet visited. Example: ["a", "", "b"] keeps index 2, removes
            // index 1, keeps index 0, leaving ["a", "b"].
            for (int i = urlList.Count - 1; i >= 0; i--)
            {
                if (string.IsNullOrEmpty(urlList[i]) || string.IsNullOrWhiteSpace(urlList[i]))
                {
                    urlList.RemoveAt(i);
                }
            }
            var domainList = new List<string>();
            // When nothing is left, GetDomains is skipped and the provider is asked for an empty
            // domain list.
            if (urlList.Count > 0)
            {
                domainList = _navigationHelperService.GetDomains(urlList);
            }

            return _imageCacheProvider.GetImagesList(domainList);
        }

        public byte[] RemoveBlackBackgroundFromPng(byte[] imageBytes)
        {
            using (var imageStream = new MemoryStream(imageBytes))
            {
                using (var originalImage = new Bitmap(imageStream))
                {
                    // A new Bitmap of the same size uses 32-bit ARGB, so it can hold transparency
                    // even when the source format cannot.
                    var processedImage = new Bitmap(originalImage.Width, originalImage.Height);
                    using (var graphics = Graphics.FromImage(processedImage))
                    {
                        graphics.Clear(Color.Transparent); // Set transparency
                        // Drawing with explicit width and height copies pixel for pixel instead of
                        // scaling by the source's resolution.
                        graphics.DrawImage(originalImage, 0, 0, originalImage.Width, originalImage.Height);
                    }
                    // Every pixel exactly equal to opaque black becomes transparent, wherever it
                    // sits in the image. Near-black pixels are kept.
                    processedImage.MakeTransparent(Color.Black);

                    using (var outputStream = new MemoryStream())
                    {
                        // Output is always PNG, whatever format the input bytes were in.
                        processedImage.Save(outputStream, ImageFormat.Png);
                        return outputStream.ToArray();
                    }
                }
            }
        }
    }
}

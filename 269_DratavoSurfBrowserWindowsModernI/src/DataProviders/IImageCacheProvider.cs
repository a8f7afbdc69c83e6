using System.Collections.Generic;

using Microsoft.Extensions.DependencyInjection;

using Dratavo.SurfBrowser.WindowsModern.Model;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.DataProviders
{
    /// <summary>
    /// Images are keyed by URL. GetImagesList returns a dictionary, so each URL appears at most
    /// once in its result.
    /// </summary>
    internal interface IImageCacheProvider
    {
        /// <summary>
        /// To Add an image into image cache table.
        /// </summary>
        /// <param name="imageCache">Image model which contains image URL and image data as a byte array.</param>
        /// <returns>It will return success or failure.</returns>
        long AddImage(ImageCache imageCache);

        /// <summary>
        /// To Update an image into image cache table.
        /// </summary>
        /// <param name="imageCache">Image model which contains image URL and image data as a byte array.</param>
        /// <returns>It will return success or failure.</returns>
        long UpdateImage(ImageCache imageCache);

        /// <summary>
        /// To check whether the image is already cached.
        /// </summary>
        /// <param name="url">URL of the image.</param>
        /// <returns>It will return success or failure.</returns>
        bool IsImageCached(string url);

        /// <summary>
        /// To retrieve an image.
        /// </summary>
        /// <param name="url">URL of the image.</param>
        /// <returns>Image model.</returns>
        ImageCache GetImage(string url);

        /// <summary>
        /// To retrieve images for the given domain urls.
        /// </summary>
        /// <param name="domainList">List of domain urls.</param>
        /// <returns>ImagesURl and ImageData mapping</returns>
        Dictionary<string, byte[]> GetImagesList(List<string> domainList);
    }
}

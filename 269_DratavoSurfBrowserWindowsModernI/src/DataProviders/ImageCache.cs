namespace Dratavo.SurfBrowser.WindowsModern.Implementation.DataProviders
{
    /// <summary>
    /// A cached image of the profile database, keyed by the domain of its url.
    /// </summary>
    public class ImageCache
    {
        public string ImageUrl { get; set; }

        public byte[] CachedImageData { get; set; }
    }
}

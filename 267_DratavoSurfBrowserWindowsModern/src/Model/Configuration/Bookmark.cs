namespace Dratavo.SurfBrowser.WindowsModern.Model.Configuration
{
    /// <summary>
    /// A corporate bookmark from the payload.
    /// </summary>
    public class Bookmark
    {
        public string Title { get; set; }

        public string Url { get; set; }

        public string ImageUrl { get; set; }

        public byte[] CachedImageData { get; set; }
    }
}

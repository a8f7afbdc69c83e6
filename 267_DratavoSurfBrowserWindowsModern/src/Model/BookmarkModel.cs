namespace Dratavo.SurfBrowser.WindowsModern.Model
{
    /// <summary>
    /// A personal bookmark row of the profile database.
    /// </summary>
    public class BookmarkModel
    {
        public int BookmarkId { get; set; }

        public string Title { get; set; }

        public string Url { get; set; }

        public int BookmarkType { get; set; }

        public string Timestamp { get; set; }

        public string FavIcon { get; set; }

        public long UserId { get; set; }
    }
}

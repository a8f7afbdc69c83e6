namespace Dratavo.SurfBrowser.WindowsModern.Model
{
    /// <summary>
    /// An open tab of the profile database, restored on the next start.
    /// </summary>
    public class TabModel
    {
        public int Id { get; set; }

        public string TabName { get; set; }

        public string Title { get; set; }

        public string Url { get; set; }

        public string TabType { get; set; }

        public int ParentTabId { get; set; }

        public long UserId { get; set; }
    }
}

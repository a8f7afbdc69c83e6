using System;

namespace Dratavo.SurfBrowser.WindowsModern.Model
{
    /// <summary>
    /// A visited page of the profile database.
    /// </summary>
    public class HistoryModel
    {
        public int Id { get; set; }

        public string Title { get; set; }

        public string Url { get; set; }

        public DateTime Timestamp { get; set; }

        public long UserId { get; set; }
    }
}

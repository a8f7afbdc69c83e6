namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Models
{
    /// <summary>
    /// The alert shown to the user: localized title and text, and its kind.
    /// </summary>
    public class AlertModel
    {
        public string Title { get; set; }

        public string Description { get; set; }

        public AlertType Type { get; set; }
    }
}

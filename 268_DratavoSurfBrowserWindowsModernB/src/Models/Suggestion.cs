namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Models
{
    /// <summary>
    /// A url suggested under the address bar, and where it comes from.
    /// </summary>
    public class Suggestion
    {
        public string Url { get; set; }

        public SuggestionType Type { get; set; }
    }
}

/*
 * Suggestion sources with fixed numbers: bookmark, corporate bookmark, history.
 */
namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Models
{
    public enum SuggestionType
    {
        Bookmark = 0,
        CorporateBookmark = 1,
        History = 2
    }
}

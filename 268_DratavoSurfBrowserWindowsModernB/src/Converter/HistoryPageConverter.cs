namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Converter
{
    using Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels;
    using Dratavo.SurfBrowser.WindowsModern.Model;

    /// <summary>
    /// History rows to the items of the history page.
    /// </summary>
    public static class HistoryPageConverter
    {
        public static HistoryPageUrlItemViewModel ToViewModel(HistoryModel history)
        {
            return new HistoryPageUrlItemViewModel
            {
                Id = history.Id,
                Title = history.Title,
                Url = history.Url,
                Timestamp = history.Timestamp.ToLocalTime(),
            };
        }
    }
}

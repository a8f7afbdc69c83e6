namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities
{
    /// <summary>
    /// Declares no members, so implementing it adds no obligations.
    /// </summary>
    public interface IDownloadCounter
    {
    }
}

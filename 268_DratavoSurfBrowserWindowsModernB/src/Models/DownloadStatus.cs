namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Models
{
    /// <summary>
    /// enum defines ResultKind of the progress bar inside DownloadItemView.
    /// </summary>
    public enum DownloadStatus
    {
        UserPaused,
        Completed,
        InProgress,
        None,
        Deleted,
        Interrupted,
        Cancelled,
        NetworkFailed,
        InsufficientSpace
    }
}

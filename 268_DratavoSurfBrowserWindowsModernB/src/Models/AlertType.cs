/*
 * Lists the alert kinds: a warning, a toast, or a titled toast.
 */
namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Models
{
    public enum AlertType
    {
        Warning,
        Toast,
        ToastMessageWithTitle
    }
}

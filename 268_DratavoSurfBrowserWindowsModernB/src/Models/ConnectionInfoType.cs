/*
 * Page connection states: none, secure, not secure, or informational.
 */
namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Models
{
    public enum ConnectionInfoType
    {
        None,
        Secure,
        NotSecure,
        Info
    }
}

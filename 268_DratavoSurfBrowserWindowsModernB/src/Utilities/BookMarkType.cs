/*
 * Enumerates bookmark kinds, with None as the default zero value.
 */
namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities
{
    public enum BookMarkType
    {
        None,
        Personal,
        Corporate
    }
}

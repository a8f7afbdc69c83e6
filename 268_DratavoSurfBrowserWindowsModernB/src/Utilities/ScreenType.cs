/*
 * Lists three screens: the main, login and no-network screens.
 */
namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities
{
    internal enum ScreenType
    {
        MainScreen,
        LoginScreen,
        NoNetworkScreen
    }
}

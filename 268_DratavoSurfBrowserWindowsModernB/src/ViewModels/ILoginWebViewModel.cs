/*
 * Exposes one settable WebView2 control, like IWebViewModel.
 */
using Microsoft.Web.WebView2.Wpf;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    public interface ILoginWebViewModel : IViewModelBase
    {
        WebView2 CurrentWebView { get; set; }
    }
}

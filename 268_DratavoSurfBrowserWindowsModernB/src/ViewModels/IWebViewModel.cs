/*
 * Exposes one settable WebView2 control, matching ILoginWebViewModel.
 */
using Microsoft.Web.WebView2.Wpf;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    public interface IWebViewModel : IViewModelBase
    {
        WebView2 CurrentWebView { get; set; }
    }
}

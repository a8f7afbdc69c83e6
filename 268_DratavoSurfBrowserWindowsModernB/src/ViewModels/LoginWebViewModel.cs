using Microsoft.Web.WebView2.Wpf;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    /// <summary>
    /// The web view that shows the sign-in page of the identity provider.
    /// </summary>
    public class LoginWebViewModel : ViewModelBase, ILoginWebViewModel
    {
        private WebView2 _currentWebView;

        public WebView2 CurrentWebView
        {
            get => _currentWebView;
            set
            {
                _currentWebView = value;
                OnPropertyChanged();
            }
        }

        public override void Dispose()
        {
            CurrentWebView?.Dispose();
        }
    }
}

using Microsoft.Web.WebView2.Core;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Models;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service;
using Dratavo.SurfBrowser.WindowsModern.Logging;
using Dratavo.SurfBrowser.WindowsModern.Model;
using System;
using System.Threading.Tasks;
using System.Web;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    /// <summary>
    /// Sign-in with the identity provider of the payload: a stored refresh token signs in without
    /// a page; otherwise its login page is shown, and the authorization code it redirects with is
    /// exchanged for the user. ResponseHandler gets the signed-in user.
    /// </summary>
    public class LoginScreenViewModel : ViewModelBase, ILoginScreenViewModel
    {
        private const string ClassName = nameof(LoginScreenViewModel);
        /// <summary>
        /// Sent as redirect_uri and also matched, ignoring case, as a substring of every address
        /// the login page starts, so the provider's redirect to it is caught in
        /// OnLoginNavigationStarting.
        /// </summary>
        private const string RedirectPath = "surf/consumeCode";
        private readonly ILoginWebViewModel _loginWebViewModel;
        private readonly IWebViewFactoryService _webViewFactoryService;
        private readonly ILoginService _loginService;
        private readonly IKeyValueService _keyValueService;
        private readonly ISurfPayloadService _surfPayloadService;
        private readonly ITraceLogger _traceLogger;
        private bool _isVisible;
        private bool _isLoading;

        public LoginScreenViewModel(ILoginWebViewModel loginWebViewModel, IWebViewFactoryService webViewFactoryService, ILoginService loginService, IKeyValueService keyValueService, ISurfPayloadService surfPayloadService, ITraceLogger traceLogger)
        {
            _loginWebViewModel = loginWebViewModel ?? throw new ArgumentNullException(nameof(loginWebViewModel));
            _webViewFactoryService = webViewFactoryService ?? throw new ArgumentNullException(nameof(webViewFactoryService));
            _loginService = loginService ?? throw new ArgumentNullException(nameof(loginService));
            _keyValueService = keyValueService ?? throw new ArgumentNullException(nameof(keyValueService));
            _surfPayloadService = surfPayloadService ?? throw new ArgumentNullException(nameof(surfPayloadService));
            _traceLogger = traceLogger ?? throw new ArgumentNullException(nameof(traceLogger));
        }

        public EventHandler<EventArgs<DeviceUserPerson>> ResponseHandler { get; set; }

        public ILoginWebViewModel LoginWebViewModel => _loginWebViewModel;

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True while the code is exchanged (the spinner is shown).
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A null code asks the login service to sign in with what it has stored. The login page,
        /// with its cookies kept, is shown only when that gives no user. TryLoginAsync catches its
        /// own exceptions, so this async void method does not throw from the sign-in.
        /// </summary>
        public async void OpenLoginScreen()
        {
            IsVisible = true;
            if (await TryLoginAsync(null))
            {
                return;
            }

            await ShowLoginPageAsync(false);
        }

        public void CloseLoginScreen()
        {
            IsVisible = false;
        }

        /// <summary>
        /// Forgets the tokens and the sign-in cookies, then asks for a new sign-in.
        /// </summary>
        public async void InitiateLogout()
        {
            // The flag is set before the login data is cleared. It goes back to false only after a
            // successful sign-in in TryLoginAsync.
            _keyValueService.SetValue("IsLogoutInProgress", true.ToString());
            _keyValueService.ClearLoginData();
            IsVisible = true;
            // true clears the cookies, so the provider asks for credentials again instead of
            // reusing its session.
            await ShowLoginPageAsync(true);
        }

        private async Task ShowLoginPageAsync(bool clearCookies)
        {
            var loginSettings = _surfPayloadService.GetPayloadConfig()?.CvPayloadList?.LoginSettings;
            // Without an endpoint no page is loaded. The screen is still visible and only the log
            // says why.
            if (string.IsNullOrWhiteSpace(loginSettings?.DuasEndpoint))
            {
                _traceLogger.Error($"{ClassName} No sign-in endpoint in the payload.");
                return;
            }

            // The web view is created once and then reused. The NavigationStarting handler is
            // attached only when it is created, so it is never attached twice.
            var webView = _loginWebViewModel.CurrentWebView;
            if (webView == null)
            {
                webView = await _webViewFactoryService.CreateWebView();
                webView.CoreWebView2.NavigationStarting += OnLoginNavigationStarting;
                _loginWebViewModel.CurrentWebView = webView;
            }

            // The settings, including cookie clearing on logout, are applied before every
            // navigation to the login page.
            await _webViewFactoryService.ApplyWebViewSettings(webView, clearCookies);
            // The client id and redirect path are escaped into the query; for example,
            // "surf/consumeCode" is sent as "surf%2FconsumeCode". A null client id is sent as
            // empty.
            webView.CoreWebView2.Navigate($"{loginSettings.DuasEndpoint.TrimEnd('/')}/oauth/2.0/authorize?response_type=code&client_id={Uri.EscapeDataString(loginSettings.ClientId ?? string.Empty)}&redirect_uri={Uri.EscapeDataString(RedirectPath)}");
        }

        private async void OnLoginNavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            // Other navigations proceed untouched. A null Uri makes the comparison false, but
            // TryCreate then fails, so it passes through as well.
            if (e.Uri?.IndexOf(RedirectPath, StringComparison.OrdinalIgnoreCase) < 0 || !Uri.TryCreate(e.Uri, UriKind.Absolute, out var uri))
            {
                return;
            }

            // The redirect address is never loaded. A redirect without a code leaves the current
            // page as it is.
            e.Cancel = true;
            var code = HttpUtility.ParseQueryString(uri.Query)["code"];
            if (!string.IsNullOrEmpty(code) && !await TryLoginAsync(code))
            {
                // A failed code exchange shows a fresh login page.
                await ShowLoginPageAsync(false);
            }
        }

        /// <summary>
        /// Returns true only when a user came back. Exceptions are logged and count as failure.
        /// IsLoading is reset on every path.
        /// </summary>
        private async Task<bool> TryLoginAsync(string code)
        {
            IsLoading = true;
            try
            {
                var person = await _loginService.LoginAsync(code);
                if (person == null)
                {
                    return false;
                }

                // Cleared before ResponseHandler runs, so the handlers see the logout as finished.
                _keyValueService.SetValue("IsLogoutInProgress", false.ToString());
                ResponseHandler?.Invoke(this, new EventArgs<DeviceUserPerson>(person));
                return true;
            }
            catch (Exception ex)
            {
                _traceLogger.Error($"{ClassName} Sign-in failed: {ex.Message}");
                return false;
            }
            finally
            {
                IsLoading = false;
            }
        }
    }
}

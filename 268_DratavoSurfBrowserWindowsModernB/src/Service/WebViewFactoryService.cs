using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Utilities;
using Dratavo.SurfBrowser.WindowsModern.Logging;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service
{
    /// <summary>
    /// Creates the web views of the tabs: one profile folder under %LOCALAPPDATA%\DRATAVO\Surf,
    /// traffic through the local proxy when the gateway (ERG) is configured, and the payload's
    /// restrictions and the user's settings applied once the web view has started.
    /// </summary>
    internal sealed class WebViewFactoryService : IWebViewFactoryService
    {
        private const string ClassName = nameof(WebViewFactoryService);
        private readonly ISurfPayloadService _surfPayloadService;
        private readonly IUserSettingsService _userSettingsService;
        private readonly IProxyClient _proxyClient;
        private readonly ITraceLogger _traceLogger;

        public WebViewFactoryService(ISurfPayloadService surfPayloadService, IUserSettingsService userSettingsService, IProxyClient proxyClient, ITraceLogger traceLogger)
        {
            _surfPayloadService = surfPayloadService ?? throw new ArgumentNullException(nameof(surfPayloadService));
            _userSettingsService = userSettingsService ?? throw new ArgumentNullException(nameof(userSettingsService));
            _proxyClient = proxyClient ?? throw new ArgumentNullException(nameof(proxyClient));
            _traceLogger = traceLogger ?? throw new ArgumentNullException(nameof(traceLogger));
        }

        public Task<WebView2> CreateWebView()
        {
            // A new web view keeps its cookies.
            return ApplyWebViewSettings(new WebView2(), false);
        }

        /// <summary>
        /// Starts the web view first when it has not started yet.
        /// </summary>
        public async Task<WebView2> ApplyWebViewSettings(WebView2 webView, bool shouldClearCookie)
        {
            if (webView.CoreWebView2 == null)
            {
                // Creation properties count only before the core starts, so they are set when
                // missing and before EnsureCoreWebView2Async.
                if (webView.CreationProperties == null)
                {
                    webView.CreationProperties = CreateProperties();
                }

                await webView.EnsureCoreWebView2Async();
            }

            var core = webView.CoreWebView2;
            // Any level may be missing. Then copy-paste and print count as allowed and the
            // shortcuts stay on.
            var applicationSettings = _surfPayloadService.GetPayloadConfig()?.CvPayloadList?.CvPayload?.ApplicationSettings;
            core.Settings.AreDevToolsEnabled = false;
            core.Settings.IsStatusBarEnabled = false;
            // Copy and paste, printing and the other browser shortcuts go with the copy-paste policy.
            core.Settings.AreBrowserAcceleratorKeysEnabled = !(applicationSettings?.DisableCopyPaste ?? false) && !(applicationSettings?.DisablePrint ?? false);
            core.Settings.IsPasswordAutosaveEnabled = false;
            // The 100.0 keeps the division from truncating: 125 gives 1.25, not 1.
            webView.ZoomFactor = _userSettingsService.GetTextScaling() / 100.0;
            var downloadLocation = _userSettingsService.GetDownloadLocation();
            // An empty location keeps the profile's own download folder.
            if (!string.IsNullOrEmpty(downloadLocation))
            {
                core.Profile.DefaultDownloadFolderPath = downloadLocation;
            }

            // Set on every call, so the last web view to get its settings sets the value.
            ErgSettingsProvider.UserAgent = core.Settings.UserAgent;
            if (shouldClearCookie)
            {
                // Web views made here share one user data folder, so their cookies go too.
                core.CookieManager.DeleteAllCookies();
            }

            return webView;
        }

        /// <summary>
        /// True when files can be written to the download folder of the web view.
        /// </summary>
        public bool HasAccessDownloadLocation(CoreWebView2 coreWebView2)
        {
            // No core or no folder counts as no access.
            var folder = coreWebView2?.Profile?.DefaultDownloadFolderPath;
            if (string.IsNullOrEmpty(folder))
            {
                return false;
            }

            try
            {
                // An existing folder does not prove write access. Writing and deleting an empty
                // file with a random name does, without touching the user's files.
                Directory.CreateDirectory(folder);
                var probe = Path.Combine(folder, Path.GetRandomFileName());
                File.WriteAllBytes(probe, Array.Empty<byte>());
                File.Delete(probe);
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing right or an invalid path, counts as no access and
                // is logged.
                _traceLogger.Error($"{ClassName} No access to the download folder {folder}: {ex.Message}");
                return false;
            }
        }

        private CoreWebView2CreationProperties CreateProperties()
        {
            var properties = new CoreWebView2CreationProperties
            {
                UserDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DRATAVO", "Surf", "WebView2"),
            };

            if (_proxyClient.IsProxySettingsEnabled())
            {
                // The local proxy listens on this port once it starts.
                if (ErgSettingsProvider.LocalProxyPort == 0)
                {
                    // Port 0 lets the OS pick a free loopback port. The listener stops at once so
                    // the local proxy can bind that port.
                    var probe = new TcpListener(IPAddress.Loopback, 0);
                    probe.Start();
                    ErgSettingsProvider.LocalProxyPort = ((IPEndPoint)probe.LocalEndpoint).Port;
                    probe.Stop();
                }

                // The port is kept for the process, so every later web view uses the same proxy.
                // These arguments count only when the core is created.
                properties.AdditionalBrowserArguments = $"--proxy-server=http://127.0.0.1:{ErgSettingsProvider.LocalProxyPort}";
            }

            return properties;
        }
    }
}

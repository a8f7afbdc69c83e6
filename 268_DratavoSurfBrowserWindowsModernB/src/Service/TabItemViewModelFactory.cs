using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Analytics.Services.Interfaces;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels;
using Dratavo.SurfBrowser.WindowsModern.Logging;
using System;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service
{
    /// <summary>
    /// Factory implementation used to create instances of <see cref="TabItemViewModel"/>.
    /// </summary>
    /// <remarks>
    /// This factory eliminates direct Unity container dependency from view models.
    /// All required services are resolved by the Unity container and injected into the constructor.
    /// </remarks>
    internal sealed class TabItemViewModelFactory : ITabItemViewModelFactory
    {
        /// <summary>
        /// These services are held only so they can be passed to each TabItemViewModel. The factory
        /// itself never calls them.
        /// </summary>
        private readonly ISurfPayloadService _surfPayloadService;
        private readonly IUrlFilteringService _urlFilteringService;
        private readonly ITraceLogger _traceLogger;
        private readonly IHistoryService _historyService;
        private readonly IImageCacheService _imageCacheService;
        private readonly IFaviconDownloader _faviconDownloader;
        private readonly IWebViewFactoryService _webViewFactoryService;
        private readonly IContextMenuHelperService _contextMenuHelperService;
        private readonly INetworkMonitorService _networkMonitorService;
        private readonly IAlertViewModel _alertViewModel;
        private readonly IDownloadHelperService _downloadHelperService;
        private readonly IUserSettingsService _userSettingsService;
        private readonly INavigationHelperService _navigationHelperService;
        private readonly ITabManagementService _tabManagementService;
        private readonly IAnalyticsManager _analyticsManager;
        private readonly IScriptLoadingService _scriptLoadingService;

        /// <summary>
        /// Initializes a new instance of the <see cref="TabItemViewModelFactory"/> class.
        /// </summary>
        /// <param name="surfPayloadService">Service used to retrieve application configuration data.</param>
        /// <param name="urlFilteringService">Service responsible for evaluating URL restrictions.</param>
        /// <param name="traceLogger">Logger responsible for capturing runtime diagnostics and debugging information.</param>
        /// <param name="historyService">The history service that records browser activity.</param>
        /// <param name="imageCacheService">Service used to manage cached browser images.</param>
        /// <param name="faviconDownloader">Service responsible for downloading website favicons.</param>
        /// <param name="webViewFactoryService">The factory service responsible for creating WebView2 instances.</param>
        /// <param name="contextMenuHelperService">Service responsible for managing context menu interactions.</param>
        /// <param name="networkMonitorService">Service responsible for monitoring network connectivity.</param>
        /// <param name="alertViewModel">Service responsible for displaying alert notifications.</param>
        /// <param name="downloadHelperService">The helper service that provides safe and reusable download initialization.</param>
        /// <param name="userSettingsService">Service used to manage and persist user settings.</param>
        /// <param name="navigationHelperService">Service responsible for address bar navigation processing.</param>
        /// <param name="tabManagementService">The service responsible for managing workspace tabs.</param>
        /// <param name="analyticsManager">The service responsible for tracking analytics and sending events.</param>
        /// <param name="scriptLoadingService">Service used to manage and inject JavaScript resources safely across host and UI WebView2 instances.</param>
        public TabItemViewModelFactory(
            ISurfPayloadService surfPayloadService,
            IUrlFilteringService urlFilteringService,
            ITraceLogger traceLogger,
            IHistoryService historyService,
            IImageCacheService imageCacheService,
            IFaviconDownloader faviconDownloader,
            IWebViewFactoryService webViewFactoryService,
            IContextMenuHelperService contextMenuHelperService,
            INetworkMonitorService networkMonitorService,
            IAlertViewModel alertViewModel,
            IDownloadHelperService downloadHelperService,
            IUserSettingsService userSettingsService,
            INavigationHelperService navigationHelperService,
            ITabManagementService tabManagementService,
            IAnalyticsManager analyticsManager,
            IScriptLoadingService scriptLoadingService)
        {
            // All sixteen services are validated here. A missing registration fails when the
            // factory is built, not when the first tab is created.
            _surfPayloadService = surfPayloadService ?? throw new ArgumentNullException(nameof(surfPayloadService));
            _urlFilteringService = urlFilteringService ?? throw new ArgumentNullException(nameof(urlFilteringService));
            _traceLogger = traceLogger ?? throw new ArgumentNullException(nameof(traceLogger));
            _historyService = historyService ?? throw new ArgumentNullException(nameof(historyService));
            _imageCacheService = imageCacheService ?? throw new ArgumentNullException(nameof(imageCacheService));
            _faviconDownloader = faviconDownloader ?? throw new ArgumentNullException(nameof(faviconDownloader));
            _webViewFactoryService = webViewFactoryService ?? throw new ArgumentNullException(nameof(webViewFactoryService));
            _networkMonitorService = networkMonitorService ?? throw new ArgumentNullException(nameof(networkMonitorService));
            _contextMenuHelperService = contextMenuHelperService ?? throw new ArgumentNullException(nameof(contextMenuHelperService));
            _alertViewModel = alertViewModel ?? throw new ArgumentNullException(nameof(alertViewModel));
            _downloadHelperService = downloadHelperService ?? throw new ArgumentNullException(nameof(downloadHelperService));
            _userSettingsService = userSettingsService ?? throw new ArgumentNullException(nameof(userSettingsService));
            _navigationHelperService = navigationHelperService ?? throw new ArgumentNullException(nameof(navigationHelperService));
            _tabManagementService = tabManagementService ?? throw new ArgumentNullException(nameof(tabManagementService));
            _analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
            _scriptLoadingService = scriptLoadingService ?? throw new ArgumentNullException(nameof(scriptLoadingService));
        }

        /// <summary>
        /// Creates a new instance of <see cref="TabItemViewModel"/>.
        /// </summary>
        /// <returns>A newly created <see cref="TabItemViewModel"/> instance.</returns>
        public TabItemViewModel Create()
        {
            // Every tab gets the same service instances. Only the TabItemViewModel itself is new
            // per call, so any per-tab state must live in the view model, not in these services.
            // The argument order must match the TabItemViewModel constructor exactly, because
            // several parameters are interface types that a reordering could silently mismatch.
            return new TabItemViewModel(
                _surfPayloadService,
                _urlFilteringService,
                _traceLogger,
                _historyService,
                _imageCacheService,
                _faviconDownloader,
                _webViewFactoryService,
                _contextMenuHelperService,
                _networkMonitorService,
                _alertViewModel,
                _downloadHelperService,
                _userSettingsService,
                _navigationHelperService,
                _tabManagementService,
                _analyticsManager,
                _scriptLoadingService);
        }
    }
}

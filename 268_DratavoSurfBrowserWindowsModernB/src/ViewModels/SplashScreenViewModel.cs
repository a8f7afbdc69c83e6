using Microsoft.Extensions.DependencyInjection;
using Microsoft.Web.WebView2.Core;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Commands;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Models;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Views;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Utilities;
using Dratavo.SurfBrowser.WindowsModern.Logging;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    /// <summary>
    /// Contains all the properties for displaying the message.
    /// </summary>
    public class SplashScreenViewModel : ViewModelBase
    {
        /// <summary>
        /// Constant variable for The Splash screen view model class name.
        /// </summary>
        private const string ClassName = nameof(SplashScreenViewModel);

        /// <summary>
        /// Constant variable fpor minimum splash screen visibility.
        /// </summary>
        private const int MinSplashScreenVisibility = 1500;

        /// <summary>
        /// Instance variable that hold Payload Service.
        /// </summary>
        private readonly ISurfPayloadService payloadService;

        /// <summary>
        /// Instance variable that hold System Proxy.
        /// </summary>
        private readonly IProxyClient proxyClient;

        /// <summary>
        /// Instance variable that hold Proxy Server.
        /// </summary>
        private readonly IProxyServer proxyServer;

        /// <summary>
        /// Instance variable that hold the Logger.
        /// </summary>
        private readonly ITraceLogger logger;

        /// <summary>
        /// Timer for the payload time out.
        /// </summary>
        private readonly Timer payLoadTimer;

        /// <summary>
        /// The window controls instance variable to manipulate the given methods.
        /// </summary>
        private IWindowControlsViewModel windowControlsViewModelInstance;

        /// <summary>
        /// The Stopwatch instance.
        /// </summary>
        private Stopwatch stopwatch = new Stopwatch();

        /// <summary>
        /// Payload configuration flag.
        /// </summary>
        private bool isPayloadConfigAttempted;

        /// <summary>
        /// Hold the value of the timeout event.
        /// </summary>
        private bool isTimeout;

        /// <summary>
        /// The target element for navigating the desired window.
        /// </summary>
        private FrameworkElement? targetWindow;

        /// <summary>
        /// Initializes the instance of the SplashScreenViewModel class.
        /// </summary>
        /// <param name="windowControlsViewModel">Instance of the IWindowControlsViewModel</param>
        /// <param name="payloadService">Instance of the payload service.</param>
        /// <param name="logger">Instance of the ITraceLogger.</param>
        /// <param name="proxyClient">Instance of the client proxy.</param>
        /// <param name="proxyServer">Instance of the server proxy.</param>
        public SplashScreenViewModel(IWindowControlsViewModel windowControlsViewModel, ISurfPayloadService payloadService, ITraceLogger logger, IProxyClient proxyClient, IProxyServer proxyServer)
        {
            windowControlsViewModelInstance = windowControlsViewModel ?? throw new ArgumentNullException(nameof(windowControlsViewModel));
            this.payloadService = payloadService ?? throw new ArgumentNullException(nameof(payloadService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.payloadService.PayloadConfigurationChanged += OnConfigurationChanged;
            // This is a one-shot timer. If no configuration arrives within 10 seconds of page
            // load, the "no configuration" page opens.
            payLoadTimer = new Timer
            {
                Interval = TimeSpan.FromSeconds(10).TotalMilliseconds,
                AutoReset = false
            };
            // This runs on a thread-pool thread, which is why OpenPageByEvent marshals its work to
            // the dispatcher.
            this.payLoadTimer.Elapsed += (sender, args) =>
            {
                isTimeout = true;
                // If the configuration already arrived, the timeout only marks isTimeout and does
                // not open the no-config page.
                if (!isPayloadConfigAttempted)
                {
                    this.payloadService.PayloadConfigurationChanged -= OnConfigurationChanged;

                    OpenPageByEvent("noconfig");
                }
            };

            // This is a global subscription and it is not removed in Dispose.
            EventAggregator.Instance.ConnectionNavigateEventHandler += OnConnectionNavigate;
            this.proxyClient = proxyClient ?? throw new ArgumentNullException(nameof(proxyClient));
            this.proxyServer = proxyServer ?? throw new ArgumentNullException(nameof(proxyServer));
        }

        /// <summary>
        /// Gets the Application build version.
        /// </summary>
        public string ApplicationBuildVersion
        {
            get
            {
                string? buildVersion = Assembly.GetExecutingAssembly().GetName().Version?.ToString();
                return GetLocalizedString("VersionText") + " " + buildVersion;
            }
        }

        /// <summary>
        /// Gets the page loaded command.
        /// </summary>
        public ICommand PageLoadedCommand
        {
            get
            {
                return new AsyncRelayCommand(OnPageLoad, null);
            }
        }

        /// <summary>
        /// Gets the window close command.
        /// </summary>
        public ICommand WindowCloseCommand
        {
            get
            {
                return new RelayCommands(OnWindowClose, null);
            }
        }

        /// <summary>
        /// Gets or sets the WindowControlsViewModelInstance value.
        /// </summary>
        public IWindowControlsViewModel WindowControlsViewModelInstance
        {
            get { return windowControlsViewModelInstance; }
            set
            {
                if (object.Equals(value, windowControlsViewModelInstance))
                {
                    return;
                }

                windowControlsViewModelInstance = value;
                OnPropertyChanged("WindowControlsViewModelInstance");
            }
        }

        /// <summary>
        /// Unsubscribes from the payload configuration changed event.
        /// </summary>
        public override void Dispose()
        {
            payloadService.PayloadConfigurationChanged -= OnConfigurationChanged;
        }

        /// <summary>
        /// Invoked after the page loaded.
        /// </summary>
        /// <param name="parameter"></param>
        private async Task OnPageLoad(object parameter)
        {
            // The element is kept so OpenPageByEvent can later close the window that contains it.
            if (parameter is FrameworkElement element)
            {
                targetWindow = element;
            }
            if (!IsWebViewRuntimeExist())
            {
                // The splash is held for at least 1500 ms before the runtime install prompt opens.
                await Task.Delay(MinSplashScreenVisibility);
                OpenPageByEvent("webview2");
            }
            else if (!isPayloadConfigAttempted)
            {
                // The timer and stopwatch start only when the runtime exists and no configuration
                // has arrived yet.
                payLoadTimer.Start();
                stopwatch.Start();
            }
        }

        /// <summary>
        /// Trigger when the payload configuration has changed.
        /// </summary>
        /// <param name="sender">The reference of the sender.</param>
        /// <param name="args">The event arguments.</param>
        private void OnConfigurationChanged(object sender, EventArgs args)
        {
            // This flag makes the timeout handler skip the no-config page if the timer fires
            // anyway.
            isPayloadConfigAttempted = true;
            payLoadTimer.Stop();
            payLoadTimer.Dispose();

            //Unsubscribe the event.
            payloadService.PayloadConfigurationChanged -= OnConfigurationChanged;

            // Wait for the rest of the minimum splash screen visibility.
            var remainingTime = MinSplashScreenVisibility - (int)stopwatch.ElapsedMilliseconds;
            if (remainingTime > 0)
            {
                System.Threading.Thread.Sleep(remainingTime);
            }

            // Get and Set the Proxy Configuration for client.

            proxyClient.SetProxyConfiguration();

            // Initializing the Client Proxy if it is enabled.
            if (proxyClient.IsProxySettingsEnabled())
            {
                proxyClient.Initialize();
            }

            OpenPageByEvent("main");
        }

        /// <summary>
        /// To Check if the WEBVIEW2 runtime is exsit or not.
        /// </summary>
        /// <returns>True if WEBVIEW2 runtime is existing or else returns false</returns>
        private bool IsWebViewRuntimeExist()
        {
            try
            {
                // A null or empty version string is treated as the runtime being absent, the same
                // as an exception.
                if (!string.IsNullOrEmpty(CoreWebView2Environment.GetAvailableBrowserVersionString(null, null)))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                logger.Error($"{ClassName} {ex}");
            }
            return false;
        }

        /// <summary>
        /// To close the windows without any pop up alerts.
        /// </summary>
        /// <param name="parameter">parameter to close the windows</param>
        private void OnWindowClose(object parameter)
        {
            // Closing only shuts the app down while startup is still waiting and the runtime
            // exists. After a timeout, a configuration, or when the runtime is missing, closing
            // this window does not end the app.
            if (!isTimeout && !isPayloadConfigAttempted)
            {
                if (IsWebViewRuntimeExist())
                {
                    Application.Current.Shutdown();
                }
            }
        }

        /// <summary>
        /// Open the corresponding window in UI methods as per the message.
        /// </summary>
        /// <param name="parameter">Parameter to open the corresponding window.</param>
        private void OpenPageByEvent(string parameter)
        {
            // Invoke blocks until the UI work finishes, so the target window is closed before the
            // proxy server is started.
            Application.Current.Dispatcher.Invoke(() =>
            {
                switch (parameter)
                {
                    case "main":
                        MainWindow mainWindow = new();
                        mainWindow.DataContext = ServiceLocator.Instance.GetRequiredService<MainWindowViewModel>();
                        mainWindow.Show();
                        break;
                    case "noconfig":
                        NoConfiguration noConfig = new();
                        noConfig.DataContext = ServiceLocator.Instance.GetRequiredService<NoConfigurationViewModel>();
                        noConfig.Show();
                        break;
                    case "configchanged":
                        NoConfigurationViewModel noConfigViewModel = ServiceLocator.Instance.GetRequiredService<NoConfigurationViewModel>();
                        noConfigViewModel.IsConfigurationChanged = true;
                        NoConfiguration notifyConfig = new();
                        notifyConfig.DataContext = noConfigViewModel;
                        notifyConfig.Show();
                        // The returned task is not awaited, so this does not delay the step that
                        // follows.
                        Task.Delay(1000);
                        EventRaiser.Raise(EventAggregator.Instance.CloseMainWindowEvent, this);
                        break;
                    case "webview2":
                        WebView2RuntimeDownload webview2 = new();
                        webview2.DataContext = ServiceLocator.Instance.GetRequiredService<WebView2RuntimeDownloadViewModel>();
                        webview2.Show();
                        break;
                    default:
                        break;
                }
                Task.Delay(2000);
                // Close the window of the target element.
                var window = targetWindow != null ? Window.GetWindow(targetWindow) : null;
                // An unknown parameter opens nothing, but it still closes the target window.
                window?.Close();
                return;
            });
            // The proxy server is started on every page switch while proxy settings are on,
            // whichever page was opened.
            if (proxyClient.IsProxySettingsEnabled())
            {
                proxyServer.StartAsync();
            }
        }

        /// <summary>
        /// Trigger when the setupConnection is completed for payLoad configuration.
        /// </summary>
        /// <param name="sender">The reference of the sender.</param>
        /// <param name="e">The Range of the Event arguments.</param>
        private void OnConnectionNavigate(object? sender, EventArgs<string> e)
        {
            OpenPageByEvent(e.Value);
        }
    }
}

/*
 * Boots the WPF browser application by building one dependency-injection container, held in a
 * static field that every handler reads, then wiring startup, shutdown and crash logging to
 * services resolved from it. The constructor must run ConfigureServices before anything resolves a
 * service, because the provider only exists after that call. On startup it prepares the database,
 * registers page navigation, applies resources and culture, starts message processing and the
 * socket host, then shows the splash screen. On exit it stops message processing and releases the
 * download manager.
 */
namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp;

using Microsoft.Extensions.DependencyInjection;
using Unity;

using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Analytics;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities.DownloadManager;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Views;
using Dratavo.SurfBrowser.WindowsModern.Implementation;
using Dratavo.SurfBrowser.WindowsModern.Logging;
using Dratavo.SurfBrowser.WindowsModern.Pipe;
using Dratavo.XTSocket;
using Dratavo.XTSocket.FeatureDirectory;
using Dratavo.XTSocket.Ipc.Models;
using Dratavo.XTSocket.Ipc.Services.Interfaces;

using System;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows;

public partial class App : Application
{
    private const string Scheme = "net.dratavo.surf";
    private const string Host = "laptop";
    private const string Path = "liveview";
    private static IServiceProvider ServiceProvider;
    private readonly ITraceLogger _traceLogger;
    private static IUnityContainer UnityContainer => new UnityContainer();

    /// <summary>
    /// Initializes a new instance of the <see cref="App" /> class. for app startup.
    /// </summary>
    public App()
    {
        SetupExceptionHandling();
        ConfigureServices();
        _traceLogger = ServiceProvider.GetRequiredService<ITraceLogger>();
    }

    /// <summary>
    /// Registers services from the app layer, then from the Implementation layer, then view models.
    /// With Microsoft DI, a service registered twice resolves to the later registration.
    /// </summary>
    private void ConfigureServices()
    {
        var services = new ServiceCollection();
        DependencyInjection.ConfigureServices(services);
        Dratavo.SurfBrowser.WindowsModern.Implementation.DependencyInjection.ConfigureServices(services);
        DependencyInjection.RegisterViewModels(services);
        // The socket is identified by the scheme, host and path constants, e.g.
        // "net.dratavo.surf", "laptop", "liveview".
        SocketConfig socketConfig = new(App.Scheme, App.Host, App.Path);

        // Adds the socket producer services. The builder exposes the CollectionController feature,
        // the socket identity and the plugin list.
        services.AddXtSockProducerServices(
            builder =>
            {
                builder.AddIFeature<CollectionController>();

                // Register host socket details
                builder.AddSocketDetails(socketConfig);

                // Advertise available plugins
                builder.AdvertisePlugins(PluginManager.GetPlugins());
            });
        // The built provider is stored statically for this class and also handed to
        // ServiceLocator, so both share one container and one set of singletons.
        App.ServiceProvider = services.BuildServiceProvider();
        ServiceLocator.SetServiceProvider(App.ServiceProvider);
    }

    [Obfuscation(Exclude = true)]
    private void App_OnStartup(object sender, StartupEventArgs e)
    {
        _traceLogger.Info("App has started up");

        // Initialize database via the service
        var dbManager = ServiceProvider.GetRequiredService<IDatabaseManagementService>();
        // The database is initialized before navigation and the views, so pages opened later can
        // read from it.
        dbManager.InitializeDataBase();

        RegisterDefaultNavigation();
        var resourceDictionary = ServiceProvider.GetRequiredService<ResourceDictionary>();
        // Only the two-letter language code is kept, so "en-US" becomes "en". Both culture
        // settings below then use that neutral culture.
        var culture = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
        Thread.CurrentThread.CurrentCulture = new(culture);
        Thread.CurrentThread.CurrentUICulture = new(culture);

        var messageProcessor = ServiceProvider.GetRequiredService<IMessageProcessor>();
        messageProcessor.StartProcessing();

        var xtsHost = ServiceProvider.GetRequiredService<IXtsHostService>();
        var token = new CancellationTokenSource().Token;

        // The call is not awaited, so startup goes on to show the splash screen while the host
        // runs.
        xtsHost.RunAsync(token);
        // Create SplashScreen with ViewModel from DI
        var splashVm = ServiceProvider.GetRequiredService<SplashScreenViewModel>();
        var splash = new SplashScreen { DataContext = splashVm };
        splash.Show();
    }

    [Obfuscation(Exclude = true)]
    private void App_OnExit(object sender, ExitEventArgs e)
    {
        // Runs on every normal application exit, whatever triggered it.
        _traceLogger.Warning("Unstoppable App termination received.", nameof(App_OnExit));
        // Stops the processor started in App_OnStartup, then has the download manager dispose its
        // resources.
        var messageProcessor = ServiceProvider.GetRequiredService<IMessageProcessor>();
        messageProcessor.StopProcessing();
        var downloadManager = ServiceProvider.GetRequiredService<IDownloadManager>();
        downloadManager.DisposeResource();
    }

    /// <summary>
    /// Maps each view model type to the view that navigation shows for it. The history page is
    /// keyed by its interface, IHistoryPageViewModel, rather than a concrete class.
    /// </summary>
    private void RegisterDefaultNavigation()
    {
        var navigationService = ServiceProvider.GetRequiredService<INavigationService>();

        navigationService.Register<MainWindowViewModel, MainWindow>();
        navigationService.Register<BookMarkPageViewModel, BookMarkPage>();
        navigationService.Register<IHistoryPageViewModel, HistoryPage>();
        navigationService.Register<SettingsPageViewModel, SettingsPage>();
        navigationService.Register<DownloadPageViewModel, DownloadPage>();
        navigationService.Register<AddBookmarkViewModel, AddBookmarkPopup>();
        navigationService.Register<HomeScreenViewModel, HomeScreen>();
        navigationService.Register<WebViewModel, WebView>();
        navigationService.Register<SplashScreenViewModel, SplashScreen>();
        navigationService.Register<NoConfigurationViewModel, NoConfiguration>();
    }

    private void SetupExceptionHandling()
    {
        // Marking dispatcher exceptions as handled keeps the UI thread alive after they are
        // logged.
        DispatcherUnhandledException += (_, args) =>
        {
            args.Handled = true;
            LogUncaughtException(args.Exception);
        };

        // Domain-level exceptions cannot be marked handled, so this handler can only log them.
        AppDomain.CurrentDomain.UnhandledException += (_, args) =>
        {
            LogUncaughtException(args.ExceptionObject as Exception);
        };
    }

    private void LogUncaughtException(Exception? ex)
    {
        // If the exception is null, for example when ExceptionObject is not an Exception, only the
        // fixed prefix is logged.
        _traceLogger.Fatal("Unhandled exception caught: " + ex?.Message);
    }
}

/*
 * Fills a Microsoft dependency-injection service collection with the browser's services, view
 * models and views, every one as a singleton. ConfigureServices registers services mapped from
 * interface to type, plus one shared string resource dictionary. RegisterViewModels registers view
 * models, and registers views through factory lambdas that build the view and set its DataContext
 * to a resolved view model. Both extension methods must run on the collection before the provider
 * is built, because registrations added afterwards are not seen by that provider.
 */
namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp
{
    using Microsoft.Extensions.DependencyInjection;
    using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Analytics.Services.Interfaces;
    using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service;
    using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service.Interfaces;
    using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities;
    using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities.DownloadManager;
    using Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels;
    using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Views;
    using System;
    using System.Windows;


    /// <summary>
    /// Dependency Injection
    /// </summary>
    internal static class DependencyInjection
    {
        /// <summary>
        /// Configures the services.
        /// </summary>
        /// <param name="services">The services.</param>
        /// <exception cref="System.ArgumentNullException">services</exception>
        public static void ConfigureServices(this IServiceCollection services)
        {
            // The guard is needed because an extension method can be called on a null reference;
            // without it the first AddSingleton call would fail instead.
            if (services == null)
            {
                throw new ArgumentNullException(nameof(services));
            }

            _ = services.AddSingleton<INavigationStore, NavigationStore>();
            _ = services.AddSingleton<INavigationService, NavigationService>();
            _ = services.AddSingleton<INavigationController, NavigationController>();
            _ = services.AddSingleton<IUserControlActivator, UserControlActivator>();
            _ = services.AddSingleton<IWebViewFactoryService, WebViewFactoryService>();
            // The factory runs once, on the first resolve, so the dictionary is loaded from its
            // relative source at that point rather than at registration. Every later consumer gets
            // the same dictionary object.
            _ = services.AddSingleton(sp => new ResourceDictionary
            {
                Source = new Uri("..\\Resources\\StringResources.xaml", UriKind.Relative),
            });
            _ = services.AddSingleton<IContextMenuHelperService, ContextMenuHelperService>();
            _ = services.AddSingleton<IDownloadHelperService, DownloadHelperService>();
            _ = services.AddSingleton<IDownloadManager, DownloadManager>();
            _ = services.AddSingleton<IAnalyticsService, Analytics.Services.AnalyticsService>();
            _ = services.AddSingleton<IAnalyticsManager, Analytics.Services.AnalyticsManager>();
            _ = services.AddSingleton<IMessageQueue, Analytics.Services.EventQueue>();
            _ = services.AddSingleton<IInactivityService, InactivityService>();
        }

        /// <summary>
        /// Registers the view models.
        /// </summary>
        /// <param name="services">The services.</param>
        public static void RegisterViewModels(this IServiceCollection services)
        {
            // A type registered by its concrete type and again under an interface (this one with
            // IMainWindowViewModel, NavBarViewModel, ConfirmationDialogViewModel and WebViewModel)
            // has two separate registrations. Each registration holds its own singleton, so
            // resolving the class and resolving the interface give different instances.
            _ = services.AddSingleton<MainWindowViewModel>();
            _ = services.AddSingleton<AddressBarOverlayViewModel>();
            _ = services.AddSingleton<NavBarViewModel>();
            _ = services.AddSingleton<BookMarkPageViewModel>();
            _ = services.AddSingleton<ConnectionInfoViewModel>();
            _ = services.AddSingleton<SettingsPageViewModel>();
            _ = services.AddSingleton<AccessibilityViewModel>();
            _ = services.AddSingleton<AdvanceSettingsViewModel>();
            _ = services.AddSingleton<AppMenuViewModel>();
            _ = services.AddSingleton<DownloadPageViewModel>();
            _ = services.AddSingleton<IAlertViewModel, AlertViewModel>();
            _ = services.AddSingleton<AddBookmarkViewModel>();
            _ = services.AddSingleton<ConfirmationDialogViewModel>();
            _ = services.AddSingleton<IAppCatalogViewModel, AppCatalogViewModel>();
            _ = services.AddSingleton<ITabItemViewModelFactory, TabItemViewModelFactory>();
            _ = services.AddSingleton<ITabBarViewModel, TabBarViewModel>();
            _ = services.AddSingleton<IWindowControlsViewModel, WindowControlsViewModel>();
            _ = services.AddSingleton<IBookmarkFolderViewModel, BookmarkFolderViewModel>();
            // The window is bound to the instance registered under the concrete
            // MainWindowViewModel type, not the one resolved through IMainWindowViewModel.
            _ = services.AddSingleton(s => new MainWindow() { DataContext = s.GetRequiredService<MainWindowViewModel>() });
            _ = services.AddSingleton<IMainWindowViewModel, MainWindowViewModel>();
            _ = services.AddSingleton(s => new BookMarkPage() { DataContext = s.GetRequiredService<BookMarkPageViewModel>() });
            _ = services.AddSingleton(s => new DownloadPage() { DataContext = s.GetRequiredService<DownloadPageViewModel>() });
            _ = services.AddSingleton<IHistoryPageViewModel, HistoryPageViewModel>();
            _ = services.AddSingleton<HomeScreenViewModel>();
            _ = services.AddSingleton(s => new HomeScreen() { DataContext = s.GetRequiredService<HomeScreenViewModel>() });
            _ = services.AddSingleton<WebViewModel>();
            _ = services.AddSingleton<SplashScreenViewModel>();
            _ = services.AddSingleton(s => new SplashScreen() { DataContext = s.GetRequiredService<SplashScreenViewModel>() });
            _ = services.AddSingleton<NoConfigurationViewModel>();
            _ = services.AddSingleton(s => new NoConfiguration() { DataContext = s.GetRequiredService<NoConfigurationViewModel>() });
            _ = services.AddSingleton<WebView2RuntimeDownloadViewModel>();
            _ = services.AddSingleton(s => new WebView2RuntimeDownload() { DataContext = s.GetRequiredService<WebView2RuntimeDownloadViewModel>() });
            _ = services.AddSingleton<ITabManagerViewModel, TabManagerViewModel>();
            // The lambda runs only when MainScreen is first resolved, so the view model registered
            // on the next line is already present by then. Registration order between a view and
            // its view model does not matter here.
            _ = services.AddSingleton(s => new MainScreen() { DataContext = s.GetRequiredService<IMainScreenViewModel>() });
            _ = services.AddSingleton<IMainScreenViewModel, MainScreenViewModel>();
            // LoginPage, UserInfo and LoginScreen below follow the same pattern as MainScreen:
            // each lambda resolves an interface that is registered just after it.
            _ = services.AddSingleton(s => new LoginPage() { DataContext = s.GetRequiredService<ILoginPageViewModel>() });
            _ = services.AddSingleton<ILoginPageViewModel, LoginPageViewModel>();
            _ = services.AddSingleton(s => new UserInfo() { DataContext = s.GetRequiredService<IUserInfoViewModel>() });
            _ = services.AddSingleton<IUserInfoViewModel, UserInfoViewModel>();
            _ = services.AddSingleton<IWebViewModel, WebViewModel>();
            _ = services.AddSingleton(s => new LoginScreen() { DataContext = s.GetRequiredService<ILoginScreenViewModel>() });
            _ = services.AddSingleton<ILoginScreenViewModel, LoginScreenViewModel>();
            _ = services.AddSingleton<INavBarViewModel, NavBarViewModel>();
            _ = services.AddSingleton<IConfirmationDialogViewModel, ConfirmationDialogViewModel>();
            _ = services.AddSingleton<ILoginWebViewModel, LoginWebViewModel>();
            // Unlike the view registrations above, this one comes after the registration of its
            // view model. Either order works, because the factory runs lazily.
            _ = services.AddSingleton(s => new LoginWebView() { DataContext = s.GetRequiredService<ILoginWebViewModel>() });
            _ = services.AddSingleton<INoNetworkScreenViewModel, NoNetworkScreenViewModel>();
            // GetService returns null instead of throwing when INoNetworkScreenViewModel is
            // missing. In that case the screen would be created with a null DataContext, whereas
            // the other views use GetRequiredService and fail at resolve time.
            _ = services.AddSingleton(s => new NoNetworkScreen() { DataContext = s.GetService<INoNetworkScreenViewModel>() });
        }
    }
}

/*
 * Binds each application interface to one implementation in a
 * Microsoft.Extensions.DependencyInjection service collection. Every binding is a singleton, so
 * the container builds at most one instance of each type and hands that same object to every
 * consumer. Constructor dependencies between these types are resolved when a service is first
 * requested, not while registering, so the order of the lines below does not have to follow the
 * dependency graph. Each interface here is registered once, so no binding overrides another.
 */
namespace Dratavo.SurfBrowser.WindowsModern.Implementation
{
    using System;
    using log4net;
    using Microsoft.Extensions.DependencyInjection;
    using Dratavo.SurfBrowser.WindowsModern.Abstractions;
    using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities;
    using Dratavo.SurfBrowser.WindowsModern.Implementation.Credentials;
    using Dratavo.SurfBrowser.WindowsModern.Implementation.DataProviders;
    using Dratavo.SurfBrowser.WindowsModern.Implementation.Factories;
    using Dratavo.SurfBrowser.WindowsModern.Implementation.Logging;
    using Dratavo.SurfBrowser.WindowsModern.Implementation.Pipe;
    using Dratavo.SurfBrowser.WindowsModern.Implementation.Providers;
    using Dratavo.SurfBrowser.WindowsModern.Implementation.Script;
    using Dratavo.SurfBrowser.WindowsModern.Implementation.Service;
    using Dratavo.SurfBrowser.WindowsModern.Implementation.Services;
    using Dratavo.SurfBrowser.WindowsModern.Implementation.Utilities;
    using Dratavo.SurfBrowser.WindowsModern.Implementation.Utility;
    using Dratavo.SurfBrowser.WindowsModern.Logging;
    using Dratavo.SurfBrowser.WindowsModern.Pipe;

    /// <summary>
    /// Static holder for the extension method below; it keeps no state of its own.
    /// </summary>
    public static class DependencyInjection
    {
        /// <summary>
        /// Extension method on IServiceCollection that only adds service descriptors. It creates no
        /// service objects, apart from the ILog instance built eagerly below.
        /// </summary>
        public static void ConfigureServices(this IServiceCollection services)
        {
            // An extension method can be invoked on a null receiver, so a null collection is
            // rejected here instead of failing at the first AddSingleton call.
            if (services == null)
            {
                throw new ArgumentNullException(nameof(services));
            }

            services.AddSingleton<ITraceLogger, Log4NetTraceLogger>();
            services.AddSingleton<IDatabaseManagementService, DataBaseManagementService>();
            services.AddSingleton<IBookmarkProvider, BookmarkProvider>();
            services.AddSingleton<IDownloadProvider, DownloadProvider>();
            services.AddSingleton<IPersonalBookmarkService, PersonalBookmarkService>();
            services.AddSingleton<IDownloadService, DownloadService>();
            services.AddSingleton<ISurfPayloadService, SurfPayloadService>();
            services.AddSingleton<IHistoryService, HistoryService>();
            services.AddSingleton<IHistoryProvider, HistoryProvider>();
            services.AddSingleton<INamedPipeClient, NamedPipeClient>();
            services.AddSingleton<IMessageProcessor, MessageProcessor>();
            services.AddSingleton<INavigationHelperService, NavigationHelperService>();
            services.AddSingleton<IUserSettingsService, UserSettingsService>();
            services.AddSingleton<ISettingsProvider, SettingsProvider>();
            services.AddSingleton<ISettingsService, SettingsService>();
            // One SqLiteDatabase instance serves every type that depends on IDatabase.
            services.AddSingleton<IDatabase, SqLiteDatabase>();
            services.AddSingleton<ICategoryProvider, CategoryProvider>();
            services.AddSingleton<IHttpClientFactory, HttpClientFactory>();
            services.AddSingleton<ICategoryService, CategoryService>();
            services.AddSingleton<ICorporateBookmarkService, CorporateBookmarkService>();
            services.AddSingleton<IAppCatalogService, AppCatalogService>();
            services.AddSingleton<IImageCacheProvider, ImageCacheProvider>();
            services.AddSingleton<IImageCacheService, ImageCacheService>();
            services.AddSingleton<IUrlFilteringService, UrlFilteringService>();
            services.AddSingleton<INetworkInterfaceWrapper, NetworkInterfaceWrapper>();
            services.AddSingleton<INetworkMonitorService, NetworkMonitorService>();
            services.AddSingleton<IFaviconDownloader, FaviconDownloader>();
            services.AddSingleton<ICredentialManager, CredentialManager>();
            services.AddSingleton<ICredentialService, CredentialService>();
            services.AddSingleton<ITabProvider, TabProvider>();
            services.AddSingleton<ITabManagementService, TabManagementService>();
            // The pipe client, its factory, the stream wrapper and the string reader are all
            // singletons. Every consumer therefore shares one stream wrapper and one reader rather
            // than getting a fresh one per use.
            services.AddSingleton<INamedPipeClientFactory, NamedPipeClientFactory>();
            services.AddSingleton<INamedPipeClientStream, NamedPipeClientStreamWrapper>();
            services.AddSingleton<IPipeStreamString, PipeStreamString>();
            // Unlike the other lines, this one passes a ready object. The log4net logger named
            // WinModernSurf is fetched now, at registration, and the container returns that exact
            // instance. Because the container did not create it, disposing the provider does not
            // dispose it.
            services.AddSingleton<ILog>(LogManager.GetLogger("WinModernSurf"));
            services.AddSingleton<IAuthService, AuthService>();
            services.AddSingleton<ILoginService, LoginService>();
            services.AddSingleton<IUpgradeService, UpgradeService>();
            services.AddSingleton<IKeyValueDataProvider, KeyValueDataProvider>();
            services.AddSingleton<IKeyValueService, KeyValueService>();
            services.AddSingleton<IDownloadCounter, DownloadCounter>();
            services.AddSingleton<ICryptoService, CryptoService>();
            services.AddSingleton<IProxyClient, ProxyClient>();
            services.AddSingleton<IProxyServer, ProxyServer>();
            // ErgProxyHandler needs IProxyTrafficHandler, ITraceLogger and ICryptoService, all
            // registered in this method, so it can be resolved from this collection alone.
            services.AddSingleton<IErgProxyHandler, ErgProxyHandler>();
            services.AddSingleton<ISurfPayloadHelperService, SurfPayloadHelperService>();
            services.AddSingleton<IUserProvider, UserProvider>();
            services.AddSingleton<IUserService, UserService>();
            services.AddSingleton<IUserInfo, UserInfo>();
            services.AddSingleton<ISqliteUserQueryHelper, SqliteUserQueryHelper>();
            services.AddSingleton<IHttpRequestReader, HttpRequestReader>();
            services.AddSingleton<IHttpHostParser, HttpHostParser>();
            services.AddSingleton<IProxyTrafficHandler, ProxyTrafficHandler>();
            services.AddSingleton<IScriptLoadingService, ScriptLoadingService>();
            // IScriptLoadingCallback resolves to a single InlineScriptCallback, so any
            // ScriptLoadingTask given the resolved callback reports its outcome to that shared
            // object.
            services.AddSingleton<IScriptLoadingCallback, InlineScriptCallback>();
        }
    }
}

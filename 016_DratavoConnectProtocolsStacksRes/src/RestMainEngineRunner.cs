/*
 * Runs the REST protocol adapter engine on top of the base runner. The constructor copies
 * configuration onto the shared RestStateObject singleton, sizes the thread pool and loads the CA
 * certificate. CreateConnectionHandlers wires the HTTP, TCP and webhook connections to their
 * handlers and links the handlers into a chain: UserManagementHandler, then RestMessageHandler,
 * then TcpMessageHandler, then PrintMessageHandler in direct print mode. StartConnectionHandlers
 * initializes and starts each piece, including an ASP.NET Core Kestrel host for the webhook
 * receiver. Stop halts that host first, then closes every handler and connection before the base
 * stop.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.FeatureManagement;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.ApiRateLimit;
using Dratavo.Connect.Common.HealthCheck;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Stacks.Rest.StateMachines;
using Dratavo.Connect.Protocols.Stacks.Rest.TcpConnection;
using Dratavo.Connect.Protocols.Stacks.Rest.UserManagement;
using Dratavo.Connect.Protocols.Stacks.Rest.Webhook;
using Dratavo.Connect.Protocols.Stacks.Rest.Webhook.ApiRateLimit;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;
using Dratavo.Connect.Telemetry;
using Dratavo.PrintServer.Common.LanguageConverter;

namespace Dratavo.Connect.Protocols.Stacks.Rest
{
    /// <summary>
    /// Specializes the base runner for IRestMainEngineParameters and passes it
    /// RestStateObject.Instance as the shared state object.
    /// </summary>
    internal class RestMainEngineRunner : BaseMainEngineRunner<IRestMainEngineParameters>
    {
        /// <summary>
        /// Kestrel binds here on port 5551 on all interfaces. This differs from WhrAddress, which
        /// is only reported in the webhook health state.
        /// </summary>
        private const string WebhookServerListeningAddress = "https://*:5551";
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// State setup runs before InitThreadPools and the certificate load, so later steps can
        /// read the filled-in RestStateObject.
        /// </summary>
        public RestMainEngineRunner(
            IRestMainEngineParameters mainEngineParameters,
            IFeatureManagerSnapshot featureManager,
            ILanguageConverterService languageConverterService)
            : base(mainEngineParameters, RestStateObject.Instance, featureManager)
        {
            // SetupParameters
            RestStateObject.Instance.WhrAddress = GetWhrAddress();
            // Clamped to the range 5 to 3600 seconds; see GetTokenRefreshWindow.
            RestStateObject.Instance.RefreshTokenWindow = GetTokenRefreshWindow();
            RestStateObject.Instance.NumberOfConcurrentConnections = mainEngineParameters.NumberOfConcurrentConnections;
            RestStateObject.Instance.HttpClientTimeoutSeconds = mainEngineParameters.HttpClientTimeoutSeconds;
            RestStateObject.Instance.UsePinvokeForArp = mainEngineParameters.UsePInvokeForArp;
            RestStateObject.Instance.TelemetrySettings = mainEngineParameters.TelemetrySettings;
            RestStateObject.Instance.BulkActionSettings = mainEngineParameters.BulkActionSettings;
            RestStateObject.Instance.PicPeriodicJobSettings = mainEngineParameters.PicPeriodicJob;
            RestStateObject.Instance.FileDownloadFromDeviceSettings = mainEngineParameters.FileDownloadFromDeviceSettings;
            RestStateObject.Instance.SearchHikvisionTimeoutSeconds = mainEngineParameters.SearchHikvisionTimeoutSeconds;
            RestStateObject.Instance.FirmwareUpdateSettings = mainEngineParameters.FirmwareUpdateSettings;
            RestStateObject.Instance.TcpConnectionSettings = mainEngineParameters.TcpConnectionSettings;
            RestStateObject.Instance.NewDeviceSettings = mainEngineParameters.NewDeviceSettings;
            RestStateObject.Instance.LanguageConverterService = languageConverterService;

            // Changes thread pool limits only when both configured multipliers exceed 1.
            InitThreadPools();

            try
            {
                // Throws if the file is missing or unreadable; the catch below absorbs it.
                var cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(mainEngineParameters.CaCertificatePath);
                RestStateObject.Instance.UpdateConnectCaCertPublicPem(cert);
            }
            catch (Exception e)
            {
                // Logged and swallowed, so construction completes even without the CA public PEM.
                Log.Error("Failed to initialize Connect root certificate data on startup", e);
            }
        }

        // Handlers
        private RestHttpConnection RestHttpConnection { get; set; }
        private RestMessageHandler RestMessageHandler { get; set; }
        private WebhookReceiverHandler WhrHandler { get; set; }
        private WhrControllerService WhrControllerService { get; set; }
        private CustomCertificateDeployOrchestrator CustomCertificateDeployOrchestrator { get; set; }
        private UserManagementOrchestrator UserManagementOrchestrator { get; set; }
        private WebApplication WhrApp { get; set; }
        private TcpConnection.TcpConnection TcpConnection { get; set; }
        private TcpMessageHandler TcpMessageHandler { get; set; }
        /// <summary>
        /// Stays null unless the purpose is DirectPrint, which is why start and stop use the
        /// null-conditional calls.
        /// </summary>
        private Print.PrintMessageHandler PrintMessageHandler { get; set; }

        public override async Task RunAsync()
        {
            // The language converter is initialized only for direct printing, and it is awaited
            // before base.RunAsync begins.
            if (RestStateObject.Instance.PaPurpose == ProtocolAdapterPurpose.DirectPrint)
            {
                await RestStateObject.Instance.LanguageConverterService.InitAsync();
            }
            
            await base.RunAsync();
        }

        protected override IMessageHandler CreateMessageHandler()
        {
            // Head of the handler chain. CreateConnectionHandlers casts MessageHandler back to
            // this type, so the two must stay in step.
            return new UserManagementHandler();
        }

        protected override void CreateConnectionHandlers()
        {
            // Base wiring runs first; the code below reads TEConnection and PSConnection.
            base.CreateConnectionHandlers();

            RestMessageHandler = new RestMessageHandler();

            RestHttpConnection = new RestHttpConnection();
            // Incoming HTTP traffic goes to the head of the chain, not directly to
            // RestMessageHandler.
            RestHttpConnection.AddListener(this.MessageHandler);
            RestMessageHandler.AddConnection(RestHttpConnection, ConnectionType.Http);
            // RestMessageHandler can send both over HTTP and to the transaction engine.
            RestMessageHandler.AddConnection(TEConnection, ConnectionType.TransactionEngine);

            // One orchestrator instance sends over the HTTP connection and is shared by WhrHandler
            // and RestMessageHandler.
            CustomCertificateDeployActions customCertificateDeployActions = new CustomCertificateDeployActions();
            CustomCertificateDeployOrchestrator = new CustomCertificateDeployOrchestrator(customCertificateDeployActions);
            CustomCertificateDeployOrchestrator.AddConnection(RestHttpConnection, ConnectionType.Http);

            WhrHandler = new WebhookReceiverHandler();
            WhrHandler.AddConnection(TEConnection, ConnectionType.TransactionEngine);
            WhrHandler.AddCertificateDeployOrchestartor(CustomCertificateDeployOrchestrator);

            RestMessageHandler.SetWebhookReceiverHandler(WhrHandler);
            RestMessageHandler.AddCertificateDeployOrchestartor(CustomCertificateDeployOrchestrator);

            // The controller service notifies both RestMessageHandler and WhrHandler. It is also
            // registered as a singleton in the webhook host so controllers reach this same
            // instance.
            WhrControllerService = new WhrControllerService();
            WhrControllerService.AddListener(RestMessageHandler);
            WhrControllerService.AddListener(WhrHandler);

            // The TCP connection delivers to TcpMessageHandler, which can reply over TCP or
            // forward to the transaction engine.
            TcpConnection = new TcpConnection.TcpConnection();
            TcpMessageHandler = new TcpMessageHandler();
            TcpConnection.AddListener(TcpMessageHandler);
            TcpMessageHandler.AddConnection(TcpConnection, ConnectionType.Tcp);
            TcpMessageHandler.AddConnection(TEConnection, ConnectionType.TransactionEngine);

            UserManagementActions userManagementActions = new UserManagementActions();
            UserManagementOrchestrator = new UserManagementOrchestrator(userManagementActions);
            // The cast below fails with InvalidCastException if MessageHandler is not the
            // UserManagementHandler from CreateMessageHandler.
            UserManagementOrchestrator.AddConnection(RestHttpConnection, ConnectionType.Http);
            ((UserManagementHandler)MessageHandler).AddUserManagementOrchestrator(UserManagementOrchestrator);
            ((UserManagementHandler)MessageHandler).AddConnection(RestHttpConnection, ConnectionType.Http);
            ((UserManagementHandler)MessageHandler).SetNextHandler(RestMessageHandler);

            // Completes the chain UserManagement to Rest to Tcp; Print is appended below in direct
            // print mode.
            RestMessageHandler.SetNextHandler(TcpMessageHandler);

            if (RestStateObject.Instance.PaPurpose == ProtocolAdapterPurpose.DirectPrint)
            {
                PrintMessageHandler = new Print.PrintMessageHandler();
                // In direct print mode the TCP connection has two listeners: TcpMessageHandler and
                // PrintMessageHandler.
                TcpConnection.AddListener(PrintMessageHandler);
                PrintMessageHandler.AddConnection(PSConnection, ConnectionType.PrintServer);
                PrintMessageHandler.AddConnection(TcpConnection, ConnectionType.Tcp);
                TcpMessageHandler.SetNextHandler(PrintMessageHandler);
            }
        }

        /// <summary>
        /// Connections start before their handlers. WhrHandler and WhrControllerService start
        /// before the webhook host that resolves them. RestMessageHandler starts last, before the
        /// base handlers.
        /// </summary>
        protected override void StartConnectionHandlers()
        {
            RestHttpConnection.Init();
            RestHttpConnection.Start();

            TcpConnection.Init();
            TcpConnection.Start();

            TcpMessageHandler.Init();
            TcpMessageHandler.Start();

            PrintMessageHandler?.Init();
            PrintMessageHandler?.Start();

            WhrHandler.Init();
            WhrHandler.Start();

            WhrControllerService.Init();
            WhrControllerService.Start();

            // StartWebhookHost catches its own exceptions, so a webhook failure does not stop the
            // remaining starts.
            StartWebhookHost();

            RestMessageHandler.Init();
            RestMessageHandler.Start();

            base.StartConnectionHandlers();
        }

        public override void Stop()
        {
            try
            {
                if (WhrApp != null)
                {
                    // Stop is synchronous, so the async host stop runs on a pool thread and is
                    // waited on. This keeps the caller's synchronization context out of the await.
                    Task
                        .Run(async () =>
                        {
                            await WhrApp
                                .StopAsync()
                                .ConfigureAwait(false);
                        })
                        .GetAwaiter()
                        .GetResult();
                }

                // These calls assume CreateConnectionHandlers has run. Any exception skips the
                // remaining closes and base.Stop, and is then logged and rethrown.
                RestHttpConnection.Close();
                WhrHandler.Close();
                WhrControllerService.Close();
                TcpConnection.Close();
                RestMessageHandler.Close();
                TcpMessageHandler.Close();
                PrintMessageHandler?.Close();
                // Disposed whenever it is set, even outside direct print mode where it was never
                // initialized.
                RestStateObject.Instance.LanguageConverterService?.Dispose();

                base.Stop();
            }
            catch (Exception e)
            {
                // Only the message is logged; the bare throw keeps the original stack trace.
                Log.Error("RestMainEngineRunner Stop: " + e.Message);
                throw;
            }
        }

        private string GetWhrAddress()
        {
            string fixedWhrAddress = MainEngineParameters.WhrAddr;

            if (fixedWhrAddress.Contains("+"))
            {
                string hostName = NetworkHelper.GetHostIpAddress();
                fixedWhrAddress = fixedWhrAddress.Replace("+", hostName);
            }

            return fixedWhrAddress;
        }

        private int GetTokenRefreshWindow()
        {
            // Out-of-range values are pulled to the nearest bound: 2 becomes 5, 7200 becomes 3600,
            // and 60 stays 60.
            return Math.Clamp(MainEngineParameters.TokenRefreshWindowSeconds, 5, 3600);
        }

        private void StartWebhookHost()
        {
            try
            {
                // Health is marked up before the host is built. It reports WhrAddress, not the
                // Kestrel listening address.
                WebhookReceiverHandler.Health = new HealthCheckState
                {
                    Status = true,
                    ComponentType = ComponentType.WebhookReceiver,
                    ComponentId = MainEngineParameters.ComponentId,
                    Name = null,
                    Address = RestStateObject.Instance.WhrAddress
                };

                // The DNS lookup feeds only the log line below.
                var host = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
                Log.Info($"Starting Webhook receiver on URL: {WebhookServerListeningAddress} at {host.HostName}");

                var httpsAspNetCoreCert = new System.Security.Cryptography.X509Certificates.X509Certificate2(
                    MainEngineParameters.WhrCertificatePath,
                    MainEngineParameters.WhrCertificatePassword);
                // The server certificate is stored in WhrCertificateStorage. Kestrel calls the
                // selector set below on each TLS handshake, so the certificate served comes from
                // that storage rather than being fixed at build time.
                RestStateObject.Instance.WhrCertificateStorage.UpdateHttpServerCertificate(httpsAspNetCoreCert);

                var builder = WebApplication.CreateBuilder();

                builder.WebHost.UseUrls(WebhookServerListeningAddress);
                builder.WebHost.ConfigureKestrel(serverOptions =>
                {
                    serverOptions.ConfigureHttpsDefaults(opt =>
                    {
                        opt.ServerCertificateSelector = RestStateObject.Instance.WhrCertificateStorage.Select;
                        // Limits HTTPS to TLS 1.2 and 1.3.
                        opt.SslProtocols = System.Security.Authentication.SslProtocols.Tls12
                                           | System.Security.Authentication.SslProtocols.Tls13;
                    });
                });

                // Forwarded-header and rate-limit services must be registered before Build. Their
                // middleware is added after it.
                ForwardedForHeaderHelper.ConfigureConnectForwardedHeader(builder.Services, MainEngineParameters.ApiRateLimitConfig);
                RateLimitService.ConfigureConnectRateLimiters(
                    builder.Services,
                    MainEngineParameters.ApiRateLimitConfig,
                    ApiRateLimitHelper.ExistingRateLimitationPolicies);

                // Clears the default logging providers before the host is built.
                builder.Logging.ClearProviders();
                // Registers the already wired instances, so controllers get the same objects as
                // the handler chain.
                builder.Services.AddSingleton(WhrHandler);
                builder.Services.AddSingleton(WhrControllerService);
                builder.Services.AddControllers();

                var telemetrySettings = RestStateObject.Instance.TelemetrySettings;
                if (telemetrySettings != null)
                {
                    // Telemetry is added only when settings are present.
                    builder.Services.AddTelemetry(telemetrySettings, null, RestStateObject.Instance.ComponentId);
                }

                WhrApp = builder.Build();

                // Order matters: forwarded headers run first so the client address is resolved
                // before rate limiting. Routing precedes the rate limiters so endpoint-specific
                // policies can apply.
                ForwardedForHeaderHelper.UseConnectForwardedHeader(WhrApp, MainEngineParameters.ApiRateLimitConfig);
                WhrApp.UseRouting();
                RateLimitService.UseConnectRateLimiters(WhrApp, MainEngineParameters.ApiRateLimitConfig);
                WhrApp.UseEndpoints(endpoints => { endpoints.MapControllers(); });

                // Blocks until the host has started listening.
                Task
                    .Run(async () => await WhrApp.StartAsync().ConfigureAwait(false))
                    .GetAwaiter()
                    .GetResult();
            }
            catch (Exception ex)
            {
                // On failure WhrApp may be null or built but not started. Stop only checks it for
                // null.
                Log.Error("WHR startup failed", ex);
            }
        }

        private void InitThreadPools()
        {
            // For example, multipliers 2 and 4 configure the pool, while 1 and 4 leave the runtime
            // defaults.
            if (MainEngineParameters.MinThreadPoolMultiplier > 1 && MainEngineParameters.MaxThreadPoolMultiplier > 1)
            {
                ThreadPoolHelper.ConfigureThreadPool(MainEngineParameters.MinThreadPoolMultiplier, MainEngineParameters.MaxThreadPoolMultiplier);
            }
        }
    }
}

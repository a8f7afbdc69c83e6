/*
 * Runs this server component inside a cluster. InitializeAsync reads file settings into the static
 * MSParameterInfo, registers the shared database, encryption, certificate and app-config services
 * in a GlobalServicesContainer, loads more settings from the database, checks the cluster
 * certificates, and builds a ClusterOrchestrationService with this runner as its callback target.
 * RunAsync hands control to orchestration, which then calls the Boss, Standby and Reload methods.
 * Boss mode runs the web host built by ServerStartup, and standby mode runs a separate service
 * provider holding only the common services. actualMode records the active mode, and the flags
 * locked by syncObj keep a web host start and stop from overlapping. InitializeAsync must run
 * first, because every other member uses the container and the context factories it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Hosting;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.ManagementServer.ConfigurationProviders;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.Services.Certificate;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Encryption;
using Dratavo.Connect.ManagementServer.Services.ClusterOrchestration;
using Dratavo.Connect.ManagementServer.Services.FileStore;
using Dratavo.Connect.ManagementServer.Utilities;
using Microsoft.AspNetCore.Http.Features;

namespace Dratavo.Connect.ManagementServer
{
    public class MainEngineRunner : IClusterComponentRunner
    {
        /// <summary>
        /// Static logger whose source context is the declaring type, so every entry from this class
        /// carries that type name.
        /// </summary>
        private static readonly Serilog.ILogger Log =
            Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType!);

        /// <summary>
        /// Fallback command timeout, used when the config has no usable sqlCommandTimeoutInSec, and
        /// also passed to DbAppConfigHelper when app configs are validated.
        /// </summary>
        private static readonly int SqlCommandTimeoutSec = 60;

        /// <summary>
        /// Fallback connect timeout, used when sqlConnectTimeoutInSec gives no value.
        /// </summary>
        private static readonly int SqlConnectionTimeoutSec = 30;

        /// <summary>
        /// Exists only while boss mode's web app is running: set by StartWebApp, disposed and set
        /// to null by StopWebAppAsync.
        /// </summary>
        private IHost webAppHost;
        /// <summary>
        /// Lock object for the IsComponentStarting, IsComponentStopping and IsComponentStarted
        /// flags, so check-and-set of those flags happens atomically between concurrent start and
        /// stop calls.
        /// </summary>
        private readonly object syncObj = new object();
        private const int MaintenanceModePeriodSec = 300;
        /// <summary>
        /// Application name written into every connection string built here and handed to
        /// DbAppConfigHelper.
        /// </summary>
        public const string ConnectionStringAppName = "DRATAVOConnectMS";

        /// <summary>
        /// Set to true at declaration and readonly, and this class has no constructor that changes
        /// it, so RunAsync and StopAsync take the orchestration branch.
        /// </summary>
        private readonly bool isUseClusterOrchestration = true;
        /// <summary>
        /// Holds the services shared by both modes; created in InitializeAsync, copied into each
        /// standby provider and passed to the web host, then disposed and set to null by StopAsync.
        /// </summary>
        private GlobalServicesContainer globalContainer;
        /// <summary>
        /// Non-null only while standby services run; ApplyLatestCertificatesFromDbAsync does its
        /// work only in that state.
        /// </summary>
        private ServiceProvider standbyServiceProvider;
        private ClusterOrchestrationService ClusterOrchestrationService { get; set; }

        /// <summary>
        /// Kept so ReloadAsync can reread the file settings and so the web host and standby
        /// services receive the same configuration.
        /// </summary>
        private IConfigurationRoot hostConfiguration;
        /// <summary>
        /// Created with a true flag and shared with all services through the container; its
        /// IsReadOnly is set to false when the web app starts and back to true when it stops.
        /// fullAccessContextFactory is created with false and is used only by the orchestration
        /// storage.
        /// </summary>
        private DbContextFactory publicContextFactory;
        private DbContextFactory fullAccessContextFactory;
        /// <summary>
        /// Null before any mode is activated and again after boss mode is deactivated; the mode
        /// methods use it to ignore repeated activations.
        /// </summary>
        private ComponentClusterMode? actualMode;

        /// <summary>
        /// The order matters: file settings must be loaded before the first DbContextFactory, since
        /// it needs the main connection string; the app-config service must exist before database
        /// settings are loaded; and the orchestration service is created last because it needs the
        /// storage, the certificates and ComponentId.
        /// </summary>
        public async Task InitializeAsync(IConfigurationRoot hostConfiguration)
        {
            this.hostConfiguration = hostConfiguration;
            // LoadMsParameterInfosFromConfigFile logs and swallows its own errors, so if reading
            // fails MSParameterInfo keeps whatever it held before and the factory on the next line
            // uses that.
            LoadMsParameterInfosFromConfigFile(this.hostConfiguration);
            globalContainer = new GlobalServicesContainer();
            publicContextFactory = new DbContextFactory(MSParameterInfo.SqlConnectionStringMain.connectionStringUseable, true);
            globalContainer.Register<IMsDbContextFactory>(publicContextFactory);
            EncryptionDatabaseService encryptionDatabaseService = new EncryptionDatabaseService();
            globalContainer.Register<IEncryptionDatabaseService>(encryptionDatabaseService);
            EncryptionService encryptionService = new EncryptionService(encryptionDatabaseService, publicContextFactory);
            globalContainer.Register<IEncryptionService>(encryptionService);
            CertificateDatabaseService certificateDatabaseService = new CertificateDatabaseService(encryptionService);
            globalContainer.Register<ICertificateDatabaseService>(certificateDatabaseService);
            MsCertificateAccessorService msCertificateAccessorService = new MsCertificateAccessorService(publicContextFactory, certificateDatabaseService, encryptionService);;
            globalContainer.Register<IMsCertificateAccessorService>(msCertificateAccessorService);
            // The configuration gets the certificate accessor here and uses it to load its
            // certificates in UseLatestCertificatesAsync.
            ClusterOrchestrationConfiguration postFailoverEnums = new ClusterOrchestrationConfiguration(msCertificateAccessorService);
            globalContainer.Register<ClusterOrchestrationConfiguration>(postFailoverEnums);
            ApplicationConfigService appConfigService = new ApplicationConfigService(publicContextFactory);
            globalContainer.Register<IApplicationConfigService>(appConfigService);
            // Encryption is initialized only after every service that depends on it has been
            // registered, and before any settings are read from the database.
            globalContainer.Resolve<IEncryptionService>().Initialize();
            await LoadMsParameterInfosFromDbAsync(globalContainer.Resolve<IApplicationConfigService>()).ConfigureAwait(false);
            // Built after the database settings are loaded, using the same main connection string
            // as publicContextFactory but with the false flag.
            this.fullAccessContextFactory = new DbContextFactory(MSParameterInfo.SqlConnectionStringMain.connectionStringUseable, false);
            var orchestrationStorage = new ClusterOrchestrationStorage(fullAccessContextFactory);
            var config = globalContainer.Resolve<ClusterOrchestrationConfiguration>();
            await config.UseLatestCertificatesAsync().ConfigureAwait(false);
            // All three certificates are required; the message uses ?. so a missing certificate
            // shows an empty thumbprint instead of throwing, and the exception stops
            // initialization before the orchestration service exists.
            if (config.RootCertificate == null || config.ServerCertificate == null || config.ClientCertificate == null)
            {
                string errorMessage =
                    $"Missing certificates in database: root = {config.RootCertificate?.Thumbprint}, clusterServer = {config.ServerCertificate?.Thumbprint}, clusterClient = {config.ClientCertificate?.Thumbprint}";
                Log.Fatal(errorMessage);
                throw new InvalidOperationException(errorMessage);
            }

            var communicationFabric = new ClusterTcpCommunicationFabric();
            var logicTicker = new LogicTicker();
            var selfComponentInfo = new ClusterComponentInfo
            {
                ComponentId = MSParameterInfo.ComponentId,
                ComponentType = Common.ComponentType.ManagementServer
            };
            // Passing this makes the orchestration service the caller of BossModeActivatedAsync,
            // StandbyModeActivatedAsync, BossModeDeactivatedAsync, ReloadAsync and
            // ApplyLatestCertificatesFromDbAsync.
            ClusterOrchestrationService = new ClusterOrchestrationService(selfComponentInfo, orchestrationStorage,
                config, this, communicationFabric, logicTicker);
            globalContainer.Register<IClusterOrchestrationService>(ClusterOrchestrationService);
        }

        /// <summary>
        /// True from the moment StartWebApp claims the start under the lock until its finally block
        /// runs.
        /// </summary>
        public bool IsComponentStarting { get; private set; }

        public bool IsComponentStopping { get; private set; }

        /// <summary>
        /// Set only in the finally blocks of StartWebApp and StopWebAppAsync, so it reflects the
        /// web host alone, not standby services.
        /// </summary>
        public bool IsComponentStarted { get; private set; }

        /// <summary>
        /// With orchestration this becomes true as soon as Run returns, whatever mode the component
        /// ends up in.
        /// </summary>
        public bool IsStarted { get; private set; }

        /// <summary>
        /// In the non-orchestration branch, IsStarted copies the web host's result after the start
        /// attempt.
        /// </summary>
        public async Task RunAsync()
        {
            if (isUseClusterOrchestration)
            {
                await ClusterOrchestrationService.Run().ConfigureAwait(false);
                IsStarted = true;
            }
            else
            {
                await StartWebApp();
                IsStarted = IsComponentStarted;
            }
        }

        /// <summary>
        /// The container is disposed after orchestration has shut down and is then set to null, so
        /// a second call skips disposing it again.
        /// </summary>
        public async Task StopAsync()
        {
            if (isUseClusterOrchestration)
            {
                await ClusterOrchestrationService.Dispose().ConfigureAwait(false);
            }
            else
            {
                await StopWebAppAsync(false);
            }
            globalContainer?.Dispose();
            globalContainer = null;
        }

        /// <summary>
        /// A repeated activation is ignored with a warning. Otherwise any standby provider is
        /// disposed first so both modes never run at once, and then the web app starts; a failed
        /// start exits the process inside StartWebApp.
        /// </summary>
        public async Task BossModeActivatedAsync()
        {
            Log.Debug("BossModeActivatedAsync is triggered");
            if (actualMode == ComponentClusterMode.Boss)
            {
                Log.Warning("Boss mode is already active");
                return;
            }

            actualMode = ComponentClusterMode.Boss;
            await StopServicesAsync();
            await StartWebApp();
        }

        /// <summary>
        /// actualMode is cleared before the web app stops, so a later BossModeActivatedAsync is not
        /// rejected as a repeat. This method does not start standby services; that takes a separate
        /// StandbyModeActivatedAsync call.
        /// </summary>
        public async Task BossModeDeactivatedAsync()
        {
            Log.Debug("BossModeDeactivatedAsync is triggered");
            if (actualMode != ComponentClusterMode.Boss)
            {
                Log.Error("Boss mode is NOT active, can not deactivate it");
                return;
            }

            actualMode = null;
            await StopWebAppAsync(false);
        }

        /// <summary>
        /// This only rebuilds standby services; it does not stop a running web app, because the
        /// orchestration calls BossModeDeactivatedAsync for that.
        /// </summary>
        public async Task StandbyModeActivatedAsync()
        {
            Log.Debug("StandbyModeActivatedAsync is triggered");
            if (actualMode == ComponentClusterMode.Standby)
            {
                Log.Debug("Standby mode is already active");
                return;
            }

            actualMode = ComponentClusterMode.Standby;
            await StartFailoverServicesAsync();
        }

        /// <summary>
        /// Captures the current mode, stops it, rereads the file settings, gives the new main
        /// connection string to both context factories, and then starts the same mode again. When
        /// actualMode is null nothing is stopped or started and only the settings are reloaded.
        /// Database-stored settings are not reloaded here, so SessionId and the other values from
        /// LoadMsParameterInfosFromDbAsync stay the same.
        /// </summary>
        public async Task ReloadAsync(OrchestrationResponseAction responseAction)
        {
            Log.Information("Reloading current mode: {ComponentClusterMode}", actualMode);
            ComponentClusterMode? modeToReload = actualMode;

            Log.Debug("Stopping webapp/services");
            switch (actualMode)
            {
                case ComponentClusterMode.Boss:
                    // Passes true to the browser notification sent while stopping, whereas boss
                    // deactivation passes false.
                    await StopWebAppAsync(true);
                    break;
                case ComponentClusterMode.Standby:
                    await StopServicesAsync();
                    break;
            }

            Log.Debug("Reloading configs");
            LoadMsParameterInfosFromConfigFile(hostConfiguration);
            Log.Information("Connection string is changing");
            // Only the main connection string is pushed into the factories; the other connection
            // strings are just replaced in MSParameterInfo for code that reads them from there.
            publicContextFactory.SetConnectionString(MSParameterInfo.SqlConnectionStringMain.connectionStringUseable);
            fullAccessContextFactory.SetConnectionString(MSParameterInfo.SqlConnectionStringMain.connectionStringUseable);

            Log.Debug("Finished reloading configs");

            Log.Debug("Starting webapp/services");

            switch (modeToReload)
            {
                case ComponentClusterMode.Boss:
                    await StartWebApp();
                    break;
                case ComponentClusterMode.Standby:
                    await StartFailoverServicesAsync();
                    break;
            }

            Log.Information("Finish reloading mode: {ComponentClusterMode}", actualMode);
        }

        /// <summary>
        /// Delegates to DbAppConfigHelper with this component's app name and command timeout; it
        /// needs the encryption service from the container, so it only works between
        /// InitializeAsync and StopAsync.
        /// </summary>
        public ComponentAppSettingUpdateResult ValidateAndApplyAppConfigs(Dictionary<string, string?> newConfigOverrides, bool onlyValidate, bool acceptWithoutValidation)
        {
            var encryptionService = globalContainer.Resolve<IEncryptionService>();
            return DbAppConfigHelper.ValidateAndApplyAppConfigs(newConfigOverrides, onlyValidate,
                acceptWithoutValidation, ConnectionStringAppName, SqlCommandTimeoutSec, encryptionService);
        }

        /// <summary>
        /// Returns the flattened AppSettings section with keys relative to the section and ':'
        /// replaced by '.', so that "AppSettings:foo:bar" comes back as "foo.bar". webServerRoot is
        /// removed, and an encrypted dbPasswordSecured is replaced by a decrypted dbPassword.
        /// </summary>
        public Dictionary<string, string?>? GetAppSettingsFromFileToSyncWithCluster()
        {
            // Primarily this fetches appsettings.json but will fetch in environment variable mode too
            // as this approach fetches the parsed configuration.
            var fileconfig = hostConfiguration.Providers.OfType<ChainedConfigurationProvider>()
                .Where(x => x.GetProviderName() == "JsonConfigurationProvider")
                .Select(x=> x.Configuration).FirstOrDefault();
            // The JSON source is found only among chained providers, so if none of them reports
            // that provider name the method throws rather than returning nothing.
            if (fileconfig == null)
            {
                throw new InvalidOperationException("Appsettings.json was not loaded to ConfigurationBuilder");
            }

            var dictionary = fileconfig.GetSection("AppSettings").AsEnumerable(makePathsRelative: true).ToDictionary();
            dictionary.Remove("webServerRoot"); // read by 1 request

            // If decryption fails the method throws instead of returning the dictionary with the
            // secured value still in it.
            if (dictionary.TryGetValue("dbPasswordSecured", out var dbPasswordSecured))
            {
                var encryptionService = globalContainer.Resolve<IEncryptionService>();
                if (encryptionService.TryDecryptFromConfig(dbPasswordSecured, out var decryptedValue))
                {
                    dictionary.Remove("dbPasswordSecured");
                    // Dictionary.Add throws ArgumentException if the section also has a plain
                    // dbPassword key.
                    dictionary.Add("dbPassword", decryptedValue);
                }
                else
                {
                    Log.Error("Failed to decrypt db password");
                    throw new InvalidOperationException("Failed to decrypt db password");
                }
            }

            // MSParameterInfo.xxx names comes without the use of the ':' character, but appsettings.json contains it
            return dictionary.ToDictionary(p => p.Key.Replace(":", "."), p => p.Value);
        }

        /// <summary>
        /// Does work only in standby mode, when standbyServiceProvider exists. It reloads the CA
        /// certificate and this component's websocket certificate issued under it, then resets the
        /// file store's root HTTP certificate, restarts the connection with the new pair and
        /// updates the health check. Any exception is logged and swallowed, so the caller is never
        /// told about a failure.
        /// </summary>
        public async Task ApplyLatestCertificatesFromDbAsync()
        {
            try
            {
                if (standbyServiceProvider != null)
                {
                    IMsCertificateAccessorService certificateAccessorService =
                        globalContainer.Resolve<IMsCertificateAccessorService>();
                    // SD has called this function so it is critically important that we update our certificates in the memory to match what we have in the database
                    X509Certificate2 rootCert = await certificateAccessorService.FetchCaCertificate().ConfigureAwait(false);
                    // The websocket certificate is looked up by the CA thumbprint and this
                    // component's id, so it must be fetched after the CA certificate.
                    X509Certificate2 wsCert = await certificateAccessorService.FetchWebsocketCertificate(rootCert.Thumbprint, MSParameterInfo.ComponentId, X509KeyStorageFlags.DefaultKeySet ).ConfigureAwait(false);
                    Log.Information("{ApplyLatestCertificatesFromDbName} WS: {WsCertThumbprint}", nameof(ApplyLatestCertificatesFromDbAsync), wsCert.Thumbprint);
                    // Will generate a new root http certificate
                    standbyServiceProvider.GetService<IFileStoreClient>().ResetRootHttpCertificate();
                    ICommunicationService communicationService = standbyServiceProvider.GetService<ICommunicationService>();
                    Log.Information("ApplyLatestCertificatesFromDbAsync restarting PA connection because certificate changed");
                    communicationService.RestartPAConnection(rootCert, wsCert);
                    // Update it
                    standbyServiceProvider.GetService<IHealthCheckService>().UpdateCertificateStatusForMS(rootCert.Thumbprint,
                        (DateTimeOffset)rootCert.NotAfter.ToUniversalTime(), wsCert.Thumbprint,
                        (DateTimeOffset)wsCert.NotAfter.ToUniversalTime(), Protocol.Websocket);
                    Log.Information("Update health check status with new MS WS certificate {WsCertThumbprint}", wsCert.Thumbprint);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to apply latest certs");
            }
        }

        /// <summary>
        /// Under the lock, a start is skipped if a stop is running or a start is already running or
        /// finished, and otherwise the start is claimed by setting IsComponentStarting, so a second
        /// caller returns at once. Any exception during startup is logged and the process exits
        /// with -1; the finally block records the outcome and clears IsComponentStarting.
        /// </summary>
        protected async Task StartWebApp()
        {
            lock (syncObj)
            {
                if (IsComponentStopping)
                {
                    // Stop called during start, skip start since it will not work.
                    return;
                }

                // A skipped start does not reset actualMode, so the caller's mode can read Boss
                // while no web host runs.
                if (IsComponentStarting || IsComponentStarted)
                {
                    return;
                }

                IsComponentStarting = true;
            }

            bool isStarted = false;
            Log.Debug("Main thread started");
            try
            {
                // Each database is checked before anything opens it for writing; a failed check
                // exits the process inside EnsureDatabasesAreAvailableAsync, and the SQL Server
                // version it returns is passed to the web host.
                string sqlServerProductVersion = await EnsureDatabasesAreAvailableAsync();
                // Writes through the shared factory are allowed only while the web app runs;
                // StopWebAppAsync sets this back to true.
                publicContextFactory.IsReadOnly = false;
                Log.Information("Will listen on URL: {ServerBindUrl} with base path {WebBasePath}",
                    MSParameterInfo.ServerBindUrl, MSParameterInfo.WebBasePath);
                // The web host gets the same global container, so it shares the encryption,
                // certificate and orchestration services created in InitializeAsync.
                webAppHost = await new ServerStartup()
                    .Startup(globalContainer, hostConfiguration, sqlServerProductVersion);
                webAppHost.Start();
                isStarted = true;
            }
            catch (Exception e)
            {
                Log.Error(e, "MainEngineRunner Run: ");
                Environment.Exit(-1);
            }
            finally
            {
                lock (syncObj)
                {
                    IsComponentStarted = isStarted;
                    IsComponentStarting = false;
                }
            }
        }

        /// <summary>
        /// Under the lock, a stop is skipped if another stop is running or nothing has started, and
        /// otherwise it is claimed. isStarted starts as true, so if anything throws before the host
        /// is disposed, the finally block leaves IsComponentStarted true and a later stop can try
        /// again.
        /// </summary>
        protected async ValueTask StopWebAppAsync(bool isDueToFailoverSwitch)
        {
            lock (syncObj)
            {
                if (IsComponentStopping || IsComponentStarted == false)
                {
                    // MS got stop call but start called did not finish or stop called while start was finished, skip stop since start will not work.
                    return;
                }

                IsComponentStopping = true;
            }

            bool isStarted = true;
            try
            {
                Log.Information("MS Stopping... Cleaning up...");
                if (IsComponentStarting)
                {
                    Log.Debug("Start is not finished, will wait for a while");
                    var stopWaitResult = SpinWait.SpinUntil(() => IsComponentStarting == false, TimeSpan.FromSeconds(30));
                    if (stopWaitResult)
                        Log.Debug("Startup complete, will now Stop.");
                    else
                        Log.Warning("Giving up waiting for startup to complete, will now stop.");
                }

                // The browser notification is raced against a 500 ms delay; shutdown continues
                // either way, and the notification task is not cancelled.
                var timeout = Task.Delay(TimeSpan.FromMilliseconds(500));
                // take max 500 ms to send out a notification that the webserver is restarting
                var task = webAppHost.Services.GetService<IBrowserNotificationService>().SendImmediateWebServerStoppingNotificationAsync(isDueToFailoverSwitch);
                await Task.WhenAny(task, timeout);
                // If the delay has finished by the time WhenAny returns, the warning is logged
                // even when the notification also completed at about the same moment.
                if (timeout.IsCompleted)
                {
                    Log.Warning("Could not send browser reboot notification in the provided time");
                }

                // Disposing the host shuts down everything the web app started; the field is
                // cleared so a later StartWebApp builds a new host.
                webAppHost?.Dispose();
                webAppHost = null;
                isStarted = false;
                Log.Information("MS is stopped and cleaned up");
            }
            catch (Exception ex)
            {
                // Only the message is logged before rethrowing; the finally block below still
                // runs.
                Log.Error("MainEngineRunner Stop: " + ex.Message);
                throw;
            }
            finally
            {
                // Runs even when stopping failed, so the shared factory always goes back to
                // read-only after a stop attempt.
                publicContextFactory.IsReadOnly = true; // there won't be a problem if someone stops it multiple times, it will be just a sindle log error
                lock (syncObj)
                {
                    IsComponentStarted = isStarted;
                    IsComponentStopping = false;
                }
            }
        }

        /// <summary>
        /// Disposes any previous standby provider, then builds a new one from the container's
        /// registrations, a scoped ApplicationDbContext from publicContextFactory, and
        /// ServerStartup's common services and configuration, and starts those services with the
        /// false flag. Each call therefore gives new service instances.
        /// </summary>
        protected async Task StartFailoverServicesAsync()
        {
            await StopServicesAsync();// this is an old legacy standby service, new one will be started soon :)

            var standbyServiceCollection = new ServiceCollection();
            globalContainer.RegisterIntoIOC(standbyServiceCollection);
            // SecurityDatabaseService takes an ApplicationDbContext; the web host registers it the same way.
            standbyServiceCollection.AddScoped<ApplicationDbContext>(_ => publicContextFactory.CreateNewApplicationDbContext());
            ServerStartup.RegisterCommonServices(standbyServiceCollection);
            ServerStartup.DefineCommonConfigurations(standbyServiceCollection, hostConfiguration);
            standbyServiceProvider = standbyServiceCollection.BuildServiceProvider();
            await ServerStartup.StartupCommonServicesAsync(standbyServiceProvider, false);
        }

        /// <summary>
        /// Disposing the provider is what stops the standby services. If disposal throws, the error
        /// is logged as fatal and rethrown, and the field keeps its old provider.
        /// </summary>
        protected async Task StopServicesAsync()
        {
            // Stop the services in reverse order (in which they were started)
            try
            {
                if (standbyServiceProvider != null)
                {
                    await standbyServiceProvider.DisposeAsync();
                    standbyServiceProvider = null;
                }
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "Failed to stop services");
                throw;
            }
        }

        /// <summary>
        /// Checks the main, historical, logging, DTD and audit databases in that order and exits
        /// the process with -1 at the first one that is unavailable, so it only returns when all
        /// five are reachable. The main and DTD checks are synchronous and retry for
        /// SqlStartupRetryTimeMs; the others are async, with the last flag true only for audit. The
        /// installer connection string is built elsewhere but not checked here.
        /// </summary>
        private static async ValueTask<string> EnsureDatabasesAreAvailableAsync()
        {
            Log.Debug("Testing SQL Server connection...");
            var sqlMainDbConnection = MSParameterInfo.SqlConnectionStringMain;
            if (!DatabaseConnectionHelper.IsSqlMainDatabaseAvailable(sqlMainDbConnection.connectionStringUseable,
                    sqlMainDbConnection.connectionStringLoggable, MSParameterInfo.SqlStartupRetryTimeMs, out var productVersion))
            {
                Environment.Exit(-1);
            }

            var sqlHistoricalDbConnection = MSParameterInfo.SqlConnectionStringHistorical;
            if (!await DatabaseConnectionHelper.IsSqlDatabaseAvailableAsync(sqlHistoricalDbConnection.connectionStringUseable,
                    sqlHistoricalDbConnection.connectionStringLoggable, false))
            {
                Environment.Exit(-1);
            }

            var sqlLoggingDbConnection = MSParameterInfo.SqlConnectionStringLogging;
            if (!await DatabaseConnectionHelper.IsSqlDatabaseAvailableAsync(sqlLoggingDbConnection.connectionStringUseable,
                    sqlLoggingDbConnection.connectionStringLoggable, false))
            {
                Environment.Exit(-1);
            }

            var sqlDtdDbConnection = MSParameterInfo.SqlConnectionStringDtd;
            if (!DatabaseConnectionHelper.IsSqlDtdDatabaseAvailable(sqlDtdDbConnection.connectionStringUseable,
                    sqlDtdDbConnection.connectionStringLoggable, MSParameterInfo.SqlStartupRetryTimeMs))
            {
                Environment.Exit(-1);
            }

            var sqlAuditDbConnection = MSParameterInfo.SqlConnectionStringAudit;
            if (!await DatabaseConnectionHelper.IsSqlDatabaseAvailableAsync(sqlAuditDbConnection.connectionStringUseable,
                    sqlAuditDbConnection.connectionStringLoggable, true))
            {
                Environment.Exit(-1);
            }

            // The version comes from the main database check only.
            return productVersion;
        }

        /// <summary>
        /// Every database shares server, user, password, security mode and timeouts from the same
        /// section; only dbName differs. If a timeout setting converts to null, the field default
        /// applies, so a missing sqlCommandTimeoutInSec gives 60 and a missing
        /// sqlConnectTimeoutInSec gives 30. bool.Parse throws when useWindowsIntegratedSecurity is
        /// missing or not "true" or "false"; the caller catches that.
        /// </summary>
        private static ConnectionStrings GetSqlConnectionString(IConfigurationSection config, string dbName, BaseDataProtector configProtector)
        {
            string dbPasswordSecured = config.GetValue<string>("dbPasswordSecured");
            configProtector.TryDecrypt(dbPasswordSecured, out dbPasswordSecured);

            int? sqlCommandTimeoutInSec = config.GetValue<string>("sqlCommandTimeoutInSec").ConvertSecondsToInt() ??
                                          SqlCommandTimeoutSec;
            int? sqlConnectTimeoutInSec = config.GetValue<string>("sqlConnectTimeoutInSec")
                                              .ConvertSecondsToInt() ??
                                          SqlConnectionTimeoutSec;
            bool useWindowsIntegratedSecurity =
                bool.Parse(config.GetValue<string>("useWindowsIntegratedSecurity"));
            string dbServerName = config.GetValue<string>("dbServerName");
            string dbUserId = config.GetValue<string>("dbUserId");
            (string connectionStringUseable, string connectionStringLoggable) = SQLHelper.BuildSQLConnectionString(
                useWindowsIntegratedSecurity, dbServerName, dbName, dbUserId, dbPasswordSecured,
                ConnectionStringAppName, sqlConnectTimeoutInSec, sqlCommandTimeoutInSec);
            return new ConnectionStrings(connectionStringUseable, connectionStringLoggable);
        }

        /// <summary>
        /// A missing or empty value returns string.Empty without trying to decrypt; a value that
        /// does not decrypt throws with the key name in the message.
        /// </summary>
        private static string GetAndDecrypt(IConfigurationSection config, string key,
            BaseDataProtector configProtector)
        {
            string valueSecured = config.GetValue<string>(key);
            if (string.IsNullOrEmpty(valueSecured))
            {
                return string.Empty;
            }

            if (!configProtector.TryDecrypt(valueSecured, out var decrypted))
            {
                var error = $"Could not read and decrypt certificate password (key name '{key}')";
                Log.Error(error);
                throw new Exception(error);
            }

            return decrypted;
        }

        /// <summary>
        /// Fills MSParameterInfo from the AppSettings section, decrypting secured values with a
        /// protector built from that section. On any exception it logs and returns early, so
        /// properties set before the failing line keep their new values, later ones keep their old
        /// values, and the summary below is not logged. InitializeAsync and ReloadAsync both call
        /// it.
        /// </summary>
        public void LoadMsParameterInfosFromConfigFile(IConfigurationRoot configFromFile)
        {
            try
            {
                var config = configFromFile.GetSection("AppSettings");
                // One protector is built per load and shared by all six connection strings and the
                // password below.
                BaseDataProtector configProtector = config.GetCertificateBasedAesProtector();

                MSParameterInfo.SqlConnectionStringMain = GetSqlConnectionString(
                    config, config.GetValue<string>("dbName"), configProtector);
                MSParameterInfo.SqlConnectionStringHistorical = GetSqlConnectionString(
                    config, config.GetValue<string>("dbHistoryName"), configProtector);
                MSParameterInfo.SqlConnectionStringLogging = GetSqlConnectionString(
                    config, config.GetValue<string>("dbLoggingName"), configProtector);
                MSParameterInfo.SqlConnectionStringDtd = GetSqlConnectionString(
                    config, config.GetValue<string>("dbDtdName"), configProtector);
                MSParameterInfo.SqlConnectionStringInstaller = GetSqlConnectionString(
                    config, config.GetValue<string>("dbInstallerName"), configProtector);
                MSParameterInfo.SqlConnectionStringAudit = GetSqlConnectionString(
                    config, config.GetValue<string>("dbAuditName"), configProtector);
                // Convert.ToInt32 and Convert.ToBoolean return 0 and false for a null string, so a
                // missing key here gives 0 or false instead of throwing; a non-numeric or
                // non-boolean string throws and ends the load.
                MSParameterInfo.SqlStartupRetryTimeMs =
                    Convert.ToInt32(config.GetValue<string>("dbStartupRetryTimeMs"));
                MSParameterInfo.SqlUseWindowsIntegratedSecurity =
                    Convert.ToBoolean(config.GetValue<string>("useWindowsIntegratedSecurity"));
                MSParameterInfo.SqlServerName = config.GetValue<string>("dbServerName");
                MSParameterInfo.SqlUserId = config.GetValue<string>("dbUserId");
                MSParameterInfo.SqlPassword = GetAndDecrypt(config, "dbPasswordSecured", configProtector);
                MSParameterInfo.SqlDbMsName = config.GetValue<string>("dbName");
                MSParameterInfo.SqlDbHistoryName = config.GetValue<string>("dbHistoryName");
                MSParameterInfo.SqlDbLoggingName = config.GetValue<string>("dbLoggingName");
                MSParameterInfo.SqlDbDtdName = config.GetValue<string>("dbDtdName");
                MSParameterInfo.SqlDbInstallerName = config.GetValue<string>("dbInstallerName");
                MSParameterInfo.SqlDbAuditName = config.GetValue<string>("dbAuditName");
                MSParameterInfo.WebServerRoot = config.GetValue<string>("webServerRoot");
                MSParameterInfo.EncryptionKeySecured = config.GetValue<string>("encryptionKeySecured");
                MSParameterInfo.LoggingServiceAddress = config.GetValue<string>("loggingServiceAddress");
                MSParameterInfo.EncryptionCertificateFileName = config.GetValue<string>("encryptionCertificateFileName");
                // GetValue<int> gives 0 for these two when the key is missing, while the next two
                // fall back to 1000 and 20000.
                MSParameterInfo.MaxTransactionTimeoutInMs =  config.GetValue<int>("maxTransactionTimeoutInMs");
                MSParameterInfo.MaxMetatransactionTimeoutInMs =  config.GetValue<int>("maxMetatransactionTimeoutInMs");
                MSParameterInfo.RegexMatchTimeoutInMs = config.GetValue<int>("regexMatchTimeoutInMs", 1000);
                MSParameterInfo.MaxHistoricalDataDBInsertQueueSize = config.GetValue<int>("maxHistoricalDataDBInsertQueueSize", 20000);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Problem reading configuration");
                return;
            }

            // Only the loggable forms of the connection strings are written to the log;
            // ComponentId is logged but is not set in this method.
            Log.Debug("Starting MS Server with the following parameters:");
            Log.Debug("ComponentId:{ComponentId}", MSParameterInfo.ComponentId);
            Log.Debug("WebServerRoot:{WebServerRoot}", MSParameterInfo.WebServerRoot);
            Log.Debug("SQL Main Database:{ConnectionStringLoggable}",
                MSParameterInfo.SqlConnectionStringMain.connectionStringLoggable);
            Log.Debug("SQL Historical Database:{ConnectionStringLoggable}",
                MSParameterInfo.SqlConnectionStringHistorical.connectionStringLoggable);
            Log.Debug("SQL DTD Database:{ConnectionStringLoggable}",
                MSParameterInfo.SqlConnectionStringDtd.connectionStringLoggable);
            Log.Debug("SQL Installer Database:{ConnectionStringLoggable}",
                MSParameterInfo.SqlConnectionStringInstaller.connectionStringLoggable);
            Log.Debug("SQL Audit Database:{ConnectionStringLoggable}",
                MSParameterInfo.SqlConnectionStringAudit.connectionStringLoggable);
        }

        /// <summary>
        /// Reads every config row once and resolves each key through Fx: the database value first,
        /// then MsAppConfigDefaults, then null if defaultIfAbsent is true, otherwise a fatal log
        /// and InvalidOperationException. Because Convert.ToInt32(null) is 0, a numeric key that
        /// resolves to null becomes 0; for example, tePaIncomingProcessingTasksPerCore with no row
        /// and no default gives 0.
        /// </summary>
        public static async Task LoadMsParameterInfosFromDbAsync(IApplicationConfigService appConfigService)
        {
            Log.Information("Loading application configs from database...");
            var configs = await appConfigService.GetAllConfigsAsync().ConfigureAwait(false);
            string Fx(string key, bool defaultIfAbsent = false)
            {
                // SingleOrDefault throws if the table holds two rows with the same key.
                var argh = configs.SingleOrDefault(x => x.Key == key);
                if (argh != null)
                {
                    return argh.Value;
                }
                else if (MsAppConfigDefaults.Configs.TryGetValue(key, out var value))
                {
                    // A default can itself be null, and it is logged as "NULL" in that case.
                    Log.Warning("Missing config \"{Key}\" in {ApplicationConfigName} table, using default value: {Value}", key, nameof(ApplicationConfig), value ?? "NULL");
                    return value;
                }
                else if (defaultIfAbsent)
                {
                    Log.Debug("Unknown config: {Key}. Null value will be used.", key);
                    return null;
                }
                else
                {
                    Log.Fatal("Unknown config: {Key}", key);
                    throw new InvalidOperationException("Unknown config: " + key);                    
                }

            }
            
            MSParameterInfo.ServerBindUrl = Fx("msServerBindURL");
            MSParameterInfo.WebBasePath = Fx("msWebBasePath");
            // A non-numeric value makes Convert.ToInt32 throw FormatException, which stops the
            // load; the remaining settings are not assigned.
            MSParameterInfo.ProtocolAdapterPort = Convert.ToInt32(Fx("ms_listenTo_pa_port"));
            MSParameterInfo.NotificationServiceUri = Fx("notificationServiceAddress");
            MSParameterInfo.OauthCallBackUrlImplicit = Fx("oauthCallBackUrlImplicit");
            MSParameterInfo.OauthCallBackUrlCode = Fx("oauthCallBackUrlCode");
            MSParameterInfo.OauthServerName = Fx("oauthServerName");
            MSParameterInfo.OauthFinishSuccessRedirect = Fx("oauthSuccessRedirect");
            MSParameterInfo.ProtocolBaseDir = Fx("ProtocolBaseDir");
            MSParameterInfo.SemanticModelBaseDir = Fx("semanticModelsBaseDir");
            MSParameterInfo.SemanticConvertersBaseDir = Fx("semanticConvertersBaseDir");
            MSParameterInfo.SemanticInterpretersBaseDir = Fx("semanticInterpretersBaseDir");
            MSParameterInfo.TranslationsBaseDir = Fx("translationsBaseDir");
            MSParameterInfo.CanvasesBaseDir = Fx("canvasesBaseDir");
            MSParameterInfo.SemanticModelFileExtension = Fx("semanticModelFileExtension");
            MSParameterInfo.CertifiedDevicesFile = Fx("certifiedDevicesFile");
            MSParameterInfo.DeviceImagesDir = Fx("deviceImagesDir");
            MSParameterInfo.DeviceViewsBaseDir = Fx("deviceViewsBaseDir");
            MSParameterInfo.DeviceViewsFileExtension = Fx("deviceViewsFileExtension");
            MSParameterInfo.PropertyRendererDefinitionsBaseDir = Fx("propertyRendererDefinitionsBaseDir");
            MSParameterInfo.PropertyRendererDefinitionsFileExtension = Fx("propertyRendererDefinitionsFileExtension");
            MSParameterInfo.OauthAccessTokenIdentityLifetimeSeconds = Convert.ToInt32(Fx("oAuthAccessTokenIdentityLifetimeSeconds"));
            MSParameterInfo.OauthAccessTokenLifetimeSeconds = Convert.ToInt32(Fx("oAuthTokenLifetimeSeconds"));
            MSParameterInfo.OAuthRefreshTokenMaxPerUser = Convert.ToInt32(Fx("oAuthRefreshTokenMaxPerUser"));

            MSParameterInfo.LicenseCheckTaskHourOfDay = Convert.ToInt32(Fx("licenseCheckTaskHourOfDay"));
            MSParameterInfo.LicenseCheckTaskFrequencyInDays = Convert.ToInt32(Fx("licenseCheckTaskFrequencyInDays"));
            MSParameterInfo.UserFeedbackEmail = Fx("userFeedbackEmail");
            MSParameterInfo.EmailTimeoutSeconds = Convert.ToInt32(Fx("emailTimeoutSeconds"));
            MSParameterInfo.ReportRowLimit = Convert.ToInt32(Fx("reportRowLimit"));

            MSParameterInfo.InactivityTimeoutDuration = Convert.ToInt32(Fx("inactivityTimeoutDuration"));
            MSParameterInfo.PongTimeoutDuration = Convert.ToInt32(Fx("pongTimeoutDuration"));
            // Splits on commas, trims each entry and drops empty ones, so " a, ,b " gives
            // ["a","b"], and a null value gives an empty array.
            MSParameterInfo.CorsAllowedOrigins =
                
                Fx("corsAllowedOrigins")
                    ?.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries) ?? Array.Empty<string>();
            MSParameterInfo.NetworkInventorySearchPaTimeout = Convert.ToInt32(Fx("networkInventorySearchPaTimeout"));
            MSParameterInfo.NetworkInventoryPingTimeoutPerHost = Convert.ToInt32(Fx("networkInventoryPingTimeoutPerHost"));
            MSParameterInfo.NetworkInventoryPingNetworkTimeout = Convert.ToInt32(Fx("networkInventoryPingNetworkTimeout"));
            MSParameterInfo.NetworkInventoryMaxIPsPerPA = Convert.ToInt32(Fx("networkInventoryMaxIPsPerPA"));
            MSParameterInfo.NetworkInventoryParallelPingsPerPA = Convert.ToInt32(Fx("networkInventoryParallelPingsPerPA"));
            MSParameterInfo.DeviceConnectionStatusTaskFrequencyInMinutes = Convert.ToInt32(Fx("deviceConnectionStatusTaskFrequencyInMinutes"));
            MSParameterInfo.EnablePrintingOfPaStatistics = Convert.ToBoolean(Fx("enablePrintingOfPaStatistics"));
            MSParameterInfo.PaStatisticsPrintingInterval = Convert.ToInt32(Fx("paStatisticsPrintingInterval"));

            MSParameterInfo.DratavoXsightTicketAssignee = Fx("dratavoXsightTicketAssignee");
            MSParameterInfo.DratavoXsightTicketMethod = Fx("dratavoXsightTicketMethod");
            MSParameterInfo.DratavoXsightTicketStatus = Fx("dratavoXsightTicketStatus");
            MSParameterInfo.DratavoXsightTicketDeviceIds = Fx("dratavoXsightTicketDeviceIds");

            MSParameterInfo.CertificateAutoRenewalScheduleHourOfDay = Convert.ToInt32(Fx("certificateAutoRenewalScheduleHourOfDay"));
            MSParameterInfo.CertificateAutoRenewalGenerationDayOffset = Convert.ToInt32(Fx("certificateAutoRenewalGenerationDayOffset"));
            MSParameterInfo.CertificateAutoRenewalParallelRenew = Convert.ToInt32(Fx("certificateAutoRenewalParallelRenew"));
            MSParameterInfo.CertificateAutoDeployBatchSize = Convert.ToInt32(Fx("certificateAutoDeployBatchSize"));
            MSParameterInfo.CertificateAutoDeployDelayMs = Convert.ToInt32(Fx("certificateAutoDeployDeployMs"));
            MSParameterInfo.CertificateDeployFileActionTimeoutMin = Convert.ToInt32(Fx("certificateDeployFileActionTimeoutMin"));
            MSParameterInfo.CertificateAutoDeployDaysToRetry = Convert.ToInt32(Fx("certificateAutoDeployDaysToRetry"));
            MSParameterInfo.UserPermissionsCacheTimeSeconds = Convert.ToInt32(Fx("userPermissionsCacheTimeSeconds"));

            MSParameterInfo.TenantId = Fx("tenantId");
            MSParameterInfo.TePaIncomingProcessingTasksPerCore = Convert.ToInt32(Fx("tePaIncomingProcessingTasksPerCore", true));
            MSParameterInfo.FileStoreRootCertificatePeriodicRetryTimeSeconds = Convert.ToInt32(Fx("fileStoreRootCertificatePeriodicRetryTimeSeconds"));
            MSParameterInfo.CloudLinkCertRenewJobFrequencyDays = Convert.ToInt32(Fx("cloudLinkCertRenewJobFrequencyDays"));
            MSParameterInfo.CloudLinkCertRenewDaysBefore = Convert.ToInt32(Fx("cloudLinkCertRenewDaysBefore"));
            MSParameterInfo.CloudLinkBrokerAddr = Fx("cloudLinkBrokerAddr", true);
            MSParameterInfo.MaxDevicesPerDbQuery = Convert.ToInt32(Fx("maxDevicesPerQuery"));
            MSParameterInfo.DeviceAssignmentDeviceThreshold = Convert.ToInt32(Fx("deviceAssignmentDeviceThreshold"));
            MSParameterInfo.FirmwareInterpretMaxBytes = Convert.ToInt32(Fx("firmwareInterpretMaxBytes"));
            MSParameterInfo.PaRemoteUpdateMaxAttempts = Convert.ToInt32(Fx("paRemoteUpdateMaxAttempts"));
            MSParameterInfo.PaRemoteUpdateOverallTimeoutSeconds = Convert.ToInt32(Fx("paRemoteUpdateOverallTimeoutSeconds"));
            MSParameterInfo.ActivityTrackingDbSyncIntervalSeconds =Convert.ToInt32(Fx("activityTrackingDbSyncIntervalSeconds"));
            MSParameterInfo.RuleRepeatsLimit = Convert.ToInt32(Fx("ruleRepeatsLimit"));
            MSParameterInfo.RuleRepeatsQueueSize = Convert.ToInt32(Fx("ruleRepeatsQueueSize"));
            MSParameterInfo.PrintServerListenPort = Convert.ToInt32(Fx("ms_listenTo_ps_port", true));
            MSParameterInfo.GoogleCloudPubSubActionAllowedDeviceTypesCommaSeparated = Fx("googleCloudPubSubActionAllowedDeviceTypes", true);
            MSParameterInfo.ExternalIntegrationLoggerConfigurationsJson =
                Fx("externalIntegrationLoggerConfigurationsJson", true);
            var ldapCacheExpirationMinutes = Fx("ldapUserGroupCacheExpirationMinutes");
            // A null or empty value falls back to 240 minutes; a non-numeric value throws
            // FormatException.
            MSParameterInfo.LdapUserGroupCacheExpirationMinutes = !string.IsNullOrEmpty(ldapCacheExpirationMinutes) ? Convert.ToInt32(ldapCacheExpirationMinutes) : 240;

            // A new GUID is created on every call; ReloadAsync does not call this method, so the
            // id stays the same across reloads.
            MSParameterInfo.SessionId = Guid.NewGuid().ToString();

            // Only a value that parses as a boolean true turns this on; a missing, null or
            // unparseable value such as "yes" gives false.
            MSParameterInfo.UseHttpCertificateFromTrustStore = bool.TryParse(Fx("useHttpCertificateFromTrustStore", true), out var isCertFromTrustStore)
                && isCertFromTrustStore;
            MSParameterInfo.HttpCertificateThumbprint = Fx("httpCertificateThumbprint",true);

            Log.Information("Finished loading configs from database");
        }
    }
}

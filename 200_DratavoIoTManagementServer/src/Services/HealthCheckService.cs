using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Clusterization;
using Dratavo.IoT.Common.Diagnostics;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.HealthCheck;
using Dratavo.IoT.Common.Json;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Common.ProcessingPriorities;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.IoT.ManagementServer.Services.Actions;
using Dratavo.IoT.ManagementServer.Services.ActionScheduling;
using Dratavo.IoT.ManagementServer.Services.ActionWorkflow;
using Dratavo.IoT.ManagementServer.Services.Certificate;
using Dratavo.IoT.ManagementServer.Services.CloudLink;
using Dratavo.IoT.ManagementServer.Services.Communication;
using Dratavo.IoT.ManagementServer.Services.Database;
using Dratavo.IoT.ManagementServer.Services.FileStore;
using Dratavo.IoT.ManagementServer.Services.Installer;
using Dratavo.IoT.ManagementServer.Services.Ldap;
using Dratavo.IoT.ManagementServer.Utilities;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.Settings;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using Dratavo.IoT.TransactionEngine.Communication;
using Dratavo.Utilities.Extensions;
using Action = Dratavo.IoT.ProtocolDefinitions.Models.Actions.Action;
using System.Net.Http;
using Retry = Dratavo.IoT.Common.Retry;
using System.Security.Cryptography.X509Certificates;


namespace Dratavo.IoT.ManagementServer.Services
{
    /// <summary>
    /// Owns the callbacks registered in the constructor and the timer started in Run, and Dispose
    /// releases all three. Every checker writes its result through
    /// AddOrUpdateHealthCheckStateDictionary. Readers get the published view through
    /// GetHealthStatus, which assembles the sub-component list fresh from the dictionary on each
    /// call.
    /// </summary>
    public class HealthCheckService : IHealthCheckService, IDisposable
    {
        /// <summary>
        /// The same string is passed as both of the first two arguments of CreateAction for the
        /// maintenance action sent to each non-primary protocol adapter.
        /// </summary>
        private const string GetProtocolAdapterHealthCheckStateActionId = "GetHealthState";
        /// <summary>
        /// This text is stored as ErrorMessage when the identity, LDAP, SAML, proxy or cloud link
        /// check finds no enabled configuration. The Xsight path builds its own "Disabled
        /// configuration : " prefix instead.
        /// </summary>
        private const string DisabledConfigurationErroText = "Disabled configuration";
        /// <summary>
        /// Used as the LDAP entry's name whenever the LDAP test result carries no name of its own.
        /// </summary>
        private const string LdapDirectoryName = "LDAP Directory";
        /// <summary>
        /// Used as the SAML entry's name whenever the SAML test result carries no name of its own.
        /// </summary>
        private const string IdentityProviderName = "Identity Provider";
        /// <summary>
        /// 120000 ms is two minutes. This is one shared budget for all pending protocol adapter
        /// replies, and it is measured from after the last request has been sent rather than per
        /// request.
        /// </summary>
        private const int ProtocolAdapterGlobalRequestTimeoutInMs = 120000;
        /// <summary>
        /// The retry window for the main database check. Attempts are spaced 2 s apart and the loop
        /// stops once more than 15000 ms have passed, so an instantly failing connection is tried
        /// at roughly 0, 2, 4 and so on up to 16 s, which is about nine attempts.
        /// </summary>
        private const int SqlDatabaseConnectionTimeoutInMs = 15000;
        /// <summary>
        /// Used twice: 300 × 1000 gives the timer interval in milliseconds, and the same 300 s is
        /// the lifetime of each run's cancellation token.
        /// </summary>
        private const int HealthCheckGlobalTimeoutInSeconds = 300; //5-minute timeout
        private ILoggingServiceApiClient LoggingServiceApiClient { get; set; }

        /// <summary>
        /// Replaced with a fresh source at the start of every run, and that source cancels itself
        /// after HealthCheckGlobalTimeoutInSeconds. The run's finally block cancels and disposes
        /// it, so its token only means something while a run is in progress.
        /// </summary>
        private CancellationTokenSource HealthCheckCancellationTokenSource { get; set; } = new();

        /// <summary>
        /// Logger tagged with this class's type as source context.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Only used to deserialize the dictionary of states that a protocol adapter returns. The
        /// diagnostic report logging serializes with the default options instead.
        /// </summary>
        private static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.CreateDefaultOptions();

        /// <summary>
        /// Stores every dependency and registers two callbacks right away, so protocol adapter
        /// replies and cluster-triggered runs can reach this instance before Run is called. The
        /// timer, the overall view and the certificate service only exist after Run.
        /// </summary>
        public HealthCheckService(
            IProtocolAdaptersService protocolAdaptersService,
            IMsDbContextFactory msDbContextFactory,
            ICommunicationService communicationService,
            ISecurityService securityService,
            IHistoricalStateDatabaseService historicalStateDatabaseService,
            IXsightTicketService xsightTicketService,
            IIdentityService identityService,
            IMsUrlService msUrlService,
            IGlobalProxyService globalProxyService,
            IClusterOrchestrationService clusterOrchestrationService,
            IDeviceTypesService deviceTypesService,
            ISettingsDatabaseService settingsDatabaseService,
            IBrowserNotificationService browserNotificationService,
            IFileStoreClient fileStoreClient,
            ILoggingServiceApiClient loggingServiceApiClient,
            IAuditLoggingService auditLoggingService,
            ICloudLinkService cloudLinkService,
            IJwtService jwtService,
            ILdapService ldapService,
            ISAMLService samlLService,
            IActionCreationService actionCreationService,
            IInstallerService installerService, 
            IActionScheduler actionScheduler, 
            IWorkflowSchedulerService workflowSchedulerService)
        {
            ProtocolAdaptersService = protocolAdaptersService;
            MsDbContextFactory = msDbContextFactory;
            CommunicationService = communicationService;
            SecurityService = securityService;
            HistoricalStateDatabaseService = historicalStateDatabaseService;
            XsightTicketService = xsightTicketService;
            IdentityService = identityService;
            GlobalProxyService = globalProxyService;
            MsUrlService = msUrlService;
            ClusterOrchestrationService = clusterOrchestrationService;
            DeviceTypesService = deviceTypesService;
            SettingsDatabaseService = settingsDatabaseService;
            BrowserNotificationService = browserNotificationService;
            FileStoreClient = fileStoreClient;
            LoggingServiceApiClient = loggingServiceApiClient;
            AuditLoggingService = auditLoggingService;
            CloudLinkService = cloudLinkService;
            JwtService = jwtService;
            LdapService = ldapService;
            SamlLService = samlLService;
            ActionCreationService = actionCreationService;
            InstallerService = installerService;
            ActionScheduler = actionScheduler;
            WorkflowSchedulerService = workflowSchedulerService;
            // Every protocol adapter health reply is routed to
            // UpdateProtocolAdapterHealthCheckState. That method accepts only replies whose
            // (internal id, request id) pair is still pending.
            CommunicationService.RegisterProtocolAdapterHealthCheckStateEventListener(UpdateProtocolAdapterHealthCheckState);
            // Gives cluster orchestration a way to start a background run and to read the current
            // view. Dispose unregisters the same two delegates.
            ClusterOrchestrationService.RegisterHealthCheckHandlers(RunHealthCheckAtBackground, GetHealthStatus);
        }

        /// <summary>
        /// Must be called once before any run. The certificate service arrives here rather than
        /// through the constructor. The starting certificate list holds four groups: the management
        /// server's HTTPS certificate (only if the selector returns one), the protocol certificates
        /// from CommunicationService, the cluster certificates, and the JWT signing certificate.
        /// </summary>
        public void Run(ICertificateService certificateDatabaseService)
        {
            CertificateService = certificateDatabaseService;
            // This host name becomes part of the ComponentId of every database entry, for example
            // "Database-<host>".
            MsHostAddress = ClusterOrchestrationService.InstanceHostName;
            var protocolCerts = CommunicationService.GetCertificateList();
            // Must be set before X509CertToHttpCertData is called just below, because that method
            // copies msPort into the certificate's port field.
            msPort = Common.URIHelper.GetPortFromServerBindUrl(MSParameterInfo.ServerBindUrl);
            var clusterManagementServerCerts = ClusterOrchestrationService.GetCertificateList();

            var httpCertList = new List<CertificateData>();
            // Called with null arguments to get the HTTPS certificate currently being served. A
            // null result just leaves it out of the list.
            var msHttpsHeathStateCert = CertificateService.RunTimeHttpsCertificateSelector(null, null);
            if (msHttpsHeathStateCert != null)
            {
                httpCertList.Add(X509CertToHttpCertData(msHttpsHeathStateCert));
            }

            httpCertList.AddRange(protocolCerts);
            httpCertList.AddRange(clusterManagementServerCerts);
            httpCertList.Add(JwtService.GetSigningCertData());

            // The first overall view reports Status true and has no sub-components. The dictionary
            // only fills once the first run completes.
            OverallHealthStatus = new HealthStatusInternalView
            {
                Name = "Overall System Status",
                ComponentType = ComponentType.ManagementServer,
                ComponentId = MSParameterInfo.ComponentId,
                Address = MsHostAddress,
                Status = true,
                CertificateList = httpCertList,
                MemoryUsageInMb = HealthCheckState.GetMemoryUsageInMb(),
            };

            // AutoReset is false, so the timer fires once. RunHealthCheckInternalAsync stops it at
            // the start and starts it again in its finally block, so the next automatic run comes
            // 300 s after the previous run finished, not 300 s after it started.
            autoRunTimer = new System.Timers.Timer(HealthCheckGlobalTimeoutInSeconds * 1000) {AutoReset = false};
            autoRunTimer.Elapsed += RunHealthCheckTimerEvent;
            autoRunTimer.Start();
        }

        /// <summary>
        /// Detaches both constructor registrations and stops the timer. The timer is null-checked
        /// because Run may never have been called. Once it is set to null, a run still in flight
        /// will reach autoRunTimer.Start with no timer.
        /// </summary>
        public void Dispose()
        {
            CommunicationService.UnRegisterProtocolAdapterHealthCheckStateEventListener(UpdateProtocolAdapterHealthCheckState);
            ClusterOrchestrationService.UnRegisterHealthCheckHandlers(RunHealthCheckAtBackground, GetHealthStatus);
            autoRunTimer?.Stop();
            autoRunTimer?.Dispose();
            autoRunTimer = null;
        }

        private System.Timers.Timer autoRunTimer;
        /// <summary>
        /// Volatile, so GetCurrentHealthCheckRunStatus and GetHealthStatus on other threads see the
        /// latest value written by the run.
        /// </summary>
        private volatile HealthCheckRunStatus currentlyRunningStatus;
        /// <summary>
        /// One slot. TryStartHealthCheckInternal takes it without waiting, and only the outer
        /// finally of RunHealthCheckInternalAsync releases it, so the two must always be paired.
        /// </summary>
        private readonly SemaphoreSlim HealthCheckSemaphore = new(1, 1);
        /// <summary>
        /// Guards every read and write of OverallHealthStatus across the timer thread, the run and
        /// external callers.
        /// </summary>
        private object healthStatusViewLocker = new object();
        /// <summary>
        /// Keys are chosen by each writer: most use the ComponentId, while the main database, the
        /// logging service and the file store fallback use the component type name. Entries persist
        /// across runs. Only protocol adapter, MQTT server and file store entries are ever removed.
        /// </summary>
        private ConcurrentDictionary<string, HealthCheckState> HealthCheckStatuses { get; } = new();
        /// <summary>
        /// One entry per reply still awaited. It is added just before the request is sent and
        /// removed by the reply listener or by the timeout sweep, whichever comes first.
        /// </summary>
        private ConcurrentDictionary<(string, uint), ProtocolAdapter> ActiveProtocolAdapterHealthCheckRequests { get; } = new();

        /// <summary>
        /// Null until Run stores it. Both certificate methods depend on it.
        /// </summary>
        private ICertificateService CertificateService { get; set; }
        private IProtocolAdaptersService ProtocolAdaptersService { get; }
        private IMsDbContextFactory MsDbContextFactory { get; }
        private ICommunicationService CommunicationService { get; }
        private ISecurityService SecurityService { get; }
        private IHistoricalStateDatabaseService HistoricalStateDatabaseService { get; }
        private IDeviceTypesService DeviceTypesService { get; }
        private IXsightTicketService XsightTicketService { get; }
        private IIdentityService IdentityService { get; }
        private IGlobalProxyService GlobalProxyService { get; }
        private IClusterOrchestrationService ClusterOrchestrationService { get; }
        private ISettingsDatabaseService SettingsDatabaseService { get; }
        private IBrowserNotificationService BrowserNotificationService { get; }
        private IAuditLoggingService AuditLoggingService { get; }
        private ICloudLinkService CloudLinkService { get; }
        private IJwtService JwtService { get; }
        private ILdapService LdapService { get; }
        private ISAMLService SamlLService { get; }
        private IActionCreationService ActionCreationService { get; }
        private IActionScheduler ActionScheduler { get; }
        /// <summary>
        /// Port parsed from ServerBindUrl in Run and stamped onto the management server HTTPS
        /// certificate data.
        /// </summary>
        private int msPort;
        private string MsHostAddress { get; set; }
        /// <summary>
        /// Mutated only under healthStatusViewLocker. Callers receive a Clone of it from
        /// GetHealthStatus, and it is the object handed to SaveHealthStateAsync.
        /// </summary>
        private HealthStatusInternalView OverallHealthStatus { get; set; }
        private IMsUrlService MsUrlService { get; }
        private IFileStoreClient FileStoreClient { get; }
        private IInstallerService InstallerService { get; }
        private IWorkflowSchedulerService WorkflowSchedulerService { get; }

        /// <summary>
        /// Lock-free read of the volatile field. It reports Running from the moment
        /// TryStartHealthCheckInternal succeeds.
        /// </summary>
        public HealthCheckRunStatus GetCurrentHealthCheckRunStatus()
        {
            return currentlyRunningStatus;
        }

        /// <summary>
        /// Builds a caller-facing view. The top-level fields come from the stored view, while the
        /// sub-component list is rebuilt from the live dictionary, so a read during a run can mix
        /// previous and new results, with CheckingInProgress set on entries not yet refreshed.
        /// </summary>
        public HealthStatusInternalView GetHealthStatus()
        {
            lock (healthStatusViewLocker)
            {
                HealthStatusInternalView healthStatusCopy = OverallHealthStatus.Clone();
                // Uses the volatile field rather than the stored view's RunningStatus, because the
                // stored view only gets the new status in the run's finally block.
                healthStatusCopy.RunningStatus = currentlyRunningStatus;
                var subComponentHealthStates = OrderAndFilterSubComponentHealthStates(HealthCheckStatuses.Values);
                // Protocol adapter version, state and update status are refreshed on every read,
                // not just at the end of a run.
                UpdatePaVersionAndStateInfo(subComponentHealthStates);
                healthStatusCopy.SubComponentHealthStates = subComponentHealthStates;
                return healthStatusCopy;
            }
        }

        /// <summary>
        /// Fire-and-forget entry point used by the timer and by cluster orchestration. It does
        /// nothing, apart from a log line, if a run already holds the semaphore.
        /// </summary>
        public void RunHealthCheckAtBackground()
        {
            if (TryStartHealthCheckInternal())
            {
                // The semaphore is taken on the calling thread before Task.Run, so a second caller
                // arriving before the task starts already sees the run as busy. The returned task
                // is discarded.
                _ = Task.Run(async () => await RunHealthCheckInternalAsync().ConfigureAwait(false));
            }
        }

        /// <summary>
        /// Awaits a full run. If another run holds the semaphore, it returns at once without
        /// waiting for that run to finish.
        /// </summary>
        public async Task RunHealthCheckAsync()
        {
            if (TryStartHealthCheckInternal())
            {
                await RunHealthCheckInternalAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Non-blocking gate. On success it stamps LastStartTime under the lock and sets Running
        /// before the run body starts. The caller must then call RunHealthCheckInternalAsync, since
        /// only that method releases the semaphore.
        /// </summary>
        private bool TryStartHealthCheckInternal()
        {
            if (!HealthCheckSemaphore.Wait(0))
            {
                Log.Information("System health check was attempted to be started, but is currently in progress");
                return false;
            }

            lock (healthStatusViewLocker)
            {
                OverallHealthStatus.LastStartTime = DateTime.UtcNow;
            }

            currentlyRunningStatus = HealthCheckRunStatus.Running;

            return true;
        }

        /// <summary>
        /// Outer try/finally guarantees the semaphore is released. The inner try/catch/finally
        /// turns any outcome into a Success or Failed status, then publishes the view, saves it and
        /// restarts the timer, even after the early return for a dead main database.
        /// </summary>
        private async Task RunHealthCheckInternalAsync()
        {
            try
            {
                // Runs before the database context exists and before the timer is stopped. It only
                // does work when Debug logging is on.
                await GetDiagnosticReportsIfRequiredAsync();

                // This context is used only by UpdateIsActiveCertificateStatusAsync at the end.
                // The parallel checkers each open their own context, so none of them shares this
                // one.
                using var context = MsDbContextFactory.CreateNewApplicationDbContext();
                try
                {
                    // Stopped so the timer cannot fire during the run. Even if it did,
                    // TryStartHealthCheckInternal would reject it while the semaphore is held.
                    autoRunTimer.Stop();

                    Log.Debug("Starting system health check...");
                    
                    currentlyRunningStatus = HealthCheckRunStatus.Running;
                    lock (healthStatusViewLocker)
                    {
                        OverallHealthStatus.MemoryUsageInMb = HealthCheckState.GetMemoryUsageInMb();
                    }
                    // Cancels itself 300 s after the run starts. The protocol adapter wait loop
                    // and the main database retry loop poll it, and the logging service call
                    // receives its token.
                    HealthCheckCancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(HealthCheckGlobalTimeoutInSeconds));

                    // Marks every existing entry as in progress. Checkers replace entries with new
                    // objects, so refreshed entries lose the flag, and the finally block clears it
                    // on whatever remains.
                    HealthCheckStatuses.DoForEach(kvp => { kvp.Value.CheckingInProgress = true; });

                    // The main database is a gate for the whole run. If it fails, no other check
                    // runs, and the run is published as Failed with the previous results still in
                    // the dictionary.
                    if (!await UpdateSqlMainDatabaseHealthCheckState().ConfigureAwait(false))
                    {
                        Log.Error("Failed to connect to database during system health check after {I} milliseconds of trying, aborting...", SqlDatabaseConnectionTimeoutInMs);

                        currentlyRunningStatus = HealthCheckRunStatus.Failed;
                        return;
                    }

                    // These four run one after another. Each one records its own failure in the
                    // dictionary instead of throwing, so a broken secondary database does not stop
                    // the run.
                    await UpdateSqlDeviceHistoryDatabaseHealthCheckStateAsync();
                    await UpdateSqlDtdDatabaseHealthCheckStateAsync();
                    await UpdateSqlInstallerDatabaseHealthCheckStateAsync();
                    await UpdateSqlAuditHistoryDatabaseHealthCheckStateAsync();

                    // The nine checks run concurrently and each writes its own key. WhenAll lets
                    // them all complete, but any exception one of them lets escape is rethrown
                    // into the catch below and the run is marked Failed.
                    await Task.WhenAll(new List<Task> { UpdateSettingsValidityAsync(),
                        UpdateSystemServiceHealthCheckStatesAsync(),
                        UpdateAllProtocolAdapterHealthCheckStatesAsync(),
                        UpdateGlobalProxyServiceHealthCheckStateAsync(),
                        UpdateXsightHealthCheckStateAsync(),
                        UpdateIdentityHealthCheckStateAsync(),
                        UpdateCloudLinkHealthCheckStateAsync(),
                        UpdateLdapHealthCheckStateAsync(),
                        UpdateSamlHealthCheckStateAsync()
                    }).ConfigureAwait(false);

                    // Runs last because it reads the CertificateList of every entry written above,
                    // such as LDAP and SAML root certificates and the file store certificates.
                    await UpdateIsActiveCertificateStatusAsync(context).ConfigureAwait(false);

                    Log.Information("Finished system health check");

                    currentlyRunningStatus = HealthCheckRunStatus.Success;
                }
                catch (Exception e)
                {
                    Log.Error(e, "Exception occurred when running system health check: {EMessage}", e.Message);

                    currentlyRunningStatus = HealthCheckRunStatus.Failed;
                }
                finally
                {
                    // Cancelling first ends any wait still observing this run's token. After
                    // Dispose the field still points at the disposed source until the next run
                    // replaces it.
                    HealthCheckCancellationTokenSource.Cancel();
                    HealthCheckCancellationTokenSource.Dispose();

                    // Publishes atomically for GetHealthStatus readers. Timestamp and
                    // LastCompletionTime get the same instant, in-progress flags are cleared, and
                    // the ordered sub-component list replaces the old one.
                    lock (healthStatusViewLocker)
                    {
                        DateTime now = DateTime.UtcNow;
                        OverallHealthStatus.RunningStatus = currentlyRunningStatus;
                        OverallHealthStatus.Timestamp = now;
                        OverallHealthStatus.LastCompletionTime = now;
                        HealthCheckStatuses?.DoForEach(kvp => kvp.Value.CheckingInProgress = false);

                        var subComponentHealthStates = OrderAndFilterSubComponentHealthStates(HealthCheckStatuses.Values);
                        UpdatePaVersionAndStateInfo(subComponentHealthStates);
                        OverallHealthStatus.SubComponentHealthStates = subComponentHealthStates;
                    }

                    // Saved outside the lock. A failure is only logged, so the timer is still
                    // restarted on the next line.
                    await SaveHealthStateAsync().ConfigureAwait(false);
                    autoRunTimer.Start();
                }
            }
            finally
            {
                HealthCheckSemaphore.Release();
            }
        }

        /// <summary>
        /// Called from outside to push new management server certificate details. Only the first
        /// certificate entry with a matching Protocol is updated, and a missing entry is not added.
        /// For SQTP only, the entry whose Protocol is the enum default also receives the root
        /// thumbprint and expiry.
        /// </summary>
        public void UpdateCertificateStatusForMS(string rootCertificateThumbprint, DateTimeOffset rootCertificateExpiryDate, string msCertificateThumbprint, DateTimeOffset msCertificateExpiryDate, Protocol protocol)
        {
            lock (healthStatusViewLocker)
            {
                var certificateList = OverallHealthStatus.CertificateList;
                var certData = certificateList.FirstOrDefault(x => x.Protocol == protocol);
                if (certData != null)
                {
                    certData.Thumbprint = msCertificateThumbprint;
                    certData.ExpiryDate = msCertificateExpiryDate;
                }

                if (protocol == Protocol.SQTP)
                {
                    var rootCertData = certificateList.FirstOrDefault(x => x.Protocol == default(Protocol));
                    if (rootCertData != null)
                    {
                        rootCertData.Thumbprint = rootCertificateThumbprint;
                        rootCertData.ExpiryDate = rootCertificateExpiryDate;
                    }
                }

                OverallHealthStatus.CertificateList = certificateList;
            }
        }

        /// <summary>
        /// Only does anything when Debug is enabled. Each report is fetched in its own try, so a
        /// failure in one scheduler neither hides the other report nor affects the run.
        /// </summary>
        private async Task GetDiagnosticReportsIfRequiredAsync()
        {
            if (Log.IsEnabled(Serilog.Events.LogEventLevel.Debug))
            {
                try
                {
                    var actionSchedulerReport = await ActionScheduler.GetDiagnosticReportAsync();
                    // Serialized with the default JsonSerializer settings, not the class's
                    // JsonSerializerOptions.
                    var serializedActionSchedulerReport = JsonSerializer.Serialize(actionSchedulerReport);

                    Log.Debug("Action Scheduler diagnostic report: {report}", serializedActionSchedulerReport);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to get diagnostic info about Action Scheduler");
                }

                try
                {
                    var workflowSchedulerReport = WorkflowSchedulerService.GetDiagnosticReport();
                    var serializedWorkflowSchedulerReport = JsonSerializer.Serialize(workflowSchedulerReport);

                    Log.Debug("Workflow Scheduler diagnostic report: {report}", serializedWorkflowSchedulerReport);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to get diagnostic info about Workflow Scheduler Service");
                }
            }
        }

        /// <summary>
        /// Merges by the (Protocol, CertificateType) pair. A match gets its thumbprint and expiry
        /// overwritten in place, and a pair not yet present is appended. Nothing is ever removed.
        /// For example, a list holding (TLS, HTTPS) updated with (TLS, HTTPS) and a new pair ends
        /// with two entries.
        /// </summary>
        private void UpdateCertificateStatusForOveralHealthState(IEnumerable<CertificateData> newCertList )
        {
            lock (healthStatusViewLocker)
            {
                var certificateList = OverallHealthStatus.CertificateList;
                foreach (var newCert in newCertList)
                {
                    var certData = certificateList.FirstOrDefault(c => c.Protocol == newCert.Protocol && 
                        c.CertificateType == newCert.CertificateType);

                    if (certData != null)
                    {
                        certData.Thumbprint = newCert.Thumbprint;
                        certData.ExpiryDate = newCert.ExpiryDate;
                    }
                    else
                    {
                        certificateList.Add(newCert);
                    }
                }

                OverallHealthStatus.CertificateList = certificateList;
            }
        }

        /// <summary>
        /// Collects a (thumbprint, component type) pair for each certificate held by any dictionary
        /// entry, adds the management server's HTTPS certificate, and passes them all to
        /// UpdateIsActiveForAllConnectedCertificatesAsync. It then merges the cluster, HTTPS and
        /// JWT certificates into the overall view.
        /// </summary>
        private async Task UpdateIsActiveCertificateStatusAsync(ApplicationDbContext context)
        {
            Log.Information("IsActive status update starting for all certificates in health check");
            var certIdentifierList = HealthCheckStatuses.SelectMany(kvp =>
                {
                    var (key, state) = kvp;
                    var certificateDataCollection = state.CertificateList;
                    // Entries without certificates contribute nothing, rather than a null that
                    // would break SelectMany.
                    if (certificateDataCollection is null || certificateDataCollection.Count == 0)
                    {
                        return new List<(string, ComponentType?)>();
                    }

                    // The dictionary key, not the entry's ComponentType, decides the type. A key
                    // such as "LDAP" parses to ComponentType.LDAP, while a key such as
                    // "Database-node1" fails and yields null.
                    _ = Enum.TryParse(typeof(ComponentType), key, out object componentType);
                    var certComponentType = componentType != null ? (ComponentType)componentType : (ComponentType?)null;

                    return certificateDataCollection
                        .Where(x => x != null && (x.CertificateType != default(CertificateType) || certComponentType == ComponentType.FileStore))
                        .Select(x => (x.Thumbprint, certComponentType));
                }).ToList();

            var msHttpCert = CertificateService.RunTimeHttpsCertificateSelector(null, null);
            // The HTTPS certificate selected at this moment is reported as owned by the management
            // server.
            certIdentifierList.Add((msHttpCert.Thumbprint, ComponentType.ManagementServer));

            await CertificateService.UpdateIsActiveForAllConnectedCertificatesAsync(context, certIdentifierList, true);

            // Only cluster, HTTPS and JWT certificates are merged here. Protocol certificates
            // enter the overall list in Run and are changed afterwards only through
            // UpdateCertificateStatusForMS.
            var certificateList = new List<CertificateData>();
            certificateList.AddRange(ClusterOrchestrationService.GetCertificateList());
            certificateList.Add(X509CertToHttpCertData(msHttpCert));
            certificateList.Add(JwtService.GetSigningCertData());
            UpdateCertificateStatusForOveralHealthState(certificateList);
        }

        /// <summary>
        /// Runs inside the parallel batch with its own context. GetAllSettings fills the error list
        /// as a side effect, and the length of that list decides the status, for example 3 errors
        /// give "3 invalid settings" and 1 gives "1 invalid setting". Each run that finds errors
        /// also sends the browser notification again.
        /// </summary>
        private async Task UpdateSettingsValidityAsync()
        {
            using var context = MsDbContextFactory.CreateNewApplicationDbContext();
            var healthCheckState = new HealthCheckState()
            {
                ComponentId = $"{ComponentType.Settings}",
                ComponentType = ComponentType.Settings,
                Name = "Management Server Settings"
            };

            // The timestamp is taken before the settings are read, so it marks when the check
            // began.
            healthCheckState.Timestamp = DateTime.UtcNow;
            try
            {
                var settingRetrievalErrors = new List<SettingRetrievalError>();
                SettingsDatabaseService.GetAllSettings(context, settingRetrievalErrors);
                if (settingRetrievalErrors.Any())
                {
                    healthCheckState.Status = false;
                    healthCheckState.ErrorMessage = $"{settingRetrievalErrors.Count} invalid setting{(settingRetrievalErrors.Count > 1 ? "s" : "")}";
                    var logSb = new StringBuilder("Invalid setting(s) found:\n");
                    foreach (SettingRetrievalError settingRetrievalError in settingRetrievalErrors)
                    {
                        logSb.AppendLine($"{settingRetrievalError.Name}: {settingRetrievalError.ErrorCode}  {settingRetrievalError.Parameter}");
                    }
                    BrowserNotificationService.SendSettingsCorruptedNotifcation(settingRetrievalErrors);
                    Log.Error(logSb.ToString());
                }
                else
                {
                    healthCheckState.Status = true;
                }

            }
            catch (Exception e)
            {
                // An exception leaves Status false with no ErrorMessage, unlike the
                // invalid-settings path.
                Log.Error(e, "Exception when checking Management Server Settings validity");
                healthCheckState.Status = false;
            }

            // Keyed by the ComponentId "Settings", so each run replaces the previous settings
            // entry.
            AddOrUpdateHealthCheckStateDictionary(healthCheckState.ComponentId, healthCheckState);
        }

        /// <summary>
        /// Runs on a timer thread and goes through the same semaphore gate as every other trigger.
        /// </summary>
        private void RunHealthCheckTimerEvent(object source, ElapsedEventArgs e)
        {
            RunHealthCheckAtBackground();
        }
        #region HealthCheckHelper

        /// <summary>
        /// The file store URL is the base URL with "cm/api" appended, and the logging service
        /// address comes from startup parameters. The two are probed in parallel, and either may be
        /// empty.
        /// </summary>
        private async Task UpdateSystemServiceHealthCheckStatesAsync()
        {
            var fileStoreURL = MsUrlService.GetFileStoreBaseUrl("cm/api");
            var loggingServiceURL = MSParameterInfo.LoggingServiceAddress;

            await Task.WhenAll(new List<Task>
            {
                GetAndUpdateServiceHealthCheckStateWithHttpClient(fileStoreURL, ComponentType.FileStore),
                GetAndUpdateServiceHealthCheckStateWithHttpClient(loggingServiceURL, ComponentType.LoggingService)
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// On success, the delegate for this component type has already written its entries. On
        /// failure, every existing entry of this type is marked failed in place, or a single
        /// fallback entry is created if there is none. Three attempts, 1 s apart, are requested
        /// from Retry.DoAsync.
        /// </summary>
        private async Task GetAndUpdateServiceHealthCheckStateWithHttpClient(string serviceUri, ComponentType componentType)
        {
            string errorMessage;
            const int maxRetry = 3;

            var isServiceUriAvailable = !string.IsNullOrEmpty(serviceUri);
            var hostAddress = isServiceUriAvailable ? new Uri(new Uri(serviceUri).AbsoluteUri).Host : null;

            if (isServiceUriAvailable)
            {
                try
                {
                    Log.Debug("Sending health check request to {HostAddress} for component type {S}", hostAddress, componentType.ToString());

                    // Only FileStore selects the file store delegate. Every other component type
                    // goes to the logging service delegate.
                    await Retry.DoAsync(
                        componentType == ComponentType.FileStore
                            ? GetAndUpdateFileStoreServiceHealthCheckAsync
                            : GetAndUpdateLoggingServiceHealthCheckAsync,
                        TimeSpan.FromSeconds(1),
                        maxRetry);

                    // The delegate writes its own entries, so success returns without touching the
                    // fallback path below.
                    Log.Debug("HealthCheck for: {ComponentType} on host: {ServiceUri} was successful", componentType, serviceUri);

                    return;
                }
                catch (JsonException e)
                {
                    errorMessage = "Failed to deserialize response payload: " + e.Message;
                }
                catch (AggregateException e)
                {
                    Log.Error(e, "Failed to connect to service after {I} Attempts: ", maxRetry);
                    // The message comes from the last inner exception, while the whole aggregate
                    // is logged.
                    var innerException = e.InnerExceptions.Last();
                    errorMessage = "Failed to connect to service: " + innerException.Message;
                }
                catch (Exception e)
                {
                    errorMessage = "Failed to connect to service: " + e.Message;
                }
            }
            else
            {
                // An empty URL means no request is made, and the entry records that the service is
                // missing rather than failing.
                errorMessage = "Service is not installed or not initialized";
            }

            // Lazy query over live dictionary values. The matched objects are modified in place
            // below, so their keys stay the same.
            var previousState = HealthCheckStatuses.Values.Where(state => state.ComponentType == componentType);

            if (!previousState.IsNullOrEmpty())
            {
                previousState.DoForEach(previousState =>
                {
                    previousState.Status = false;
                    previousState.ErrorMessage = errorMessage;
                    previousState.Timestamp = DateTimeOffset.UtcNow;
                    previousState.CheckingInProgress = false;
                });
            }
            else
            {
                // The fallback ComponentId is the type name plus the host when a URL exists, for
                // example "LoggingService-node1", but the dictionary key is the type name alone.
                var key = componentType.ToString();
                if (isServiceUriAvailable)
                {
                    key += $"-{hostAddress}";
                }

                var result = new HealthCheckState
                {
                    ComponentId = key,
                    ComponentType = componentType,
                    Name = componentType.ToString(),
                    Address = hostAddress,
                    Status = false,
                    ErrorMessage = errorMessage
                };
                AddOrUpdateHealthCheckStateDictionary(result.ComponentType.ToString(), result);
            }
        }

        /// <summary>
        /// An empty result is turned into an exception so that Retry.DoAsync tries again. On
        /// success the fallback entry keyed "FileStore" is dropped, and each returned state is
        /// stored under its own ComponentId, so one file store can produce several entries.
        /// </summary>
        private async Task GetAndUpdateFileStoreServiceHealthCheckAsync()
        {
            var (fileStoreHealthCheckStates, errorMessage) = await FileStoreClient.GetHealthCheckStateAsync();

            if (!fileStoreHealthCheckStates.Any())
            {
                throw new Exception(errorMessage);
            }

            RemoveFromHealthCheckStateDictionary(ComponentType.FileStore.ToString());
            foreach (var healthCheckState in fileStoreHealthCheckStates)
            {
                AddOrUpdateHealthCheckStateDictionary(healthCheckState.ComponentId, healthCheckState);
            }
        }

        /// <summary>
        /// A null state is turned into an exception so that it is retried. A returned state is
        /// keyed by its component type name, so every success replaces the previous logging service
        /// entry.
        /// </summary>
        private async Task GetAndUpdateLoggingServiceHealthCheckAsync()
        {
            var (loggingHealthCheckState, errorMessage) = await LoggingServiceApiClient
                .GetHealthCheckStateAsync(HealthCheckCancellationTokenSource.Token).ConfigureAwait(false);

            if (loggingHealthCheckState == null)
            {
                throw new Exception(errorMessage);
            }

            AddOrUpdateHealthCheckStateDictionary(loggingHealthCheckState.ComponentType.ToString(), loggingHealthCheckState);
        }

        /// <summary>
        /// Loads protocol adapters from the database, bypassing the cache. In standby mode it keeps
        /// only those connected to this node or that are clusters. It prunes stale entries,
        /// synthesizes healthy entries for primaries, sends a request to every other adapter, then
        /// waits until replies or the timeout empty the pending map.
        /// </summary>
        private async Task UpdateAllProtocolAdapterHealthCheckStatesAsync()
        {
            using ApplicationDbContext context = MsDbContextFactory.CreateNewApplicationDbContext();
            var protocolAdapters = ProtocolAdaptersService.GetProtocolAdaptersIgnoreCache(context);
            if (ClusterOrchestrationService.IsStandbyMode)
            {
                var nativeConnectedPa = await ClusterOrchestrationService.ConnectedProtocolAdaptersAsync().ConfigureAwait(false);
                var standByModeConnectedPasIds = nativeConnectedPa.Select(x => x.ConnectedPaComponentId);
                // A protocol adapter survives the standby filter if its InternalId appears among
                // this node's ConnectedPaComponentId values or if IsCluster returns true.
                protocolAdapters = protocolAdapters.Where(x => standByModeConnectedPasIds.Contains(x.InternalId) || x.IsCluster()).ToList();
            }

            // Pruning happens before requests go out, so entries for deleted adapters do not
            // linger beside fresh results.
            RemoveDeletedProtocolAdaptersIfAny(protocolAdapters);
            // MQTT server entries are only recreated from protocol adapter replies, so clearing
            // them first removes servers that no longer report.
            RemoveAllMqttServerInstances();

            foreach (var protocolAdapter in protocolAdapters)
            {
                // Primaries get no request and no pending entry, so they never count toward the
                // wait below.
                if (protocolAdapter.ClusterRole == ProtocolAdapterClusterRole.Primary)
                {
                    var healthCheckState = new HealthCheckState()
                    {
                        ComponentId = protocolAdapter.InternalId,
                        ComponentType = protocolAdapter.ComponentType,
                        Name = protocolAdapter.Name,
                        Address = protocolAdapter.Address,
                        Timestamp = DateTime.UtcNow,
                        ClusterRole = ProtocolAdapterClusterRole.Primary,
                        ClusterProtocolAdapterId = protocolAdapter.Id,
                        Status = true,    // Primary PAs do not have a health check response,
                    };
                    AddOrUpdateHealthCheckStateDictionary(protocolAdapter.InternalId, healthCheckState);
                    continue;
                }

                // Requests are sent one at a time. Each is registered as pending before it is
                // sent.
                await SendProtocolAdapterHealthCheckStateActionAsync(protocolAdapter);
            }

            // Wait until all requests are either serviced or have timed out.

            var sw = new Stopwatch();
            sw.Start();

            // Replies arriving through UpdateProtocolAdapterHealthCheckState remove keys from this
            // map, so the loop ends naturally once every adapter has answered.
            while (!ActiveProtocolAdapterHealthCheckRequests.IsEmpty)
            {
                // Time-out a protocol adapter health check request if it is taking too long to complete processing it.

                if (sw.ElapsedMilliseconds > ProtocolAdapterGlobalRequestTimeoutInMs || HealthCheckCancellationTokenSource.IsCancellationRequested)
                {
                    try
                    {
                        // Works from a snapshot of the keys. If a reply removes a key between the
                        // snapshot and TryRemove, that adapter is skipped because the reply has
                        // already written its entry.
                        var timedOutProtocolAdapterHealthCheckRequestKeys = ActiveProtocolAdapterHealthCheckRequests.Keys.ToList();
                        foreach (var key in timedOutProtocolAdapterHealthCheckRequestKeys)
                        {
                            if (!ActiveProtocolAdapterHealthCheckRequests.TryRemove(key, out var protocolAdapter))
                            {
                                continue;
                            }

                            var componentType = protocolAdapter.ComponentType;
                            // A timed-out entry keeps the default Status and gets no Timestamp,
                            // only the timeout message.
                            var healthCheckState = new HealthCheckState
                            {
                                ComponentId = protocolAdapter.InternalId,
                                ComponentType = componentType,
                                Name = protocolAdapter.Name,
                                Address = protocolAdapter.Address,
                                ClusterRole = protocolAdapter.ClusterRole,
                                ClusterProtocolAdapterId = protocolAdapter.ClusterProtocolAdapterId,
                                ErrorMessage = "Failed to retrieve health check state from protocol adapter: request timed out",
                            };
                            AddOrUpdateHealthCheckStateDictionary(protocolAdapter.InternalId, healthCheckState);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Exception occurred when attempting to create protocol adapter health check state after global timeout: {EMessage}", e.Message);
                    }
                    finally
                    {
                        // Cleared in finally so the loop always exits, even if building an entry
                        // threw. A reply arriving after this finds no pending key and is dropped
                        // with a warning.
                        ActiveProtocolAdapterHealthCheckRequests.Clear();
                    }
                }
                else
                {
                    // Polls every 2 s. The delay ignores the cancellation token, so the timeout is
                    // noticed up to 2 s late.
                    await Task.Delay(2000);
                }
            }
        }

        /// <summary>
        /// Removes entries only when the dictionary holds more protocol adapter entries than
        /// adapters were loaded. For example, loaded {A, B} against stored {A, B, C} gives 2 &lt;
        /// 3, so C is removed. Protocol adapter entries are keyed by their ComponentId, so removing
        /// by id hits the right key.
        /// </summary>
        private void RemoveDeletedProtocolAdaptersIfAny(IEnumerable<ProtocolAdapter> protocolAdapters)
        {
            var existingInternalIds = protocolAdapters.Select(x => x.InternalId).ToList();
            var paComponentIdsInHealthCheckDictionary = HealthCheckStatuses.Where(x => IsProtocolAdapter(x.Value.ComponentType)).Select(x => x.Value.ComponentId).ToList();
            if (existingInternalIds.Count < paComponentIdsInHealthCheckDictionary.Count)
            {
                var obsoleteComponentIds = paComponentIdsInHealthCheckDictionary.Except(existingInternalIds).ToList();
                foreach (var id in obsoleteComponentIds)
                {
                    RemoveFromHealthCheckStateDictionary(id);
                }
            }
        }

        /// <summary>
        /// Drops every MQTT server entry by its dictionary key before new replies arrive.
        /// </summary>
        private void RemoveAllMqttServerInstances()
        {
            var mqttServerStatesInHealthCheckDictionary = HealthCheckStatuses.Where(s =>
                s.Value.ComponentType == ComponentType.MqttServer).ToList();
            foreach (var state in mqttServerStatesInHealthCheckDictionary)
            {
                RemoveFromHealthCheckStateDictionary(state.Key);
            }
        }

        /// <summary>
        /// Builds a maintenance-priority action with a fresh request id and records the (internal
        /// id, request id) pair before sending. Registering first means a very fast reply still
        /// finds its pending entry.
        /// </summary>
        private async Task SendProtocolAdapterHealthCheckStateActionAsync(ProtocolAdapter protocolAdapter)
        {
            var originalAction = ActionCreationService.CreateAction(GetProtocolAdapterHealthCheckStateActionId, GetProtocolAdapterHealthCheckStateActionId, Priorities.Maintenance);
            var requestId = RequestIdHelper.GetNextRequestId();
            var paAction = new ProtocolAdapterActionInvocation
            {
                Action = originalAction,
                RequestId = requestId,
                ProtocolAdapterId = protocolAdapter.InternalId,
                ActionTrackingInfo = new ActionTrackingInfo()
            };

            ActiveProtocolAdapterHealthCheckRequests.GetOrAdd((protocolAdapter.InternalId, requestId), protocolAdapter);
            await CommunicationService.SendMsgToTransactionEngineAsync(new IncomingTransactionEngineMessage { ProtocolAdapterAction = paAction });
        }

        /// <summary>
        /// Invoked through the listener registered in the constructor. A reply is only accepted if
        /// it claims a pending request. A non-object payload produces an error entry. An object
        /// payload is deserialized into a dictionary of states, and each state is re-keyed and
        /// renamed according to its component type.
        /// </summary>
        public void UpdateProtocolAdapterHealthCheckState(ApplicationDbContext context, ProtocolAdapterHealthCheckState protocolAdapterHealthCheckState)
        {
            if (protocolAdapterHealthCheckState == null)
            {
                Log.Error("Received empty health check response from a protocol adapter");
                return;
            }
            
            try
            {
                // TryRemove both checks and claims the request. A duplicate reply, or one that
                // arrives after the timeout sweep, is logged and ignored.
                if (!ActiveProtocolAdapterHealthCheckRequests.TryRemove((protocolAdapterHealthCheckState.ProtocolAdapterInternalId, protocolAdapterHealthCheckState.RequestId), out var protocolAdapter))
                {
                    Log.Warning("Unexpected health check response from protocol adapter {ProtocolAdapterInternalId} with request id {RequestId} ignored",
                        protocolAdapterHealthCheckState.ProtocolAdapterInternalId, protocolAdapterHealthCheckState.RequestId);
                    return;
                }

                var componentType = protocolAdapter.ComponentType;

                if (protocolAdapterHealthCheckState.HealthCheckStateResponse is not JsonObject healthCheckStateDictionaryJsonObject)
                {
                    // A JSON string payload is appended as detail. For example, "timeout" yields
                    // "…from PA: timeout", while null, numbers or arrays add nothing.
                    var detailedErrorMessage = protocolAdapterHealthCheckState.HealthCheckStateResponse is JsonValue singleValue && singleValue.TryGetValue<string>(out var errorMessage) ? ": " + errorMessage : string.Empty;
                    var healthCheckState = new HealthCheckState
                    {
                        ComponentId = protocolAdapter.InternalId,
                        ComponentType = componentType,
                        Name = protocolAdapter.Name,
                        Address = protocolAdapter.Address,
                        Timestamp = DateTime.UtcNow,
                        ClusterRole = protocolAdapter.ClusterRole,
                        ClusterProtocolAdapterId = protocolAdapter.ClusterProtocolAdapterId,
                        ErrorMessage = "Failed to retrieve health check information from PA" + detailedErrorMessage,
                    };
                    AddOrUpdateHealthCheckStateDictionary(protocolAdapter.InternalId, healthCheckState);

                    // Mark WHR as inaccessible if it was associated with the faulted PA.
                    if (healthCheckState.ComponentType == ComponentType.ProtocolAdapter)
                    {
                        var associatedDevicePullServices = HealthCheckStatuses.FirstOrDefault(kvp =>
                            kvp.Value.ComponentType == ComponentType.HealthCheckService && kvp.Value.ComponentId == healthCheckState.ComponentId);
                        if (associatedDevicePullServices.Key != null)
                        {
                            associatedDevicePullServices.Value.Status = false;
                            associatedDevicePullServices.Value.Timestamp = DateTime.UtcNow;
                            associatedDevicePullServices.Value.CheckingInProgress = false;
                            associatedDevicePullServices.Value.ErrorMessage = "Failed to retrieve health check information from WHR" + detailedErrorMessage;
                            // The value was already changed in place; writing it back through the
                            // common helper logs the change and keeps the write path uniform.
                            AddOrUpdateHealthCheckStateDictionary(associatedDevicePullServices.Key, associatedDevicePullServices.Value);
                        }
                    }

                    return;
                }

                try
                {
                    // Each property of the JSON object becomes a key, and its value becomes a
                    // HealthCheckState read with the class's serializer options.
                    var paHealthCheckStates = JsonSerializer.Deserialize<Dictionary<string, HealthCheckState>>(healthCheckStateDictionaryJsonObject, JsonSerializerOptions);
                    foreach (var (componentId, paHealthCheckState) in paHealthCheckStates)
                    {
                        var newComponentId = componentId;
                        // HealthCheckService entries keep their key. MQTT server keys become
                        // "<key>-<adapter internal id>", so each adapter's server gets its own
                        // entry. Protocol adapter states are keyed by the adapter's internal id.
                        // Any other type is stored under the key as sent. For example, adapter
                        // "PA1" with id "abc" reporting "mqtt" is stored as "mqtt-abc", named
                        // "PA1-MqttServer".
                        switch (paHealthCheckState.ComponentType)
                        {
                            case ComponentType.HealthCheckService:
                                paHealthCheckState.Name = $"{protocolAdapter.Name}-{ComponentType.HealthCheckService}";
                                break;

                            case ComponentType.MqttServer:
                                //RemoveAllMqttServerInstances first, to ensure the job will be taken up by one of the cluster node only..
                                newComponentId = componentId + "-" + protocolAdapter.InternalId;
                                paHealthCheckState.Name = $"{protocolAdapter.Name}-{ComponentType.MqttServer}";
                                // Setting ComponentId to the adapter's internal id is what lets
                                // OrderAndFilterSubComponentHealthStates list this server under
                                // its adapter.
                                paHealthCheckState.ComponentId = protocolAdapter.InternalId;
                                break;
                            // Catches every protocol adapter type accepted by IsProtocolAdapter.
                            // Name and cluster details come from the stored adapter rather than
                            // from the reply.
                            case var _ when IsProtocolAdapter(paHealthCheckState.ComponentType):
                                paHealthCheckState.Name = protocolAdapter.Name;
                                paHealthCheckState.ClusterRole = protocolAdapter.ClusterRole;
                                paHealthCheckState.ClusterProtocolAdapterId = protocolAdapter.ClusterProtocolAdapterId;
                                newComponentId = protocolAdapter.InternalId;
                                break;
                        }
                        AddOrUpdateHealthCheckStateDictionary(newComponentId, paHealthCheckState);
                    }
                }
                catch (Exception e)
                {
                    var healthCheckState = new HealthCheckState
                    {
                        ComponentId = protocolAdapter.InternalId,
                        ComponentType = componentType,
                        Name = protocolAdapter.Name,
                        Address = protocolAdapter.Address,
                        ClusterRole = protocolAdapter.ClusterRole,
                        ClusterProtocolAdapterId = protocolAdapter.ClusterProtocolAdapterId,
                        ErrorMessage = "Failed to deserialize health check information from PA: " + e.Message,
                    };
                    AddOrUpdateHealthCheckStateDictionary(protocolAdapter.InternalId, healthCheckState);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception occurred when attempting to create health check state for protocol adapter {ProtocolAdapterInternalId}: {EMessage}", protocolAdapterHealthCheckState.ProtocolAdapterInternalId, e.Message);
            }
        }

        /// <summary>
        /// Retries until the database answers, a schema-change error occurs, more than 15000 ms
        /// pass or the run's token is cancelled. Other exceptions are swallowed and retried. The
        /// result is keyed "Database", even though ComponentId includes the host.
        /// </summary>
        private async Task<bool> UpdateSqlMainDatabaseHealthCheckState()
        {
            var healthCheckState = new HealthCheckState
            {
                ComponentId = $"{ComponentType.Database}-{MsHostAddress}",
                ComponentType = ComponentType.Database,
                Name = $"{ComponentType.Database} (Management Server)",
                Address = MSParameterInfo.SqlServerName,
            };

            Stopwatch sw = new Stopwatch();
            sw.Start();
            using var context = MsDbContextFactory.CreateNewApplicationDbContext();

            bool retrying = true;
            while (retrying && !HealthCheckCancellationTokenSource.IsCancellationRequested)
            {
                try
                {
                    // If Exists returns false, nothing is thrown and the loop falls through to the
                    // timing check and retries.
                    if (context.Exists())
                    {
                        // Actually connect to it and check it is even accessible.
                        context.Devices.Find(1);
                        healthCheckState.Status = true;
                        healthCheckState.Timestamp = DateTime.UtcNow;
                        AddOrUpdateHealthCheckStateDictionary(healthCheckState.ComponentType.ToString(), healthCheckState);
                        return true;
                    }
                }
                catch (InvalidOperationException e) when (e.Message.Contains("context has changed since the database was created"))
                {
                    healthCheckState.ErrorMessage = "Could not connect to Database at " + MSParameterInfo.SqlConnectionStringMain.connectionStringLoggable + ": " + e.Message;
                    healthCheckState.Timestamp = DateTime.UtcNow;
                    AddOrUpdateHealthCheckStateDictionary(healthCheckState.ComponentType.ToString(), healthCheckState);
                        
                    return false;
                }
                catch (Exception)
                {
                }

                if (sw.ElapsedMilliseconds > SqlDatabaseConnectionTimeoutInMs)
                {
                    retrying = false;
                }
                else
                {
                    await Task.Delay(2000); // give it 2 secs till the next retry
                }
            }

            // Reached on timeout or cancellation. The message quotes the loggable form of the
            // connection string and the configured window.
            healthCheckState.ErrorMessage = $"Failed to connect to Database at {MSParameterInfo.SqlConnectionStringMain.connectionStringLoggable} after {SqlDatabaseConnectionTimeoutInMs} milliseconds of trying";
            healthCheckState.Timestamp = DateTime.UtcNow;
            AddOrUpdateHealthCheckStateDictionary(healthCheckState.ComponentType.ToString(), healthCheckState);
            return false;
        }

        /// <summary>
        /// Each secondary database check fills a state with its own ComponentId suffix and host and
        /// hands a table-statistics call to the shared helper, which stores the entry under that
        /// ComponentId.
        /// </summary>
        private async ValueTask UpdateSqlDeviceHistoryDatabaseHealthCheckStateAsync()
        {
            var healthCheckState = new HealthCheckState
            {
                ComponentId = $"{ComponentType.Database}DeviceHistory-{MsHostAddress}",
                ComponentType = ComponentType.Database,
                Name = $"{ComponentType.Database} (Device History)",
                Address = MSParameterInfo.SqlServerName,
            };

            // The table statistics are discarded. Only whether the call completes or throws
            // matters.
            await UpdateDatabaseHealthCheckStateAsync(() => HistoricalStateDatabaseService.GetTableStats(),
                healthCheckState, MSParameterInfo.SqlConnectionStringHistorical.connectionStringLoggable);
        }

        private async ValueTask UpdateSqlDtdDatabaseHealthCheckStateAsync()
        {
            var healthCheckState = new HealthCheckState
            {
                ComponentId = $"{ComponentType.Database}DTD-{MsHostAddress}",
                ComponentType = ComponentType.Database,
                Name = $"{ComponentType.Database} (Device Type Definitions)",
                Address = MSParameterInfo.SqlServerName,
            };

            await UpdateDatabaseHealthCheckStateAsync(() => DeviceTypesService.GetTableStats(),
                healthCheckState, MSParameterInfo.SqlConnectionStringDtd.connectionStringLoggable);
        }

        private async ValueTask UpdateSqlInstallerDatabaseHealthCheckStateAsync()
        {
            var healthCheckState = new HealthCheckState
            {
                ComponentId = $"{ComponentType.Database}Installer-{MsHostAddress}",
                ComponentType = ComponentType.Database,
                Name = $"{ComponentType.Database} (Installer)",
                Address = MSParameterInfo.SqlServerName,
            };

            await UpdateDatabaseHealthCheckStateAsync(() => InstallerService.GetTableStats(),
                healthCheckState, MSParameterInfo.SqlConnectionStringInstaller.connectionStringLoggable);
        }

        private async ValueTask UpdateSqlAuditHistoryDatabaseHealthCheckStateAsync()
        {
            var healthCheckState = new HealthCheckState
            {
                ComponentId = $"{ComponentType.Database}AuditLoggingHistory-{MsHostAddress}",
                ComponentType = ComponentType.Database,
                Name = $"{ComponentType.Database} (Audit Logging History)",
                Address = MSParameterInfo.SqlServerName,
            };

            await UpdateDatabaseHealthCheckStateAsync(() => AuditLoggingService.GetTableStatsAsync(),
                healthCheckState, MSParameterInfo.SqlConnectionStringHistorical.connectionStringLoggable);
        }

        /// <summary>
        /// Awaits the probe. Completion sets Status true, and any exception sets Status false with
        /// a message naming the entry and the loggable connection id. Either way the entry is
        /// stored under its ComponentId, so this helper never throws.
        /// </summary>
        private async ValueTask UpdateDatabaseHealthCheckStateAsync<T>(Func<ValueTask<T>> testMethod, HealthCheckState healthCheckState, string dbLogTrackingId)
        {
            try
            {
                await testMethod.Invoke();
                healthCheckState.Status = true;
                healthCheckState.Timestamp = DateTime.UtcNow;
            }
            catch (Exception e)
            {
                healthCheckState.Status = false;
                healthCheckState.Timestamp = DateTime.UtcNow;
                healthCheckState.ErrorMessage = $"Failed to connect to Database {healthCheckState.Name} at {dbLogTrackingId} : {e.Message}";
            }

            AddOrUpdateHealthCheckStateDictionary(healthCheckState.ComponentId, healthCheckState);
        }

        private void UpdateDatabaseHealthCheckState(System.Action testMethod, HealthCheckState healthCheckState, string dbLogTrackingId)
        {
            try
            {
                testMethod.Invoke();
                healthCheckState.Status = true;
                healthCheckState.Timestamp = DateTime.UtcNow;

            }
            catch (Exception e)
            {
                healthCheckState.Status = false;
                healthCheckState.Timestamp = DateTime.UtcNow;
                healthCheckState.ErrorMessage = $"Failed to connect to Database {healthCheckState.Name} at {dbLogTrackingId} : {e.Message}";
            }

            AddOrUpdateHealthCheckStateDictionary(healthCheckState.ComponentId, healthCheckState);
        }

        /// <summary>
        /// A missing or disabled configuration is thrown as FailedOperationException and recorded
        /// as Disabled. UnavailableServiceException is recorded as a plain failure. Any other
        /// exception type leaves the method, so WhenAll rethrows it and the run is recorded as
        /// Failed with no new entry here.
        /// </summary>
        private async Task UpdateXsightHealthCheckStateAsync()
        {
            using var context = MsDbContextFactory.CreateNewApplicationDbContext();
            var healthCheckState = new HealthCheckState
            {
                ComponentId = $"{ComponentType.Xsight}",
                ComponentType = ComponentType.Xsight,
                Name = "DRATAVO XSight",
            };

            try
            {
                var xsightConfig = XsightTicketService.GetEnabledXsightConfig(context);
                // Set before the null check, so Address is null when no configuration exists.
                healthCheckState.Address = xsightConfig?.Url;

                if (xsightConfig == null)
                {
                    const string noConfigErrorMessage = "Xsight server configuration is missing.";
                    Log.Error(noConfigErrorMessage);
                    throw new FailedOperationException(ErrorCode.XsightStatusError, noConfigErrorMessage);
                }

                if (!xsightConfig.Enabled)
                {
                    const string disabled = "Xsight server is disabled.";
                    Log.Debug(disabled);
                    throw new FailedOperationException(ErrorCode.XsightStatusErrorDisabledConfig, disabled);
                }

                await XsightTicketService.CheckHealthStatus(context);
                healthCheckState.Status = true;
                healthCheckState.Timestamp = DateTime.UtcNow;
            }
            catch (UnavailableServiceException e)
            {
                healthCheckState.Status = false;
                healthCheckState.Timestamp = DateTime.UtcNow;
                healthCheckState.ErrorMessage = "Failed to connect Dratavo Xsight at " + healthCheckState.Address + " : " + e.Message;
            }
            catch (FailedOperationException e)
            {
                // Every FailedOperationException lands here, including a missing configuration, so
                // that case is also shown as Disabled.
                healthCheckState.Disabled = true;
                healthCheckState.Status = false;
                healthCheckState.Timestamp = DateTime.UtcNow;
                healthCheckState.ErrorMessage = "Disabled configuration : " + e.Message;
            }

            AddOrUpdateHealthCheckStateDictionary(healthCheckState.ComponentId, healthCheckState);
        }

        /// <summary>
        /// GetSettingsAsync runs outside the try, so an exception from it leaves the method and
        /// fails the run. With settings enabled, a failed service call and a setup failure get
        /// different message prefixes.
        /// </summary>
        private async Task UpdateIdentityHealthCheckStateAsync()
        {
            using var context = MsDbContextFactory.CreateNewApplicationDbContext();
            var healthCheckState = new HealthCheckState
            {
                ComponentId = $"{ComponentType.Identity}",
                ComponentType = ComponentType.Identity,
                Name = "DRATAVO Identity"
            };

            var identitySettings = await IdentityService.GetSettingsAsync(context);
            if (identitySettings.Enabled)
            {
                try
                {
                    healthCheckState.Address = identitySettings.IdentityUri;

                    await IdentityService.CheckHealthStatus(context);
                    healthCheckState.Status = true;
                    healthCheckState.Timestamp = DateTime.UtcNow;
                }
                catch (FailedServiceCallException e)
                {
                    healthCheckState.Status = false;
                    healthCheckState.Timestamp = DateTime.UtcNow;
                    healthCheckState.ErrorMessage = "Failed to connect Dratavo Identity at " + healthCheckState.Address + " : " + e.Message;
                }
                catch (Exception e)
                {
                    healthCheckState.Status = false;
                    healthCheckState.Timestamp = DateTime.UtcNow;
                    healthCheckState.ErrorMessage = "Failed to set up Identity SDK or Resource client : " + e.Message;
                }
            }
            else
            {
                healthCheckState.Disabled = true;
                healthCheckState.Status = false;
                healthCheckState.Timestamp = DateTime.UtcNow;
                healthCheckState.ErrorMessage = DisabledConfigurationErroText;
            }

            AddOrUpdateHealthCheckStateDictionary(healthCheckState.ComponentId, healthCheckState);
        }

        /// <summary>
        /// TestAsync is passed null as its second argument. When a configuration exists, its name
        /// (or the default), accessibility, error and address are copied. Otherwise the entry is
        /// Disabled. The root certificate is attached whenever one is returned, so it feeds the
        /// IsActive step even for a disabled configuration.
        /// </summary>
        private async Task UpdateLdapHealthCheckStateAsync()
        {
            using var context = MsDbContextFactory.CreateNewApplicationDbContext();

            var healthCheckState = new HealthCheckState
            {
                ComponentId = $"{ComponentType.LDAP}",
                ComponentType = ComponentType.LDAP,
                Name = LdapDirectoryName
            };

            try
            {
                var ldapHealthState = await LdapService.ConfigurationManager.TestAsync(context, null);
                if (ldapHealthState.ConfigurationExists)
                {
                    healthCheckState.Name = ldapHealthState.Name ?? LdapDirectoryName;
                    healthCheckState.Status = ldapHealthState.Accessible;
                    healthCheckState.ErrorMessage = ldapHealthState.Error;
                    healthCheckState.Address = ldapHealthState.Address;
                }
                else
                {
                    healthCheckState.Disabled = true;
                    healthCheckState.Status = false;
                    healthCheckState.ErrorMessage = DisabledConfigurationErroText;
                }

                var rootCert = ldapHealthState.RootCertificate;
                if (rootCert is not null)
                {
                    healthCheckState.CertificateList = new List<CertificateData>
                    {
                        rootCert
                    };
                }
            }
            catch (Exception e)
            {
                healthCheckState.Status = false;
                healthCheckState.ErrorMessage = e.Message;
            }

            // Stamped after both the success and the exception path, so every LDAP entry carries a
            // timestamp.
            healthCheckState.Timestamp = DateTimeOffset.UtcNow;
            AddOrUpdateHealthCheckStateDictionary(healthCheckState.ComponentId, healthCheckState);
        }

        /// <summary>
        /// Same shape as the LDAP check, but driven by TestSamlSettingsAsync and its SettingsExists
        /// flag, with any root certificate attached for the IsActive step.
        /// </summary>
        private async Task UpdateSamlHealthCheckStateAsync()
        {
            using var context = MsDbContextFactory.CreateNewApplicationDbContext();

            var healthCheckState = new HealthCheckState
            {
                ComponentId = $"{ComponentType.Saml}",
                ComponentType = ComponentType.Saml,
                Name = IdentityProviderName
            };

            try
            {
                var samlHealthState = await SamlLService.TestSamlSettingsAsync(context, null);
                if (samlHealthState.SettingsExists)
                {
                    healthCheckState.Name = samlHealthState.Name ?? IdentityProviderName;
                    healthCheckState.Status = samlHealthState.Accessible;
                    healthCheckState.ErrorMessage = samlHealthState.Error;
                    healthCheckState.Address = samlHealthState.Address;
                }
                else
                {
                    healthCheckState.Disabled = true;
                    healthCheckState.Status = false;
                    healthCheckState.ErrorMessage = DisabledConfigurationErroText;
                }

                var rootCert = samlHealthState.RootCertificate;
                if (rootCert is not null)
                {
                    healthCheckState.CertificateList = new List<CertificateData>
                    {
                        rootCert
                    };
                }
            }
            catch (Exception e)
            {
                healthCheckState.Status = false;
                healthCheckState.ErrorMessage = e.Message;
            }

            healthCheckState.Timestamp = DateTimeOffset.UtcNow;
            AddOrUpdateHealthCheckStateDictionary(healthCheckState.ComponentId, healthCheckState);
        }


        /// <summary>
        /// A null or disabled proxy configuration yields a Disabled entry. Otherwise Address
        /// becomes "address:port" before the test, so the failure messages can quote it.
        /// </summary>
        private async Task UpdateGlobalProxyServiceHealthCheckStateAsync()
        {
            using var context = MsDbContextFactory.CreateNewApplicationDbContext();
            var healthCheckState = new HealthCheckState
            {
                ComponentId = $"{ComponentType.ProxyService}",
                ComponentType = ComponentType.ProxyService,
                Name = $"{ComponentType.ProxyService}"
            };

            var proxySettings = GlobalProxyService.GetGlobalProxyConfig(context);
            if (proxySettings.IsNotNull() && proxySettings.Enabled)
            {
                try
                {
                    healthCheckState.Address = $"{proxySettings.Address}:{proxySettings.Port}";
                    await GlobalProxyService.TestGlobalProxyConfig(proxySettings).ConfigureAwait(false);
                    healthCheckState.Status = true;
                    healthCheckState.Timestamp = DateTime.UtcNow;
                }
                catch (FailedServiceCallException e)
                {
                    healthCheckState.Status = false;
                    healthCheckState.Timestamp = DateTime.UtcNow;
                    healthCheckState.ErrorMessage = $"Failed to connect Proxy Service at {healthCheckState.Address}:{proxySettings.Port} : {e.Message}";
                }
                catch (Exception e)
                {
                    healthCheckState.Status = false;
                    healthCheckState.Timestamp = DateTime.UtcNow;
                    healthCheckState.ErrorMessage = "Failed to set up Proxy Service : " + e.Message;
                }
            }
            else
            {
                healthCheckState.Disabled = true;
                healthCheckState.Status = false;
                healthCheckState.Timestamp = DateTime.UtcNow;
                healthCheckState.ErrorMessage = DisabledConfigurationErroText;
            }

            AddOrUpdateHealthCheckStateDictionary(healthCheckState.ComponentId, healthCheckState);
        }

        /// <summary>
        /// An empty broker address means Disabled. An invalid address throws from the Uri
        /// constructor and is caught by the general catch. Address holds the URI authority (host
        /// and port). A status code is included in the message only when the HttpRequestException
        /// carries one.
        /// </summary>
        private async Task UpdateCloudLinkHealthCheckStateAsync()
        {
            var healthCheckState = new HealthCheckState
            {
                ComponentId = $"{ComponentType.CloudLink}",
                ComponentType = ComponentType.CloudLink,
                Name = "DRATAVO Cloud Link Broker"
            };

            if (!string.IsNullOrWhiteSpace(MSParameterInfo.CloudLinkBrokerAddr))
            {
                try
                {
                    var brokerUri = new Uri(MSParameterInfo.CloudLinkBrokerAddr);
                    healthCheckState.Address = brokerUri.Authority;
                    await CloudLinkService.CheckBrokerHealthStatusAsync(brokerUri);
                    healthCheckState.Status = true;
                }
                catch (HttpRequestException e)
                {
                    healthCheckState.Status = false;
                    healthCheckState.ErrorMessage = e.StatusCode.HasValue ? $"Failed to retrieve health check information : Status code is {e.StatusCode} - {e.Message}" : "Failed to retrieve health check information : " + e.Message;
                }
                catch (Exception e)
                {
                    healthCheckState.Status = false;
                    healthCheckState.ErrorMessage = "Failed to retrieve health check information : " + e.Message;
                }
            }
            else
            {
                healthCheckState.Disabled = true;
                healthCheckState.Status = false;
                healthCheckState.ErrorMessage = DisabledConfigurationErroText;
            }

            healthCheckState.Timestamp = DateTime.UtcNow;
            AddOrUpdateHealthCheckStateDictionary(healthCheckState.ComponentId, healthCheckState);
        }

        /// <summary>
        /// The update factory ignores the old value, so the new object replaces it entirely. Flags
        /// such as CheckingInProgress on the old entry are not carried over.
        /// </summary>
        private void AddOrUpdateHealthCheckStateDictionary(string key, HealthCheckState healthCheckState)
        {
            Log.Debug("Health state dictionary: adding or updating {Name}", healthCheckState.Name);

            HealthCheckStatuses.AddOrUpdate(key, healthCheckState, (stateKey, oldState) => healthCheckState);
        }

        /// <summary>
        /// Logs only when a key was actually removed, so calling it for an absent key is silent.
        /// </summary>
        private void RemoveFromHealthCheckStateDictionary(string key)
        {
            HealthCheckStatuses.TryRemove(key, out var removedComponent);
            if (removedComponent.IsNotNull())
            {
                Log.Information("Health state dictionary: removing {ValueName}", removedComponent?.Name);
            }
        }

        private void RemoveFromHealthCheckStateDictionaryForComponentType(ComponentType componentType)
        {
            HealthCheckStatuses.Where(kvp => kvp.Value.ComponentType == componentType).ToList()
                .ForEach(kvp => HealthCheckStatuses.TryRemove(kvp.Key, out _));

            Log.Information("Health state dictionary: removing for {ComponentType}", componentType);
        }

        /// <summary>
        /// The five component types treated as protocol adapters for pruning, reply re-keying and
        /// version enrichment.
        /// </summary>
        private static bool IsProtocolAdapter(ComponentType componentType)
        {
            return componentType is ComponentType.ProtocolAdapter or ComponentType.CloudConnector or ComponentType.CommandQueueProtocolAdapter or ComponentType.FoundationsProtocolAdapter or ComponentType.MessagingProtocolAdapter;
        }

        /// <summary>
        /// Saves the stored view itself, not a clone. Any exception is logged so that the caller's
        /// finally block still restarts the timer.
        /// </summary>
        private async Task SaveHealthStateAsync()
        {
            try
            {
                await ClusterOrchestrationService.SaveHealthStateAsync(OverallHealthStatus).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to save results of a health check");
            }
        }

        /// <summary>
        /// Sorts by ComponentType enum order, then ClusterRole, then Name. HealthCheckService and
        /// MqttServer entries are never listed on their own. A HealthCheckService entry appears
        /// only directly after a plain ProtocolAdapter with the same ComponentId, and MQTT servers,
        /// sorted by Address, appear only after CommandQueue or Foundations adapters with that id.
        /// For example, PA "abc" plus a HealthCheckService "abc" gives [PA, service].
        /// </summary>
        private List<HealthCheckState> OrderAndFilterSubComponentHealthStates(IEnumerable<HealthCheckState> subComponentHealthStates)
        {
            List<HealthCheckState> orderedSubComponentHealthStates = new();

            //Ordering for healthcheck ui [server for a PA, health check service for a PA then other components] <mqtt server per node> <others components> 
            foreach (var state in subComponentHealthStates.OrderBy(x => x.ComponentType)
                .ThenBy(x => x.ClusterRole)
                .ThenBy(x => x.Name))
            {
                switch (state.ComponentType)
                {
                    case ComponentType.ProtocolAdapter:
                        orderedSubComponentHealthStates.Add(state);
                        // Only the first HealthCheckService with this ComponentId is attached.
                        var healthCheckServiceState = subComponentHealthStates.FirstOrDefault(x => x.ComponentId == state.ComponentId && x.ComponentType == ComponentType.HealthCheckService);
                        if (healthCheckServiceState is not null)
                        {
                            orderedSubComponentHealthStates.Add(healthCheckServiceState);
                        }

                        break;
                    case ComponentType.CommandQueueProtocolAdapter:
                    case ComponentType.FoundationsProtocolAdapter:
                        {
                            orderedSubComponentHealthStates.Add(state);
                            var mqttServerStates = subComponentHealthStates.Where(x => x.ComponentId == state.ComponentId && x.ComponentType == ComponentType.MqttServer).OrderBy(x => x.Address).ToList();
                            orderedSubComponentHealthStates.AddRange(mqttServerStates);
                            break;
                        }
                    case ComponentType.HealthCheckService:
                    case ComponentType.MqttServer:
                        break;
                    default:
                        orderedSubComponentHealthStates.Add(state);
                        break;
                }
            }

            return orderedSubComponentHealthStates;
        }

        /// <summary>
        /// In standby mode it reads adapters straight from a fresh context; otherwise it reads the
        /// cached list. The lookup is by InternalId, skipping nulls and keeping the first of any
        /// duplicates. Each protocol-adapter-type state with a match gets version, state and update
        /// status, and failed updates get a note.
        /// </summary>
        private void UpdatePaVersionAndStateInfo(IEnumerable<HealthCheckState> states)
        {
            IEnumerable<ProtocolAdapter> protocolAdapters;
            if (ClusterOrchestrationService.IsStandbyMode)
            {
                using ApplicationDbContext context = MsDbContextFactory.CreateNewApplicationDbContext();
                protocolAdapters = ProtocolAdaptersService.GetProtocolAdaptersIgnoreCache(context);
            }
            else
            {
                protocolAdapters = ProtocolAdaptersService.GetProtocolAdapters();
            }
            var internalIdToPaLookup = protocolAdapters.Where(x => x.InternalId != null).DistinctBy(x => x.InternalId).ToDictionary(x => x.InternalId, x => x);

            foreach (var state in states)
            {
                if (!IsProtocolAdapter(state.ComponentType) || !internalIdToPaLookup.TryGetValue(state.ComponentId,out var pa))
                {
                    continue;
                }

                state.Version = pa.Version;
                state.PaState = ProtocolAdaptersService.DetermineProtocolAdapterStatus(pa);
                state.UpdateStatus = ProtocolAdaptersService.GetUpdateStatus(pa.Id, pa.Version);

                // The note is added once. For example, "Timeout" becomes "Timeout. Remote update
                // attempt failed." and a later call sees the substring and leaves it alone. A null
                // message becomes the note alone.
                if (state.UpdateStatus == ProtocolAdapterUpdateStatus.Failed)
                {
                    if (state.ErrorMessage == null)
                    {
                        state.ErrorMessage = "Remote update attempt failed.";
                    }
                    else if (!state.ErrorMessage.Contains("Remote update attempt failed."))
                    {
                        state.ErrorMessage += ". Remote update attempt failed.";
                    }
                }
            }
        }

        /// <summary>
        /// Converts an X509 certificate into HTTPS/TLS certificate data owned by the management
        /// server. NotAfter is converted to UTC and the port is taken from msPort, so msPort must
        /// already be set. The component type is left at its default value.
        /// </summary>
        private CertificateData X509CertToHttpCertData(X509Certificate2 x509Certificate2)
        {
                return new CertificateData
                (
                    certificateThumbprint: x509Certificate2.Thumbprint,
                    componentType: default(ComponentType),
                    expiryDate: x509Certificate2.NotAfter.ToUniversalTime(),
                    certificateType: CertificateType.HTTPS,
                    protocol: Protocol.TLS,
                    ownerComponentType: ComponentType.ManagementServer,
                    port: msPort
                );
        }

        #endregion
    }
}

/*
 * Runs a system-wide health check for the management server and serves its results. One run checks
 * the main SQL database and four secondary databases, then the file store and logging services,
 * the protocol adapters, the proxy, identity, LDAP, SAML, Pub/Sub, cloud link broker and settings.
 * It keeps one HealthCheckState per key in a concurrent dictionary. Run must be called first: it
 * builds the overall status view and starts a one-shot timer. A zero-wait semaphore admits one run
 * at a time, while GetHealthStatus reads ordered snapshots under a lock. Protocol adapters answer
 * through a registered listener that matches each reply to its pending request by adapter ID and
 * request ID.
 */
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.HealthCheck;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.ActionScheduling;
using Dratavo.Connect.ManagementServer.Services.ActionWorkflow;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.CloudLink;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.GoogleCloud;
using Dratavo.Connect.ManagementServer.Services.Installer;
using Dratavo.Connect.ManagementServer.Services.Ldap;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Settings;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.TransactionEngine.Communication;
using Dratavo.Utilities.Extensions;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.Http.Json;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Timers;
using IMsDbContextFactory = Dratavo.Connect.ManagementServer.Database.IMsDbContextFactory;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Dispose reverses the constructor's two registrations and stops the timer. The shared state below
/// is touched from the timer thread, the background run task, the adapter response listener and
/// callers of GetHealthStatus.
/// </summary>
public class HealthCheckService : IHealthCheckService, IDisposable
{
    /// <summary>
    /// Passed as both the action ID and the action name to CreateAction for the request that each
    /// non-cluster protocol adapter receives.
    /// </summary>
    private const string GetProtocolAdapterHealthCheckStateActionId = "GetHealthState";
    /// <summary>
    /// Error text stored for components whose check finds no configuration or a disabled one; those
    /// states also get Disabled set to true.
    /// </summary>
    private const string DisabledConfigurationErrorText = "Disabled configuration";
    /// <summary>
    /// Display name for the Pub/Sub state.
    /// </summary>
    private const string GoogleCloudPubSubName = "Google Cloud Pub/Sub";
    /// <summary>
    /// Default LDAP state name, kept when the configuration test returns no name or no
    /// configuration exists.
    /// </summary>
    private const string LdapDirectoryName = "LDAP Directory";
    /// <summary>
    /// Default SAML state name, kept when the settings test returns no name or no settings exist.
    /// </summary>
    private const string IdentityProviderName = "Identity Provider";
    /// <summary>
    /// Upper bound of 120000 ms (two minutes) on waiting for all protocol adapter responses.
    /// Because the wait loop polls every 2 s, the timeout is noticed up to one delay late.
    /// </summary>
    private const int ProtocolAdapterGlobalRequestTimeoutInMs = 120000;
    /// <summary>
    /// How long the main database probe keeps retrying, in 2-second steps, before the run is marked
    /// FailedToComplete and every other check is skipped.
    /// </summary>
    private const int SqlDatabaseConnectionTimeoutInMs = 15000;
    /// <summary>
    /// Lifetime of the per-run cancellation token source. Once it fires, the SQL retry loop and the
    /// adapter wait loop stop at their next check, and the logging service request receives the
    /// cancelled token.
    /// </summary>
    private const int HealthCheckGlobalTimeoutInSeconds = 300;

    /// <summary>
    /// Port parsed from the configured server bind URL in Run; it is reported with the management
    /// server's HTTPS certificate entry, both at start-up and after each run.
    /// </summary>
    private int msPort;
    /// <summary>
    /// Replaced with a 300-second timed source at the start of each run, then cancelled and
    /// disposed at its end. The initial instance carries no timeout.
    /// </summary>
    private CancellationTokenSource HealthCheckCancellationTokenSource { get; set; } = new();
    /// <summary>
    /// One-shot timer (AutoReset false) created in Run. It is stopped when a run starts and started
    /// again when a run finishes, so automatic runs are spaced from the end of the previous run
    /// rather than from its start.
    /// </summary>
    private System.Timers.Timer? autoRunTimer;
    /// <summary>
    /// Admits one run at a time. TryStartHealthCheckInternal takes it with a zero wait, and the
    /// finally block of RunHealthCheckInternalAsync releases it, so every successful take must be
    /// followed by exactly one run.
    /// </summary>
    private readonly SemaphoreSlim HealthCheckSemaphore = new (1, 1);
    /// <summary>
    /// Volatile so that GetCurrentHealthCheckRunStatus and GetHealthStatus read the latest value
    /// written by the running task without taking a lock.
    /// </summary>
    private volatile HealthCheckRunStatus currentlyRunningStatus;
    /// <summary>
    /// Guards OverallHealthStatus: its times, memory usage, certificate list and sub-component list
    /// are written inside this lock, and GetHealthStatus clones the object under it.
    /// </summary>
    private readonly object healthStatusViewLocker = new();
    /// <summary>
    /// Options for deserializing the sub-component dictionary a protocol adapter returns; the
    /// diagnostic reports are serialized without them.
    /// </summary>
    private static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.CreateDefaultOptions();

    private static readonly Serilog.ILogger Log =
        Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

    /// <summary>
    /// Latest state per key, written concurrently by the parallel checks and the adapter listener.
    /// Keys differ by check: the type name SQL for the main database, the ComponentId for most
    /// others, the adapter InternalId for adapter states, and the reported key plus hyphen plus
    /// InternalId for MQTT server instances.
    /// </summary>
    private ConcurrentDictionary<string, HealthCheckState> HealthCheckStatuses { get; } = new();
    /// <summary>
    /// Outstanding adapter requests keyed by (adapter InternalId, request ID). An entry is added
    /// just before sending and removed when the matching response arrives; on timeout it is turned
    /// into an error state. The wait loop ends when this map is empty.
    /// </summary>
    private ConcurrentDictionary<(string, uint), Connect.ManagementServer.DataStructures.SystemComponentEntities.ProtocolAdapter> ActiveProtocolAdapterHealthCheckRequests { get; } = new();

    /// <summary>
    /// Stores dependencies and registers the adapter response listener plus the cluster's run and
    /// read handlers. The view, timer and certificate service that those handlers depend on are not
    /// created until Run.
    /// </summary>
    public HealthCheckService(
        IProtocolAdaptersService protocolAdaptersService,
        IMsDbContextFactory msDbContextFactory,
        ICommunicationService communicationService,
        ISecurityService securityService,
        IHistoricalStateDatabaseService historicalStateDatabaseService,
        IXsightTicketService xsightTicketService,
        IGoogleCloudPubSubService googleCloudPubSubService,
        IIdentityService identityService,
        IMsUrlService msUrlService,
        IGlobalProxyService globalProxyService,
        IClusterOrchestrationService clusterOrchestrationService,
        IDeviceTypesService deviceTypesService,
        ISettingsDatabaseService settingsDatabaseService,
        IBrowserNotificationService browserNotificationService,
        Services.FileStore.IFileStoreClient fileStoreClient,
        ILoggingServiceApiClient loggingServiceApiClient,
        IAuditLoggingService auditLoggingService,
        ICloudLinkService cloudLinkService,
        IJwtService jwtService,
        ILdapService ldapService,
        ISAMLService samlLService,
        IActionCreationService actionCreationService,
        Installer.IInstallerService installerService,
        IActionScheduler actionScheduler,
        IWorkflowSchedulerService workflowSchedulerService)
    {
        this.ProtocolAdaptersService = protocolAdaptersService;
        this.MsDbContextFactory = msDbContextFactory;
        this.CommunicationService = communicationService;
        this.SecurityService = securityService;
        this.HistoricalStateDatabaseService = historicalStateDatabaseService;
        this.XsightTicketService = xsightTicketService;
        this.GoogleCloudPubSubService = googleCloudPubSubService;
        this.IdentityService = identityService;
        this.GlobalProxyService = globalProxyService;
        this.MsUrlService = msUrlService;
        this.ClusterOrchestrationService = clusterOrchestrationService;
        this.DeviceTypesService = deviceTypesService;
        this.SettingsDatabaseService = settingsDatabaseService;
        this.BrowserNotificationService = browserNotificationService;
        this.FileStoreClient = fileStoreClient;
        this.LoggingServiceApiClient = loggingServiceApiClient;
        this.AuditLoggingService = auditLoggingService;
        this.CloudLinkService = cloudLinkService;
        this.JwtService = jwtService;
        this.LdapService = ldapService;
        this.SamlLService = samlLService;
        this.ActionCreationService = actionCreationService;
        this.InstallerService = installerService;
        this.ActionScheduler = actionScheduler;
        this.WorkflowSchedulerService = workflowSchedulerService;
        this.CommunicationService.RegisterProtocolAdapterHealthCheckStateEventListener(
            UpdateProtocolAdapterHealthCheckState);
        // The cluster orchestration service gets the background run and the snapshot reader;
        // GetHealthStatus relies on OverallHealthStatus, which Run sets.
        this.ClusterOrchestrationService.RegisterHealthCheckHandlers(RunHealthCheckAtBackground, GetHealthStatus);
    }

    /// <summary>
    /// Client for the logging service's health endpoint, used by
    /// GetAndUpdateLoggingServiceHealthCheckAsync with the run's cancellation token.
    /// </summary>
    private ILoggingServiceApiClient LoggingServiceApiClient { get; set; }


    /// <summary>
    /// Must be called once before any run or read. It sets CertificateService, OverallHealthStatus
    /// and the timer, which later code uses directly or with the null-forgiving operator. The first
    /// certificate list gathers the server's HTTPS certificate, the communication and cluster
    /// services' lists, and the JWT signing certificate.
    /// </summary>
    public void Run(Certificate.ICertificateService certificateDatabaseService)
    {
        this.CertificateService = certificateDatabaseService;
        this.MsHostAddress = this.ClusterOrchestrationService.InstanceHostName;
        this.msPort = URIHelper.GetPortFromServerBindUrl(MSParameterInfo.ServerBindUrl);

        // Initialize the overall health states
        List<CertificateData> CertList = new List<CertificateData>();

        // The selector is called with null for both arguments; a null result just leaves the HTTPS
        // entry out of the list.
        var msCert = this.CertificateService.RunTimeHttpsCertificateSelector(null, null);
        if (msCert != null)
        {
            var certData = msCert.MapToCertificateData(ComponentType.ManagementServer, CertificateType.server, Protocol.Http, this.msPort, false);
            CertList.Add(certData);
        }

        // Certificates from the communication service and the cluster orchestration service are
        // appended as returned, without merging by protocol or type.
        List<CertificateData> TsCertList = this.CommunicationService.GetCertificateList();
        CertList.AddRange(TsCertList);

        List<CertificateData> PaCertList = this.ClusterOrchestrationService.GetCertificateList();
        CertList.AddRange(PaCertList);

        // The JWT signing certificate is listed alongside the transport certificates in the
        // overall view.
        CertList.Add(JwtService.GetSigningCertData());

        // The overall view starts with Status true and the memory usage at start-up; sub-component
        // states are attached only when a run finishes or a snapshot is taken.
        OverallHealthStatus = new HealthStatusInternalView
        {
            Name = "Overall System Status",
            ComponentType = ComponentType.ManagementServer,
            ComponentId = MSParameterInfo.ComponentId,
            Address = this.MsHostAddress,
            Status = true,
            CertificateList = CertList,
            MemoryUsageInMb = HealthCheckState.GetMemoryUsageInMb()
        };

        // run automatic health check every 5 minutes
        autoRunTimer = new System.Timers.Timer(300000) { AutoReset = false };
        // The handler starts a background run. Because AutoReset is false the timer fires once,
        // and each run starts it again at its end.
        autoRunTimer.Elapsed += RunHealthCheckTimerEvent;
        autoRunTimer.Start();
    }

    /// <summary>
    /// Unregisters the same listener and handlers the constructor registered, then stops and
    /// releases the timer.
    /// </summary>
    public void Dispose()
    {
        this.CommunicationService.UnRegisterProtocolAdapterHealthCheckStateEventListener(
            UpdateProtocolAdapterHealthCheckState);
        this.ClusterOrchestrationService.UnRegisterHealthCheckHandlers(RunHealthCheckAtBackground, GetHealthStatus);
        autoRunTimer?.Stop();
        autoRunTimer?.Dispose();
        // Setting the field to null after disposal lets a repeated Dispose call pass the
        // null-conditional checks above.
        autoRunTimer = null;
    }

    /// <summary>
    /// Set in Run, not in the constructor; FormatComponentCertificateStatusAsync relies on it being
    /// set.
    /// </summary>
    private Certificate.ICertificateService? CertificateService { get; set; }
    private IProtocolAdaptersService ProtocolAdaptersService { get; }
    private IMsDbContextFactory MsDbContextFactory { get; }
    private ICommunicationService CommunicationService { get; }
    private ISecurityService SecurityService { get; }
    private IHistoricalStateDatabaseService HistoricalStateDatabaseService { get; }
    private IDeviceTypesService DeviceTypesService { get; }
    private IXsightTicketService XsightTicketService { get; }
    private IGoogleCloudPubSubService GoogleCloudPubSubService { get; }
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
    /// Instance host name from the cluster orchestration service, set in Run. It becomes part of
    /// each SQL state's ComponentId and the overall view's Address.
    /// </summary>
    private string? MsHostAddress { get; set; }
    /// <summary>
    /// Root of every snapshot returned by GetHealthStatus (as a clone) and of what is saved after
    /// each run; change it only under healthStatusViewLocker.
    /// </summary>
    private HealthStatusInternalView OverallHealthStatus { get; set; }
    private IMsUrlService MsUrlService { get; }
    private Services.FileStore.IFileStoreClient FileStoreClient { get; }
    private Installer.IInstallerService InstallerService { get; }
    private IWorkflowSchedulerService WorkflowSchedulerService { get; }

    /// <summary>
    /// Lock-free read of the volatile field; it is InProgress from the moment a run is admitted
    /// until that run ends.
    /// </summary>
    public HealthCheckRunStatus GetCurrentHealthCheckRunStatus()
    {
        return this.currentlyRunningStatus;
    }

    /// <summary>
    /// Builds a snapshot: the overall view is cloned and its sub-component list is rebuilt from the
    /// dictionary's current values, so entries written mid-run already appear. The HealthCheckState
    /// objects in the list are the dictionary's own, and UpdatePaVersionAndStateInfo changes them
    /// on every call.
    /// </summary>
    public HealthStatusInternalView GetHealthStatus()
    {
        lock (healthStatusViewLocker)
        {
            HealthStatusInternalView healthStatusInternalView = OverallHealthStatus.Clone();
            // The stored view's RunningStatus is written only when a run ends, so the live field
            // is copied in here.
            healthStatusInternalView.RunningStatus = currentlyRunningStatus;
            // Ordering also places WindowsHost and MQTT server instance states under their parent
            // adapter and drops any that have no parent.
            List<HealthCheckState> subComponentHealthStates = OrderAndFilterSubComponentHealthStates(HealthCheckStatuses.Values);
            // In standby mode this reads adapters from the database while the view lock is held.
            UpdatePaVersionAndStateInfo(subComponentHealthStates);
            healthStatusInternalView.SubComponentHealthStates = subComponentHealthStates;
            return healthStatusInternalView;
        }
    }

    /// <summary>
    /// Fire-and-forget entry used by the timer and the cluster orchestration service. The semaphore
    /// is taken on the caller's thread; the run then continues on the thread pool and releases it
    /// there. If a run is already active, nothing happens.
    /// </summary>
    public void RunHealthCheckAtBackground()
    {
        if (TryStartHealthCheckInternal())
        {
            _ = Task.Run(RunHealthCheckInternalAsync);
        }
    }

    /// <summary>
    /// Awaitable variant. When another run holds the semaphore it returns at once without waiting
    /// for that run, so completion of this task does not imply fresh results.
    /// </summary>
    public async Task RunHealthCheckAsync()
    {
        if (TryStartHealthCheckInternal())
        {
            await RunHealthCheckInternalAsync().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Returns true only to the caller that acquired the semaphore. That caller must then invoke
    /// RunHealthCheckInternalAsync, whose finally block is the only place that releases it.
    /// </summary>
    private bool TryStartHealthCheckInternal()
    {
        if (!HealthCheckSemaphore.Wait(0))
        {
            Log.Information("System health check was attempted to be started, but is currently in progress");
            return false;
        }

        lock (this.healthStatusViewLocker)
        {
            // The start time is stamped under the view lock because GetHealthStatus may be cloning
            // this object at the same moment.
            this.OverallHealthStatus.LastStartTime = DateTime.UtcNow;
        }

        // Set before the run is scheduled, so readers see InProgress immediately, even for
        // background runs.
        this.currentlyRunningStatus = HealthCheckRunStatus.InProgress;
        return true;
    }

    /// <summary>
    /// Performs one run: debug-level diagnostics, the main SQL gate, four secondary database probes
    /// one after another, ten independent checks in parallel, then the certificate IsActive update.
    /// Whatever happens in the inner try, it then ends the run token, stamps completion times,
    /// publishes the ordered sub-component list, saves the view and restarts the timer.
    /// </summary>
    private async Task RunHealthCheckInternalAsync()
    {
        try
        {
            // Runs before the inner try; it catches its own exceptions, so it does not end the run
            // early.
            await GetDiagnosticReportsIfRequiredAsync();
            // This context is used only by the certificate step and is disposed after the inner
            // try/catch; each individual check opens its own context.
            var context = MsDbContextFactory.CreateNewApplicationDbContext();
            try
            {
                // Stopping the timer keeps it from firing while a manually started run is in
                // progress; it is started again after the results are saved.
                autoRunTimer!.Stop();
                Log.Debug("Starting system health check...");
                currentlyRunningStatus = HealthCheckRunStatus.InProgress;
                lock (healthStatusViewLocker)
                {
                    this.OverallHealthStatus.MemoryUsageInMb = HealthCheckState.GetMemoryUsageInMb();
                }

                // A fresh token source gives this run a 300-second budget for the loops and
                // requests that observe it.
                HealthCheckCancellationTokenSource = new(TimeSpan.FromSeconds(HealthCheckGlobalTimeoutInSeconds));

                // Existing entries are flagged as being checked, so snapshots taken during the run
                // can show them as pending. Checks that replace an entry store a new object, and
                // the flag is cleared on all remaining entries at the end.
                HealthCheckStatuses.DoForEach(kvp => kvp.Value.CheckingInProgress = true);

                // The main database is the gate. If it cannot be reached within 15 s, or the run
                // token is cancelled, no other component is checked and the run ends as
                // FailedToComplete.
                bool sqlAvailable = await UpdateSqlMainDatabaseHealthCheckState().ConfigureAwait(false);
                if (!sqlAvailable)
                {
                    Log.Error("Failed to connect to database during system health check after {I} milliseconds of trying, aborting...", SqlDatabaseConnectionTimeoutInMs);
                    currentlyRunningStatus = HealthCheckRunStatus.FailedToComplete;
                }
                else
                {

                    // The four secondary database probes are awaited one after another before the
                    // parallel checks begin.
                    await UpdateSqlDeviceHistoryDatabaseHealthCheckStateAsync();

                    await UpdateSqlDtdDatabaseHealthCheckStateAsync();

                    await UpdateSqlInstallerDatabaseHealthCheckStateAsync();

                    await UpdateSqlAuditHistoryDatabaseHealthCheckStateAsync();

                    // These checks run concurrently and share only the concurrent dictionary,
                    // which each writes through AddOrUpdate. An exception escaping any of them
                    // surfaces here after all have finished and sends the run to the catch, which
                    // marks it FailedToComplete.
                    await Task.WhenAll(new List<Task>
                    {
                        UpdateSettingsValidityAsync(),
                        UpdateSystemServiceHealthCheckStatesAsync(),
                        UpdateAllProtocolAdapterHealthCheckStatesAsync(),
                        UpdateGlobalProxyServiceHealthCheckStateAsync(),
                        UpdateXsightHealthCheckStateAsync(),
                        UpdateGoogleCloudPubSubHealthCheckStateAsync(),
                        UpdateIdentityHealthCheckStateAsync(),
                        UpdateCloudLinkHealthCheckStateAsync(),
                        UpdateLdapHealthCheckStateAsync(),
                        UpdateSamlHealthCheckStateAsync()
                    }).ConfigureAwait(false);

                    // Certificate IsActive flags are updated only after every check has refreshed
                    // its entries' certificate lists.
                    await FormatComponentCertificateStatusAsync(context).ConfigureAwait(false);
                    Log.Information("Finished system health check");
                    currentlyRunningStatus = HealthCheckRunStatus.Complete;

                }
            }
            catch (Exception exc)
            {
                Log.Error(exc, "Exception occurred when running system health check: {EMessage}",
                    exc.Message);
                currentlyRunningStatus = HealthCheckRunStatus.FailedToComplete;
            }

            // Disposed after the catch, so it is released whether or not the checks threw.
            context.Dispose();

            // Cancelling and disposing ends this run's token source; the next run creates a new
            // one.
            HealthCheckCancellationTokenSource.Cancel();
            HealthCheckCancellationTokenSource.Dispose();
            lock (healthStatusViewLocker)
            {
                var now = DateTime.UtcNow;
                // The final status and one shared timestamp are written for both Timestamp and
                // LastCompletionTime.
                OverallHealthStatus.RunningStatus = currentlyRunningStatus;
                OverallHealthStatus.Timestamp = now;
                OverallHealthStatus.LastCompletionTime = now;
                if (HealthCheckStatuses is not null)
                {
                    // Clears the pending flag on every entry, including states created during this
                    // run.
                    HealthCheckStatuses.DoForEach(kvp => kvp.Value.CheckingInProgress = false);
                    var subComponentHealthStates = OrderAndFilterSubComponentHealthStates(HealthCheckStatuses.Values);
                    UpdatePaVersionAndStateInfo(subComponentHealthStates);
                    OverallHealthStatus.SubComponentHealthStates = subComponentHealthStates;
                }
            }

            // Save failures are logged inside and never thrown, so the timer restart below is
            // still reached when saving fails.
            await SaveHealthStateAsync().ConfigureAwait(false);
            // Because AutoReset is false, the next automatic run starts five minutes after this
            // point.
            autoRunTimer!.Start();
        }
        finally
        {
            // Released in finally, so a run that fails or throws still lets the next
            // TryStartHealthCheckInternal succeed.
            HealthCheckSemaphore.Release();
        }

    }

    /// <summary>
    /// For all certficates with a thumbprint, updates IsActive to true 
    /// only for newest with Root or Ms names, all other with thumbprint 
    /// set to false except Ms Https cert which is not written in ConnectedComponentCertificates table.
    /// Called after Health check ran at least once
    /// </summary>
    private async Task FormatComponentCertificateStatusAsync(ApplicationDbContext context)
    {
        // Builds (thumbprint, component type) pairs from every dictionary entry's certificate
        // list. The component type comes from parsing the dictionary key, and External
        // certificates are skipped unless the key parses to FileStoreService.
        Log.Information("IsActive status update starting for all certificates in health check");
        // Gather all the certificate names according to new naming scheme
        List<(string certThumbprint, ComponentType? componentType)> CertNameComponentTypeList = HealthCheckStatuses.SelectMany(kvp =>
        {
            // An entry with a null or empty certificate list contributes nothing.
            var (key, value) = kvp;
            var certList = value.CertificateList;
            if (certList == null || certList.Count == 0)
                return new List<(string certThumbprint, ComponentType? componentType)>();

            // A key that parses as a ComponentType gives that type, for example the main database
            // key SQL; any other key gives null.
            ComponentType? componentType = Enum.TryParse(typeof(ComponentType), key, out var parsed) ? (ComponentType)parsed : null;
            return certList
                .Where(x => x != null)
                .Where(x => x.CertificateType != CertificateType.External || componentType == ComponentType.FileStoreService)
                .Select(x => (x.Thumbprint, componentType));
        }).ToList();

        // The server's current HTTPS certificate is appended with the ManagementServer type,
        // whatever the dictionary holds.
        X509Certificate2? msHttpCert = CertificateService!.RunTimeHttpsCertificateSelector(null, null);
        CertNameComponentTypeList.Add((msHttpCert.Thumbprint, ComponentType.ManagementServer));

        // Uses the run's shared context; the certificate service applies the IsActive rule
        // described in the summary above.
        await CertificateService.UpdateIsActiveForAllConnectedCertificatesAsync(context, CertNameComponentTypeList, true);

        // Prepare overall cert names and expiry dates for this MS instance
        List<CertificateData> CertList = new List<CertificateData>();
        // The overall view is refreshed from the cluster list, the current HTTPS certificate and
        // the JWT signing certificate. The communication service's certificates, included in Run,
        // are not read again here; their entries remain unless a new certificate with the same
        // protocol and type overwrites them.
        CertList.AddRange(this.ClusterOrchestrationService.GetCertificateList());

        CertificateData Cert = msHttpCert.MapToCertificateData(ComponentType.ManagementServer, CertificateType.server, Protocol.Http, this.msPort, false);

        CertList.Add(Cert);
        CertList.Add(JwtService.GetSigningCertData());
        UpdateCertificateStatusForOverallHealthState(CertList);
    }

    /// <summary>
    /// Update or add certificates if they don't exist
    /// </summary>
    /// <param name="newCertList"></param>
    private void UpdateCertificateStatusForOverallHealthState(IEnumerable<CertificateData> newCertList)
    {
        // Runs under the view lock because GetHealthStatus may be cloning this list at the same
        // time.
        lock (this.healthStatusViewLocker)
        {
            List<CertificateData> oldCertList = OverallHealthStatus.CertificateList;

            foreach (CertificateData newCert in newCertList)
            {
                CertificateData? cert = oldCertList.FirstOrDefault(c => c.Protocol == newCert.Protocol && c.CertificateType == newCert.CertificateType);
                if (cert != null)
                {
                    cert.Thumbprint = newCert.Thumbprint;
                    cert.ExpiryDate = newCert.ExpiryDate;
                }
                else
                {
                    oldCertList.Add(newCert);
                }
            }

            OverallHealthStatus.CertificateList = oldCertList;
        }
    }

    /// <summary>
    /// Update Root and MS certificate thumbprints and expiry dates after settings were saved.
    /// </summary>
    public void UpdateCertificateStatusForMS(
        string rootCertificateThumbprint,
        DateTimeOffset rootCertificateExpiryDate,
        string msCertificateThumbprint,
        DateTimeOffset msCertificateExpiryDate,
        Protocol protocol)
    {
        // Only the first entry matching the protocol is changed, and nothing is added when none
        // matches. For Mqtt, the first Mqtt entry gets the MS values and the first Http entry gets
        // the root values. For Http, the first Http entry gets the MS values and the root
        // arguments are ignored.
        lock (this.healthStatusViewLocker)
        {
            List<CertificateData> CertList = OverallHealthStatus.CertificateList;

            CertificateData? newMsHttpsCert = CertList.FirstOrDefault(x => x.Protocol == protocol);

            if (newMsHttpsCert != null)
            {
                newMsHttpsCert.Thumbprint = msCertificateThumbprint;
                newMsHttpsCert.ExpiryDate = msCertificateExpiryDate;
            }

            if (protocol == Protocol.Mqtt)
            {
                if (CertList.FirstOrDefault(x => x.Protocol == Protocol.Http) is { } newRootHttpCert)
                {
                    newRootHttpCert.Thumbprint = rootCertificateThumbprint;
                    newRootHttpCert.ExpiryDate = rootCertificateExpiryDate;
                }
            }

            OverallHealthStatus.CertificateList = CertList;
        }
    }

    /// <summary>
    /// Only when Debug logging is enabled, logs serialized diagnostic reports from the action
    /// scheduler and the workflow scheduler. Each report has its own try, so one failing is logged
    /// as an error without skipping the other or failing the run.
    /// </summary>
    private async Task GetDiagnosticReportsIfRequiredAsync()
    {
        if (Log.IsEnabled(Serilog.Events.LogEventLevel.Debug))
        {
            try
            {
                var report = JsonSerializer.Serialize(await this.ActionScheduler.GetDiagnosticReportAsync());
                Log.Debug("Action Scheduler diagnostic report: {report}", report);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to get diagnostic info about Action Scheduler");
            }

            try
            {
                var report = JsonSerializer.Serialize(this.WorkflowSchedulerService.GetDiagnosticReport());
                Log.Debug("Workflow Scheduler diagnostic report: {report}", report);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to get diagnostic info about Workflow Scheduler Service");
            }
        }
    }

    /// <summary>
    /// Loads all settings with a list that GetAllSettings fills with the settings it could not
    /// retrieve. A non-empty list marks the state failed, notifies browsers, and logs each failing
    /// setting's name, error code and parameter. An exception marks the state failed without
    /// setting ErrorMessage.
    /// </summary>
    private async Task UpdateSettingsValidityAsync()
    {
        using var context = MsDbContextFactory.CreateNewApplicationDbContext();
        var healthCheckState = new HealthCheckState
        {
            ComponentId = $"{ComponentType.ManagementServerSettings}",
            ComponentType = ComponentType.ManagementServerSettings,
            Name = "Management Server Settings",
            Timestamp = DateTime.UtcNow
        };
        try
        {
            var invalidSettings = new List<SettingRetrievalError>();
            SettingsDatabaseService.GetAllSettings(context, invalidSettings);
            if (invalidSettings.Any())
            {
                healthCheckState.Status = false;
                // Pluralized count: 1 gives "1 invalid setting", 3 gives "3 invalid settings".
                healthCheckState.ErrorMessage =
                    $"{invalidSettings.Count} invalid setting{(invalidSettings.Count > 1 ? "s" : "")}";
                var builder = new StringBuilder("Invalid setting(s) found:\n");
                foreach (var setting in invalidSettings)
                {
                    builder.AppendLine($"{setting.Name}: {setting.ErrorCode}  {setting.Parameter}");
                }

                BrowserNotificationService.SendSettingsCorruptedNotifcation(invalidSettings);
                Log.Error(builder.ToString());
            }
            else
            {
                healthCheckState.Status = true;
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Exception when checking Management Server Settings validity");
            healthCheckState.Status = false;
        }

        // Stored under its ComponentId, which is the ManagementServerSettings type name.
        AddOrUpdateHealthCheckStateDictionary(healthCheckState.ComponentId, healthCheckState);
    }

    /// <summary>
    /// Timer callback on a thread-pool thread. It only starts a background run, and that run stops
    /// and restarts the timer itself.
    /// </summary>
    private void RunHealthCheckTimerEvent(object? source, ElapsedEventArgs e)
    {
        RunHealthCheckAtBackground();

    }

    /// <summary>
    /// Checks the file store and the logging service in parallel. The URL service builds the file
    /// store address with the "cm/api" suffix, while the logging service address is taken as
    /// configured.
    /// </summary>
    private async Task UpdateSystemServiceHealthCheckStatesAsync()
    {
        var fileStoreApiBaseAddress = this.MsUrlService.GetFileStoreBaseUrl("cm/api");
        var loggingServiceApiBaseAddress = MSParameterInfo.LoggingServiceAddress;

        await Task.WhenAll(new List<Task>
        {
            GetAndUpdateServiceHealthCheckStateWithHttpClient(fileStoreApiBaseAddress, ComponentType.FileStoreService),
            GetAndUpdateServiceHealthCheckStateWithHttpClient(loggingServiceApiBaseAddress, ComponentType.LoggingService)
        }).ConfigureAwait(false);

    }

    /// <summary>
    /// On success, the per-service method has already written its states and this returns early. On
    /// any failure, every existing entry of the component type is marked failed with the error and
    /// a fresh timestamp; if none exists, a placeholder is added. An empty address skips the
    /// request and reports the service as not installed or not initialized.
    /// </summary>
    private async Task GetAndUpdateServiceHealthCheckStateWithHttpClient(string serviceUri,
        ComponentType componentType)
    {
        string? errorMessage;
        bool isServiceUriAvailable = !string.IsNullOrEmpty(serviceUri);
        // The host is read from the absolute form of the URI. A non-empty value that is not an
        // absolute URI throws here, before the try, and the exception propagates through the
        // caller's Task.WhenAll.
        string? hostAddress = isServiceUriAvailable ? new Uri(new Uri(serviceUri).AbsoluteUri).Host : null;

        if (isServiceUriAvailable)
        {
            try
            {
                Log.Debug("Sending health check request to {HostAddress} for component type {S}", hostAddress, componentType.ToString());
                // The retry helper gets the chosen method, a one-second interval and 3 as the
                // attempt count. A method reports failure by throwing; an AggregateException from
                // the helper is reported with its last inner exception's message.
                await Common.Retry.DoAsync(componentType == ComponentType.FileStoreService
                    ? GetAndUpdateFileStoreServiceHealthCheckAsync
                    : GetAndUpdateLoggingServiceHealthCheckAsync,
                    TimeSpan.FromSeconds(1), 3);

                Log.Debug("HealthCheck for: {ComponentType} on host: {ServiceUri} was successful", componentType, serviceUri);
                return;
            }
            catch (JsonException ex)
            {
                errorMessage = "Failed to deserialize response payload: " + ex.Message;
            }
            catch (AggregateException e)
            {
                Log.Error(e, "Failed to connect to service after {I} Attempts: ", 3);
                var lastException = e.InnerExceptions.Last();
                errorMessage = "Failed to connect to service: " + lastException.Message;
            }
            catch (Exception exc)
            {
                errorMessage = "Failed to connect to service: " + exc.Message;
            }
        }
        else
        {
            errorMessage = "Service is not installed or not initialized";
        }

        // Failure is applied to all entries of this type, which for the file store may be several
        // sub-component entries left by an earlier success.
        var previousHealthCheckState = this.HealthCheckStatuses.Values.Where(state => state.ComponentType == componentType);
        if (!previousHealthCheckState.IsNullOrEmpty())
        {
            previousHealthCheckState.DoForEach(previousState =>
            {
                previousState.Status = false;
                previousState.ErrorMessage = errorMessage;
                previousState.Timestamp = DateTime.UtcNow;
                previousState.CheckingInProgress = false;
            });
        }
        else
        {
            // The ComponentId is the type, a hyphen and the host when an address was configured,
            // but the dictionary key is the bare type name. That matches the key
            // GetAndUpdateFileStoreServiceHealthCheckAsync removes on success.
            var healthCheckState = new HealthCheckState
            {
                ComponentId = isServiceUriAvailable ? componentType + "-" + hostAddress : componentType.ToString(),
                ComponentType = componentType,
                Name = componentType.ToString(),
                Address = hostAddress,
                Status = false,
                ErrorMessage = errorMessage
            };

            AddOrUpdateHealthCheckStateDictionary(healthCheckState.ComponentType.ToString(), healthCheckState);
        }
    }

    /// <summary>
    /// Throws when the client returns no states, so the retry helper sees a failure. On success it
    /// removes the FileStoreService placeholder key and stores each returned state under its own
    /// ComponentId.
    /// </summary>
    private async Task GetAndUpdateFileStoreServiceHealthCheckAsync()
    {
        (HealthCheckState[]? healthCheckStates, string errorMessage) =
            await FileStoreClient.GetHealthCheckStateAsync();

        if (!healthCheckStates.Any())
        {
            throw new Exception(errorMessage);
        }

        RemoveFromHealthCheckStateDictionary(ComponentType.FileStoreService.ToString());

        foreach (var component in healthCheckStates!)
        {
            AddOrUpdateHealthCheckStateDictionary(component.ComponentId, component);
        }
    }

    /// <summary>
    /// Passes the run's cancellation token. A null state throws with the client's error message, so
    /// the caller retries and then reports it. A result is keyed by its own component type name.
    /// </summary>
    private async Task GetAndUpdateLoggingServiceHealthCheckAsync()
    {
        var (healthCheckState, errorMessage) = await this.LoggingServiceApiClient.GetHealthCheckStateAsync(this.HealthCheckCancellationTokenSource.Token).ConfigureAwait(false);
        if (healthCheckState == null)
        {
            throw new Exception(errorMessage);
        }

        AddOrUpdateHealthCheckStateDictionary(healthCheckState.ComponentType.ToString(), healthCheckState);
    }

    /// <summary>
    /// Reads adapters from the database while bypassing the cache and removes stale adapter entries
    /// and all MQTT instance entries. It then records cluster entries directly and sends a health
    /// request to every other adapter. Finally it polls until every response has arrived, 120 s
    /// pass, or the run token is cancelled.
    /// </summary>
    private async Task UpdateAllProtocolAdapterHealthCheckStatesAsync()
    {
        using var context = MsDbContextFactory.CreateNewApplicationDbContext();
        var protocolAdapters = this.ProtocolAdaptersService.GetProtocolAdaptersIgnoreCache(context);
        // In standby mode, only adapters connected to this instance are checked, plus all cluster
        // entries.
        if (ClusterOrchestrationService.IsStandbyMode)
        {
            //Loads current instance connected to PA for Standby
            var currentClusterMSConnectedPas = await this.ClusterOrchestrationService.ConnectedProtocolAdaptersAsync()
                .ConfigureAwait(false);

            var standByModeConnectedPasIds = currentClusterMSConnectedPas.Select(x => x.ConnectedPaComponentId);

            protocolAdapters = protocolAdapters.Where(x => standByModeConnectedPasIds.Contains(x.InternalId) || x.IsCluster()).ToList();
        }
        // Removal happens before requests go out, so entries written by this run's responses are
        // not removed.
        RemoveDeletedProtocolAdaptersIfAny(protocolAdapters);
        // MQTT server instance entries are recreated only from this run's adapter responses, so
        // instances no longer reported disappear.
        RemoveAllMqttServerInstances();

        foreach (var pa in protocolAdapters)
        {
            // A cluster entry is not queried; it is recorded as healthy, with its own Id as
            // ClusterProtocolAdapterId.
            if (pa.ClusterRole == Connect.Common.Clusterization.ProtocolAdapterClusterRole.Cluster)
            {
                var healthCheckState = new HealthCheckState
                {
                    ComponentId = pa.InternalId,
                    ComponentType = pa.ComponentType,
                    Name = pa.Name,
                    Address = pa.Address,
                    Timestamp = DateTime.UtcNow,
                    ClusterRole = Connect.Common.Clusterization.ProtocolAdapterClusterRole.Cluster,
                    ClusterProtocolAdapterId = pa.Id,
                    Status = true
                };

                AddOrUpdateHealthCheckStateDictionary(pa.InternalId, healthCheckState);
            }
            else
            {
                // Sends are awaited one adapter at a time; responses can start arriving through
                // the listener before this loop finishes.
                await SendProtocolAdapterHealthCheckStateActionAsync(pa);
            }
        }

        // Polls every 2 s while the listener removes entries as responses arrive. On timeout or
        // cancellation, each remaining request becomes a timed-out error state, and the map is
        // cleared in finally so late responses are no longer matched.
        var sw = new Stopwatch();
        sw.Start();
        while (!this.ActiveProtocolAdapterHealthCheckRequests.IsEmpty)
        {
            if (sw.ElapsedMilliseconds > ProtocolAdapterGlobalRequestTimeoutInMs || this.HealthCheckCancellationTokenSource.IsCancellationRequested)
            {
                try
                {
                    var keys = ActiveProtocolAdapterHealthCheckRequests.Keys.ToList();
                    foreach (var key in keys)
                    {
                        // TryRemove covers a response that removes the same entry between the
                        // ToList above and here; only an entry actually removed produces a
                        // timed-out state.
                        if (ActiveProtocolAdapterHealthCheckRequests.TryRemove(key, out var protocolAdapter))
                        {
                            var componentType = protocolAdapter.ComponentType;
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
                }
                catch (Exception e)
                {
                    Log.Error(e, "Exception occurred when attempting to create protocol adapter health check state after global timeout: {EMessage}", e.Message);
                }
                finally
                {
                    this.ActiveProtocolAdapterHealthCheckRequests.Clear();
                }
                break;
            }

            // The delay is not tied to the run token, so cancellation is seen at the next check,
            // up to 2 s later.
            await Task.Delay(2000);
        }
    }

    /// <summary>
    /// Compares adapter InternalIds from the database with the ComponentIds of adapter-type entries
    /// and removes the extras, using each ComponentId as the dictionary key. Removal runs only when
    /// the database list is shorter. Example: entries A, B, C against database A, B removes C,
    /// while entries A, B against database A, D removes nothing.
    /// </summary>
    private void RemoveDeletedProtocolAdaptersIfAny(IEnumerable<Connect.ManagementServer.DataStructures.SystemComponentEntities.ProtocolAdapter> protocolAdapters)
    {
        var paList = protocolAdapters.Select(x => x.InternalId).ToList();
        var paHealthCheckList = this.HealthCheckStatuses.Where(x => IsProtocolAdapter(x.Value.ComponentType)).Select(x => x.Value.ComponentId).ToList();
        if (paList.Count() < paHealthCheckList.Count()) // need to delete PAs not in db anymore
        {
            var paToDelete = paHealthCheckList.Except(paList).ToList();
            foreach (var pa in paToDelete)
            {
                RemoveFromHealthCheckStateDictionary(pa);
            }
        }
    }

    /// <summary>
    /// Removes every MQTT server instance entry by its key.
    /// </summary>
    private void RemoveAllMqttServerInstances()
    {
        var mqttList = this.HealthCheckStatuses.Where(s => s.Value.ComponentType == ComponentType.MqttServerInstance).ToList();
        foreach (var mqtt in mqttList)
        {
            RemoveFromHealthCheckStateDictionary(mqtt.Key);
        }
    }

    /// <summary>
    /// Builds a high-priority GetHealthState action wrapped for the transaction engine, with a
    /// fresh request ID. The pending entry is registered before sending so a quick response can
    /// find it; GetOrAdd keeps any entry already present under the same key.
    /// </summary>
    private async Task SendProtocolAdapterHealthCheckStateActionAsync(Connect.ManagementServer.DataStructures.SystemComponentEntities.ProtocolAdapter protocolAdapter)
    {
        var action = this.ActionCreationService.CreateAction(GetProtocolAdapterHealthCheckStateActionId, GetProtocolAdapterHealthCheckStateActionId, Common.ProcessingPriorities.Priorities.High);
        // The adapter's response must carry this ID back for the listener to accept it.
        var requestId = RequestIdHelper.GetNextRequestId();
        var incomingTransactionEngineMessage = new IncomingTransactionEngineMessage()
        {
            ProtocolAdapterAction = new ProtocolAdapterActionInvocation()
            {
                Action = action,
                RequestId = requestId,
                ProtocolAdapterId = protocolAdapter.InternalId,
                ActionTrackingInfo = new ActionTrackingInfo()
            }
        };

        this.ActiveProtocolAdapterHealthCheckRequests.GetOrAdd((protocolAdapter.InternalId, requestId), protocolAdapter);
        await this.CommunicationService.SendMsgToTransactionEngineAsync(incomingTransactionEngineMessage);
    }

    /// <summary>
    /// Listener for adapter responses. A response is processed only if its (InternalId, RequestId)
    /// pair is still pending; processing removes that entry so the wait loop can end. A non-object
    /// payload becomes an error state, and an object payload is read as a dictionary of
    /// sub-component states. Exceptions are logged, not thrown.
    /// </summary>
    public void UpdateProtocolAdapterHealthCheckState(ApplicationDbContext context, ProtocolAdapterHealthCheckState protocolAdapterHealthCheckState)
    {
        // A null response is logged and dropped; its pending entry stays until the wait loop times
        // out.
        if (protocolAdapterHealthCheckState == null)
        {
            Log.Error("Received empty health check response from a protocol adapter");
            return;
        }

        try
        {
            // A response arriving after a timeout has cleared the pending map, or carrying an
            // unknown request ID, fails here and is ignored with a warning.
            if (!this.ActiveProtocolAdapterHealthCheckRequests.TryRemove((protocolAdapterHealthCheckState.ProtocolAdapterInternalId, protocolAdapterHealthCheckState.RequestId), out var protocolAdapter))
            {
                Log.Warning("Unexpected health check response from protocol adapter {ProtocolAdapterInternalId} with request id {RequestId} ignored", protocolAdapterHealthCheckState.ProtocolAdapterInternalId, protocolAdapterHealthCheckState.RequestId);
                return;
            }

            var componentType = protocolAdapter.ComponentType;
            // A payload that is not a JSON object is treated as an error. When it is a JSON
            // string, its text is appended; for example, the string busy gives "Failed to retrieve
            // health check information from PA: busy".
            if (protocolAdapterHealthCheckState.HealthCheckStateResponse is not JsonObject)
            {
                var errorText = string.Empty;
                if (protocolAdapterHealthCheckState.HealthCheckStateResponse is JsonValue jsonValue && jsonValue.TryGetValue(out string jsonValueStr))
                {
                    errorText = $": {jsonValueStr}";
                }

                var healthCheckState = new HealthCheckState
                {
                    ComponentId = protocolAdapter.InternalId,
                    ComponentType = componentType,
                    Name = protocolAdapter.Name,
                    Address = protocolAdapter.Address,
                    Timestamp = DateTime.UtcNow,
                    ClusterRole = protocolAdapter.ClusterRole,
                    ClusterProtocolAdapterId = protocolAdapter.ClusterProtocolAdapterId,
                    ErrorMessage = "Failed to retrieve health check information from PA" + errorText,
                };
                AddOrUpdateHealthCheckStateDictionary(protocolAdapter.InternalId, healthCheckState);

                // For a framework adapter, the WindowsHost entry that shares its ComponentId is
                // also marked failed, with the same detail text.
                if (healthCheckState.ComponentType == ComponentType.ProtocolAdapterFramework)
                {
                    // When no WindowsHost entry matches, FirstOrDefault returns the default pair
                    // whose Key is null, which the next check detects.
                    var PAFmxRelatedWhrEntry = HealthCheckStatuses.FirstOrDefault(kvp => kvp.Value.ComponentType == ComponentType.WindowsHost && kvp.Value.ComponentId == healthCheckState.ComponentId);
                    if (PAFmxRelatedWhrEntry.Key != null)
                    {
                        PAFmxRelatedWhrEntry.Value.Status = false;
                        PAFmxRelatedWhrEntry.Value.Timestamp = DateTime.UtcNow;
                        PAFmxRelatedWhrEntry.Value.CheckingInProgress = false;
                        PAFmxRelatedWhrEntry.Value.ErrorMessage = "Failed to retrieve health check information from WHR" + errorText;
                        AddOrUpdateHealthCheckStateDictionary(PAFmxRelatedWhrEntry.Key, PAFmxRelatedWhrEntry.Value);
                    }
                }
                return;
            }
            try
            {
                // Each pair is one sub-component. WindowsHost states are renamed after the adapter
                // and kept under their own key. MQTT instances get a key suffixed with the adapter
                // InternalId and that InternalId as ComponentId, so ordering places them under the
                // adapter. Adapter-type states take the adapter's name and cluster data and are
                // keyed by its InternalId.
                foreach (var kvp in JsonSerializer.Deserialize<Dictionary<string, HealthCheckState>>(
                    protocolAdapterHealthCheckState.HealthCheckStateResponse, JsonSerializerOptions)!)
                {
                    var componentIdInPaSubcomponents = kvp.Key;
                    var deserializedHealthCheckState = kvp.Value;
                    if (deserializedHealthCheckState.ComponentType == ComponentType.WindowsHost)
                    {
                        deserializedHealthCheckState.Name =
                            $"{protocolAdapter.Name}-{ComponentType.WindowsHost}";
                    }
                    else if (deserializedHealthCheckState.ComponentType == ComponentType.MqttServerInstance)
                    {
                        // Example: key mqtt1 from adapter pa7 becomes mqtt1-pa7, which keeps
                        // instances from different adapters apart while their ComponentId points
                        // at pa7.
                        componentIdInPaSubcomponents = kvp.Key + "-" + protocolAdapter.InternalId;
                        deserializedHealthCheckState.Name = $"{protocolAdapter.Name}-{ComponentType.MqttServerInstance}";
                        deserializedHealthCheckState.ComponentId = protocolAdapter.InternalId;
                    }
                    else if (IsProtocolAdapter(deserializedHealthCheckState.ComponentType))
                    {
                        deserializedHealthCheckState.Name = protocolAdapter.Name;
                        deserializedHealthCheckState.ClusterRole = protocolAdapter.ClusterRole;
                        deserializedHealthCheckState.ClusterProtocolAdapterId = protocolAdapter.ClusterProtocolAdapterId;
                        componentIdInPaSubcomponents = protocolAdapter.InternalId;
                    }
                    AddOrUpdateHealthCheckStateDictionary(componentIdInPaSubcomponents, deserializedHealthCheckState);
                }
            }
            catch (Exception e)
            {
                // A deserialization failure replaces the adapter's entry with an error state;
                // sub-components already stored from this payload stay in the dictionary.
                var healthCheckState = new HealthCheckState
                {
                    ComponentId = protocolAdapter.InternalId,
                    ComponentType = componentType,
                    Name = protocolAdapter.Name,
                    Address = protocolAdapter.Address,
                    ClusterRole = protocolAdapter.ClusterRole,
                    ClusterProtocolAdapterId = protocolAdapter.ClusterProtocolAdapterId,
                    ErrorMessage = "Failed to deserialize health check information from PA: " + e.Message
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
    /// Retries every 2 s until the database exists and the Devices lookup succeeds, until 15 s
    /// pass, or until the run token is cancelled. A schema-mismatch error stops at once, while
    /// other exceptions and Exists returning false are retried. The state's key is SQL and its
    /// ComponentId is SQL, a hyphen and the host name.
    /// </summary>
    private async Task<bool> UpdateSqlMainDatabaseHealthCheckState()
    {
        var healthCheckState = new HealthCheckState
        {
            ComponentId = ComponentType.SQL + "-" + this.MsHostAddress,
            ComponentType = ComponentType.SQL,
            Name = ComponentType.SQL + " (Management Server)",
            Address = MSParameterInfo.SqlServerName
        };

        var sw = new Stopwatch();
        sw.Start();
        using var context = MsDbContextFactory.CreateNewApplicationDbContext();
        var retrying = true;
        // If the token is already cancelled, the loop never runs and the time-limit message is
        // stored. Timing example: attempts fall near 0, 2, 4 … 14 and 16 s; after the one near 16
        // s, elapsed time exceeds 15000 ms and retrying stops, roughly nine attempts.
        while (retrying && !HealthCheckCancellationTokenSource.IsCancellationRequested)
        {
            try
            {
                if (context.Exists())
                {
                    //check the devices table as an indicator of db access.
                    context.Devices.Find(1);
                    healthCheckState.Status = true;
                    healthCheckState.Timestamp = DateTime.UtcNow;
                    AddOrUpdateHealthCheckStateDictionary(healthCheckState.ComponentType.ToString(), healthCheckState);
                    return true;
                }
            }
            catch (InvalidOperationException e) when (e.Message.Contains("context has changed since the database was created"))
            {
                //do not retry if invalid operations exception about database not being up to date is observed
                healthCheckState.ErrorMessage = "Could not connect to Database at " + MSParameterInfo.SqlConnectionStringMain.connectionStringLoggable + ": " + e.Message;
                healthCheckState.Timestamp = DateTime.UtcNow;
                AddOrUpdateHealthCheckStateDictionary(healthCheckState.ComponentType.ToString(), healthCheckState);
                return false;
            }
            catch (Exception)
            {
                // ignored
            }

            if (sw.ElapsedMilliseconds > SqlDatabaseConnectionTimeoutInMs)
            {
                retrying = false;
            }
            else
            {
                await Task.Delay(2000);
            }
        }


        // Reached after the deadline or on cancellation; either way the message names the 15000 ms
        // limit.
        healthCheckState.ErrorMessage = $"Failed to connect to Database at {MSParameterInfo.SqlConnectionStringMain.connectionStringLoggable} after {SqlDatabaseConnectionTimeoutInMs} milliseconds of trying";
        healthCheckState.Timestamp = DateTime.UtcNow;
        AddOrUpdateHealthCheckStateDictionary(healthCheckState.ComponentType.ToString(), healthCheckState);
        return false;
    }
    /// <summary>
    /// Each secondary probe builds a ComponentId from SQL, a database label, a hyphen and the host:
    /// for host ms1 this gives SQLDeviceHistory-ms1. It is stored under that ComponentId, so the
    /// four probes never collide with each other or with the main SQL key.
    /// </summary>
    private async ValueTask UpdateSqlDeviceHistoryDatabaseHealthCheckStateAsync()
    {
        var healthCheckState = new HealthCheckState
        {
            ComponentId = ComponentType.SQL + "DeviceHistory-" + this.MsHostAddress,
            ComponentType = ComponentType.SQL,
            Name = ComponentType.SQL + " (Device History)",
            Address = MSParameterInfo.SqlServerName
        };

        // The table statistics call serves only as a connectivity probe; its result is discarded.
        await UpdateDatabaseHealthCheckStateAsync(() => HistoricalStateDatabaseService.GetTableStats(), healthCheckState, MSParameterInfo.SqlConnectionStringHistorical.connectionStringLoggable);
    }

    private async ValueTask UpdateSqlDtdDatabaseHealthCheckStateAsync()
    {
        var healthCheckState = new HealthCheckState
        {
            ComponentId = ComponentType.SQL + "DTD-" + this.MsHostAddress,
            ComponentType = ComponentType.SQL,
            Name = ComponentType.SQL + " (Device Type Definitions)",
            Address = MSParameterInfo.SqlServerName
        };

        await UpdateDatabaseHealthCheckStateAsync(() => DeviceTypesService.GetTableStats(), healthCheckState, MSParameterInfo.SqlConnectionStringDtd.connectionStringLoggable);
    }

    private async ValueTask UpdateSqlInstallerDatabaseHealthCheckStateAsync()
    {
        var healthCheckState = new HealthCheckState
        {
            ComponentId = ComponentType.SQL + "Installer-" + this.MsHostAddress,
            ComponentType = ComponentType.SQL,
            Name = ComponentType.SQL + " (Installer)",
            Address = MSParameterInfo.SqlServerName
        };

        await UpdateDatabaseHealthCheckStateAsync(() => InstallerService.GetTableStats(), healthCheckState, MSParameterInfo.SqlConnectionStringInstaller.connectionStringLoggable);
    }


    private async ValueTask UpdateSqlAuditHistoryDatabaseHealthCheckStateAsync()
    {
        var healthCheckState = new HealthCheckState
        {
            ComponentId = ComponentType.SQL + "AuditLoggingHistory-" + this.MsHostAddress,
            ComponentType = ComponentType.SQL,
            Name = ComponentType.SQL + " (Audit Logging History)",
            Address = MSParameterInfo.SqlServerName
        };

        await UpdateDatabaseHealthCheckStateAsync(() => AuditLoggingService.GetTableStatsAsync(), healthCheckState, MSParameterInfo.SqlConnectionStringHistorical.connectionStringLoggable);
    }

    /// <summary>
    /// Awaits the probe and records success; on any exception it records failure with the state's
    /// name, the given loggable connection string and the exception text. Either way, the state is
    /// stored under its ComponentId.
    /// </summary>
    private async ValueTask UpdateDatabaseHealthCheckStateAsync<T>(Func<ValueTask<T>> testMethod, HealthCheckState healthCheckState, string dbLogTrackingId)
    {
        try
        {
            await testMethod();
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
    /// Synchronous counterpart for a probe that returns nothing; the outcome handling is the same.
    /// </summary>
    private void UpdateDatabaseHealthCheckState(System.Action testMethod, HealthCheckState healthCheckState, string dbLogTrackingId)
    {
        try
        {
            testMethod();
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
    /// A missing or disabled configuration is raised as FailedOperationException and caught below
    /// as a disabled state; a FailedOperationException from CheckHealthStatus lands there too.
    /// UnavailableServiceException marks a failure that is not disabled, and other exceptions
    /// propagate to the run.
    /// </summary>
    private async Task UpdateXsightHealthCheckStateAsync()
    {
        using var context = MsDbContextFactory.CreateNewApplicationDbContext();
        var healthCheckState = new HealthCheckState
        {
            ComponentId = $"{ComponentType.DratavoXSight}",
            ComponentType = ComponentType.DratavoXSight,
            Name = "DRATAVO XSight",
        };

        try
        {
            var xsightConfig = this.XsightTicketService.GetEnabledXsightConfig(context);
            // Address is set before the checks so failure messages can include it; it stays null
            // when no configuration exists.
            healthCheckState.Address = xsightConfig?.Url;

            if (xsightConfig == null)
            {
                var exceptionMessage = "Xsight server configuration is missing.";
                Log.Error(exceptionMessage);
                throw new FailedOperationException(ErrorCode.UnAvailableServiceXsight, exceptionMessage);
            }

            if (!xsightConfig.Enabled)
            {
                var exceptionMessage = "Xsight server is disabled.";
                Log.Debug(exceptionMessage);
                throw new FailedOperationException(ErrorCode.UnAvailableServiceXsight, exceptionMessage);
            }

            await XsightTicketService.CheckHealthStatus(context);
            healthCheckState.Status = true;
            healthCheckState.Timestamp = DateTime.UtcNow;
        }
        catch (UnavailableServiceException ex)
        {
            healthCheckState.Status = false;
            healthCheckState.Timestamp = DateTime.UtcNow;
            healthCheckState.ErrorMessage = "Failed to connect Dratavo Xsight at " + healthCheckState.Address + " : " + ex.Message;
        }
        catch (FailedOperationException ex)
        {
            healthCheckState.Disabled = true;
            healthCheckState.Status = false;
            healthCheckState.Timestamp = DateTime.UtcNow;
            healthCheckState.ErrorMessage = "Disabled configuration : " + ex.Message;
        }

        AddOrUpdateHealthCheckStateDictionary(healthCheckState.ComponentId, healthCheckState);
    }

    /// <summary>
    /// Tests the saved credentials. EntityNotFoundException is reported as disabled configuration,
    /// and any other exception as a failure carrying its message.
    /// </summary>
    private async Task UpdateGoogleCloudPubSubHealthCheckStateAsync()
    {
        var healthCheckState = new HealthCheckState()
        {
            ComponentId = $"{ComponentType.GoogleCloudPubSub}",
            ComponentType = ComponentType.GoogleCloudPubSub,
            Name = GoogleCloudPubSubName
        };

        try
        {
            await GoogleCloudPubSubService.TestSavedCredentialsAsync();
            healthCheckState.Status = true;
        }
        catch (EntityNotFoundException)
        {
            healthCheckState.Disabled = true;
            healthCheckState.Status = false;
            healthCheckState.ErrorMessage = DisabledConfigurationErrorText;
        }
        catch (Exception e)
        {
            healthCheckState.Status = false;
            healthCheckState.ErrorMessage = e.Message;
        }

        // Timestamp is set once, after every branch, including both failure paths.
        healthCheckState.Timestamp = DateTime.UtcNow;

        AddOrUpdateHealthCheckStateDictionary(healthCheckState.ComponentId, healthCheckState);
    }

    /// <summary>
    /// Settings are read outside the try, so an exception there propagates to the run. Disabled
    /// settings produce a disabled state without contacting the service. FailedServiceCallException
    /// gives a connection message with the address; other exceptions give a setup message.
    /// </summary>
    private async Task UpdateIdentityHealthCheckStateAsync()
    {
        using var context = this.MsDbContextFactory.CreateNewApplicationDbContext();
        var healthCheckState = new HealthCheckState
        {
            ComponentId = $"{ComponentType.DratavoIdentity}",
            ComponentType = ComponentType.DratavoIdentity,
            Name = "DRATAVO Identity",
        };
        // get identity settings
        var identitySettings = await this.IdentityService.GetSettingsAsync(context);
        if (identitySettings.Enabled)
        {
            try
            {
                healthCheckState.Address = identitySettings.IdentityUri;
                await this.IdentityService.CheckHealthStatus(context);
                healthCheckState.Status = true;
                healthCheckState.Timestamp = DateTime.UtcNow;
            }
            catch (FailedServiceCallException ex)
            {
                healthCheckState.Status = false;
                healthCheckState.Timestamp = DateTime.UtcNow;
                healthCheckState.ErrorMessage = "Failed to connect Dratavo Identity at " + healthCheckState.Address + " : " + ex.Message;
            }
            catch (Exception ex)
            {
                healthCheckState.Status = false;
                healthCheckState.Timestamp = DateTime.UtcNow;
                healthCheckState.ErrorMessage = $"Failed to set up {nameof(ComponentType.DratavoIdentity)} SDK or Resource client : "
                                                + ex.Message;
            }
        }
        else
        {
            healthCheckState.Disabled = true;
            healthCheckState.Status = false;
            healthCheckState.Timestamp = DateTime.UtcNow;
            healthCheckState.ErrorMessage = DisabledConfigurationErrorText;
        }

        AddOrUpdateHealthCheckStateDictionary(healthCheckState.ComponentId, healthCheckState);
    }

    /// <summary>
    /// Status mirrors the test's Accessible flag when a configuration exists; otherwise the state
    /// is disabled. The root certificate, when present, is attached in either case, so the
    /// certificate IsActive update sees it.
    /// </summary>
    private async Task UpdateLdapHealthCheckStateAsync()
    {
        using var context = this.MsDbContextFactory.CreateNewApplicationDbContext();
        var healthCheckState = new HealthCheckState
        {
            ComponentId = $"{ComponentType.Ldap}",
            ComponentType = ComponentType.Ldap,
            Name = LdapDirectoryName
        };

        try
        {
            var health = await this.LdapService.ConfigurationManager.TestAsync(context);
            if (health.ConfigurationExists)
            {
                // A null name from the test keeps the default label.
                healthCheckState.Name = health.Name ?? LdapDirectoryName;
                healthCheckState.Status = health.Accessible;
                healthCheckState.ErrorMessage = health.Error;
                healthCheckState.Address = health.Address;
            }
            else
            {
                healthCheckState.Disabled = true;
                healthCheckState.Status = false;
                healthCheckState.ErrorMessage = DisabledConfigurationErrorText;
            }

            var certificate = health.RootCertificate;
            if (certificate != null)
            {
                healthCheckState.CertificateList = new List<CertificateData> { certificate };
            }
        }
        catch (Exception ex)
        {
            healthCheckState.Status = false;
            healthCheckState.ErrorMessage = ex.Message;
        }

        // Timestamp is set once, after every branch, including the exception path.
        healthCheckState.Timestamp = DateTimeOffset.UtcNow;

        AddOrUpdateHealthCheckStateDictionary(healthCheckState.ComponentId, healthCheckState);
    }

    /// <summary>
    /// Same structure as the LDAP check, using SettingsExists from the SAML settings test and the
    /// identity provider label as its default name.
    /// </summary>
    private async Task UpdateSamlHealthCheckStateAsync()
    {
        using var context = this.MsDbContextFactory.CreateNewApplicationDbContext();
        var healthCheckState = new HealthCheckState
        {
            ComponentId = $"{ComponentType.GenericSAML}",
            ComponentType = ComponentType.GenericSAML,
            Name = IdentityProviderName
        };

        try
        {
            var health = await this.SamlLService.TestSamlSettingsAsync(context);
            if (health.SettingsExists)
            {
                healthCheckState.Name = health.Name ?? IdentityProviderName;
                healthCheckState.Status = health.Accessible;
                healthCheckState.ErrorMessage = health.Error;
                healthCheckState.Address = health.Address;
            }
            else
            {
                healthCheckState.Disabled = true;
                healthCheckState.Status = false;
                healthCheckState.ErrorMessage = DisabledConfigurationErrorText;
            }

            var certificate = health.RootCertificate;
            if (certificate != null)
            {
                healthCheckState.CertificateList = new List<CertificateData> { certificate };
            }
        }
        catch (Exception ex)
        {
            healthCheckState.Status = false;
            healthCheckState.ErrorMessage = ex.Message;
        }

        healthCheckState.Timestamp = DateTimeOffset.UtcNow;

        AddOrUpdateHealthCheckStateDictionary(healthCheckState.ComponentId, healthCheckState);
    }

    /// <summary>
    /// The proxy configuration is read outside the try. A null or disabled configuration is
    /// reported as disabled without testing. Otherwise, Address is recorded as address:port before
    /// the test so both failure messages can show it.
    /// </summary>
    private async Task UpdateGlobalProxyServiceHealthCheckStateAsync()
    {
        using var context = this.MsDbContextFactory.CreateNewApplicationDbContext();
        var healthCheckState = new HealthCheckState
        {
            ComponentId = $"{ComponentType.ProxyService}",
            ComponentType = ComponentType.ProxyService,
            Name = $"{ComponentType.ProxyService}"
        };

        // get proxy settings
        var proxySettings = this.GlobalProxyService.GetGlobalProxyConfig(context);
        if (proxySettings.IsNotNull() && proxySettings.Enabled)
        {
            try
            {
                healthCheckState.Address = $"{proxySettings.Address}:{proxySettings.Port}";
                await this.GlobalProxyService.TestGlobalProxyConfig(proxySettings).ConfigureAwait(false);
                healthCheckState.Status = true;
                healthCheckState.Timestamp = DateTime.UtcNow;
            }
            catch (FailedServiceCallException ex)
            {
                healthCheckState.Status = false;
                healthCheckState.Timestamp = DateTime.UtcNow;
                healthCheckState.ErrorMessage = $"Failed to connect {nameof(ComponentType.ProxyService)} Service at {healthCheckState.Address} : {ex.Message}";
            }
            catch (Exception ex)
            {
                healthCheckState.Status = false;
                healthCheckState.Timestamp = DateTime.UtcNow;
                healthCheckState.ErrorMessage = $"Failed to set up {nameof(ComponentType.ProxyService)} Service : "
                                                + ex.Message;
            }
        }
        else
        {
            healthCheckState.Disabled = true;
            healthCheckState.Status = false;
            healthCheckState.Timestamp = DateTime.UtcNow;
            healthCheckState.ErrorMessage = DisabledConfigurationErrorText;
        }

        AddOrUpdateHealthCheckStateDictionary(healthCheckState.ComponentId, healthCheckState);
    }

    /// <summary>
    /// The broker address comes from the server parameters, and a blank one means disabled. Address
    /// shows the URI authority, its host and port. A malformed address throws inside the try and
    /// goes through the general catch. An HttpRequestException that carries a status code includes
    /// that code in the message.
    /// </summary>
    private async Task UpdateCloudLinkHealthCheckStateAsync()
    {
        var healthCheckState = new HealthCheckState
        {
            ComponentId = $"{ComponentType.CloudLinkBroker}",
            ComponentType = ComponentType.CloudLinkBroker,
            Name = "DRATAVO Cloud Link Broker"
        };

        if (!string.IsNullOrWhiteSpace(MSParameterInfo.CloudLinkBrokerAddr))
        {
            try
            {
                var uri = new Uri(MSParameterInfo.CloudLinkBrokerAddr);
                healthCheckState.Address = uri.Authority;
                await CloudLinkService.CheckBrokerHealthStatusAsync(uri);
                healthCheckState.Status = true;
            }
            catch (HttpRequestException httpEx)
            {
                healthCheckState.Status = false;
                healthCheckState.ErrorMessage = httpEx.StatusCode.HasValue
                    ? $"Failed to retrieve health check information : Status code is {httpEx.StatusCode} - {httpEx.Message}"
                    : "Failed to retrieve health check information : " + httpEx.Message;
            }
            catch (Exception ex)
            {
                healthCheckState.Status = false;
                healthCheckState.ErrorMessage = "Failed to retrieve health check information : " + ex.Message;
            }
        }
        else
        {
            healthCheckState.Disabled = true;
            healthCheckState.Status = false;

            healthCheckState.ErrorMessage = DisabledConfigurationErrorText;
        }

        healthCheckState.Timestamp = DateTime.UtcNow;

        AddOrUpdateHealthCheckStateDictionary(healthCheckState.ComponentId, healthCheckState);
    }

    /// <summary>
    /// Replaces any existing state for the key with the given object and never merges fields; when
    /// checks race on a key, the last writer wins.
    /// </summary>
    private void AddOrUpdateHealthCheckStateDictionary(string key, HealthCheckState healthCheckState)
    {
        Log.Debug("Health state dictionary: adding or updating {Name}", healthCheckState.Name);
        HealthCheckStatuses.AddOrUpdate(key, healthCheckState, (stateKey, oldState) => healthCheckState);
    }

    /// <summary>
    /// Logs only when an entry was actually removed.
    /// </summary>
    private void RemoveFromHealthCheckStateDictionary(string key)
    {
        HealthCheckStatuses.TryRemove(key, out var value);
        if (value.IsNotNull())
        {
            Log.Information("Health state dictionary: removing {ValueName}", value?.Name);
        }
    }

    /// <summary>
    /// Removes every entry whose state has the given component type, then logs once whether or not
    /// anything was removed.
    /// </summary>
    private void RemoveFromHealthCheckStateDictionaryForComponentType(ComponentType componentType)
    {
        HealthCheckStatuses.Where(kvp => kvp.Value.ComponentType == componentType).ToList().ForEach(kvp =>
        {
            HealthCheckStatuses.TryRemove(kvp.Key, out _);
        });

        Log.Information("Health state dictionary: removing for {ComponentType}", componentType);
    }

    /// <summary>
    /// The five component types treated as protocol adapters for removing stale entries, mapping
    /// response keys and adding version data.
    /// </summary>
    private static bool IsProtocolAdapter(ComponentType componentType)
    {
        return componentType == ComponentType.ProtocolAdapter ||
               componentType == ComponentType.ProtocolAdapterFramework ||
               componentType == ComponentType.ClusterProtocolAdapterConfigTableMaster ||
               componentType == ComponentType.ClusterProtocolAdapterIncommingQueueMaster ||
               componentType == ComponentType.ClusterProtocolAdapterOutgoingQueueMaster;
    }

    /// <summary>
    /// Saves the overall view through the cluster orchestration service; a failure is logged, so
    /// the caller still goes on to restart the timer.
    /// </summary>
    private async Task SaveHealthStateAsync()
    {
        try
        {
            await this.ClusterOrchestrationService.SaveHealthStateAsync(this.OverallHealthStatus).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to save results of a health check");
        }
    }

    /// <summary>
    /// Sorts by component type, then cluster role, then name, and puts each child right after its
    /// parent. The WindowsHost state sharing a framework adapter's ComponentId follows that
    /// adapter. MQTT instances sharing a ProtocolAdapter or ConfigTableMaster ComponentId follow
    /// it, ordered by Address. Children without a matching parent are left out.
    /// </summary>
    private List<HealthCheckState> OrderAndFilterSubComponentHealthStates(IEnumerable<HealthCheckState> subComponentHealthStates)
    {
        var subComponentStatesOrdered = new List<HealthCheckState>();

        foreach (var state in subComponentHealthStates.OrderBy(x => x.ComponentType).ThenBy(x => x.ClusterRole).ThenBy(x => x.Name))
        {
            switch (state.ComponentType)
            {
                case ComponentType.ProtocolAdapterFramework:
                    {
                        subComponentStatesOrdered.Add(state);
                        // Searches the unsorted input and takes only the first match; the child's
                        // place in the output comes from its parent. Example: framework F with
                        // ComponentId 7 is followed by the WindowsHost state with ComponentId 7.
                        var htcState = subComponentHealthStates.FirstOrDefault(x => x.ComponentId == state.ComponentId &&
                            x.ComponentType == ComponentType.WindowsHost);
                        if (htcState != null)
                        {
                            subComponentStatesOrdered.Add(htcState);
                        }

                        break;
                    }

                case ComponentType.WindowsHost:
                    {
                        // Emitted only through its framework adapter parent above.
                        break;
                    }

                case ComponentType.ProtocolAdapter:
                case ComponentType.ClusterProtocolAdapterConfigTableMaster:
                    {
                        subComponentStatesOrdered.Add(state);

                        var mqttServerInstanceStates = subComponentHealthStates
                            .Where(x => x.ComponentId == state.ComponentId &&
                                x.ComponentType == ComponentType.MqttServerInstance).OrderBy(x => x.Address).ToList();
                        subComponentStatesOrdered.AddRange(mqttServerInstanceStates);
                        break;
                    }

                // Emitted only through its adapter parent above.
                case ComponentType.MqttServerInstance:
                    break;
                default:
                    subComponentStatesOrdered.Add(state);
                    break;
            }
        }

        return subComponentStatesOrdered;
    }

    /// <summary>
    /// Adds version, running state and update status to adapter-type states, looked up by
    /// ComponentId in the adapter list. In standby mode the list comes from the database; otherwise
    /// it comes from the service's cache. Adapters with a null InternalId are skipped, and
    /// duplicates keep their first occurrence.
    /// </summary>
    private void UpdatePaVersionAndStateInfo(IEnumerable<HealthCheckState> states)
    {
        IEnumerable<Connect.ManagementServer.DataStructures.SystemComponentEntities.ProtocolAdapter>? paData;
        if (ClusterOrchestrationService.IsStandbyMode)
        {
            using var context = this.MsDbContextFactory.CreateNewApplicationDbContext();
            paData = this.ProtocolAdaptersService.GetProtocolAdaptersIgnoreCache(context);
        }
       else
       {
           paData = this.ProtocolAdaptersService.GetProtocolAdapters();
       }
       var paDataDictionary = paData.Where(x => x.InternalId != null).DistinctBy(x => x.InternalId).ToDictionary(x => x.InternalId);

        foreach (var healthCheckState in states)
        {
            if (IsProtocolAdapter(healthCheckState.ComponentType)
                && paDataDictionary.TryGetValue(healthCheckState.ComponentId!, out var pa))
            {
                healthCheckState.Version = pa.Version;
                healthCheckState.PaState = this.ProtocolAdaptersService.DetermineProtocolAdapterStatus(pa);
                healthCheckState.UpdateStatus = this.ProtocolAdaptersService.GetUpdateStatus(pa.Id, pa.Version);
                // These are the live dictionary objects and this runs on every snapshot, so the
                // failure note is appended only if it is not already present. For example, Timeout
                // becomes "Timeout. Remote update attempt failed." once and is left unchanged on
                // later calls.
                if (healthCheckState.UpdateStatus == ProtocolAdapterUpdateStatus.Failed)
                {
                    if (healthCheckState.ErrorMessage == null)
                    {
                        healthCheckState.ErrorMessage = "Remote update attempt failed.";
                    }
                    else if (!healthCheckState.ErrorMessage.Contains("Remote update attempt failed."))
                    {
                        healthCheckState.ErrorMessage += ". Remote update attempt failed.";
                    }
                }
            }
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Connections;
using Namotion.Reflection;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Certificate.Validation;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.HealthCheck;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.ClusterOrchestration;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.FileStore;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Certificates;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.TransactionEngine.Communication;
using Dratavo.Utilities.Extensions;
using ActionInput = Dratavo.Connect.ProtocolDefinitions.Models.Actions.ActionInput;
using ListOfValues = Dratavo.Connect.ProtocolDefinitions.Models.Actions.ListOfValues;

namespace Dratavo.Connect.ManagementServer.Services.Certificate
{
    /// <summary>
    /// Implements ICertificateService. Dispose releases the three timers, the user lock, the
    /// reader-writer lock and the two cached certificates held by an instance.
    /// </summary>
    public class CertificateService : ICertificateService, IDisposable
    {
        /// <summary>
        /// Static, so it is shared by every instance. ActivePaCertificates sets it, and
        /// TryAddValuesForCertificateAction later reads it as the TimeoutInMs input of
        /// ActivateCertificate actions; it must therefore be set before those actions are built.
        /// </summary>
        private static int ActionPAWaitPeriodInMilliSeconds;
        /// <summary>
        /// Lifetime of the cancellation source created at the start of each deployment: 300
        /// seconds, i.e. five minutes.
        /// </summary>
        private const int DeploymentGlobalTimeoutInSeconds = 300;
        /// <summary>
        /// Validity period given to roots produced by GenerateRootCertificateAsync, passed as a
        /// year count to GenerateCACertificate.
        /// </summary>
        private const int RootCertValidityPeriodInYears = 10;
        /// <summary>
        /// Lower bound (120000 ms) for the MS wait period. FetchAndValidateBeforeActivationAsync
        /// enforces it unless overrideWaitTimer is set.
        /// </summary>
        private const int ActivationMSWaitPeriodMinInMilliSeconds = 2 * 60 * 1000; // 2 minutes
        /// <summary>
        /// Upper bound (600000 ms) for the MS wait period; a value of exactly 600000 still passes,
        /// because the check uses strict comparisons.
        /// </summary>
        private const int ActivationMSWaitPeriodMaxInMilliSeconds = 10 * 60 * 1000; // 10 minutes
        /// <summary>
        /// Added to the MS wait period to give protocol adapters a later deadline, e.g. 120000 +
        /// 30000 = 150000 ms, unless the caller overrides the wait timer.
        /// </summary>
        private const int ActivationPAIncrementWaitPeriodInMilliSeconds = 30 * 1000; // PA certificate activation happens on 30 secs after MS certificate activation
        /// <summary>
        /// Base step for the post-activation timers: twice it (60000 ms) delays the connection
        /// health check, and three times it (90000 ms) delays root deployment to devices.
        /// </summary>
        private const int MSWaitPeriodIncrementForValidatingNewConnectionInMilliSeconds = 30 * 1000; // 30 seconds 
        
        /// <summary>
        /// Interval the new-connection timer is reset to when a health check run is still in
        /// progress at the time it fires.
        /// </summary>
        private const int HealthCheckRetryWaitPeriod = 5000;  // 5 seconds
        /// <summary>
        /// Cap on how many times ValidateConnectionsWithNewCertificatesAsync counts a missed health
        /// check before it stops retrying.
        /// </summary>
        private const int HealthCheckRetryMaxAttemptCount = 5;
        /// <summary>
        /// Static attempt counter compared against HealthCheckRetryMaxAttemptCount; it is
        /// incremented on each retry and shared by every instance.
        /// </summary>
        private static int HealthCheckRetryAttemptCounter = 0;
        /// <summary>
        /// Logger bound to the declaring type, so log entries carry this class as their source
        /// context.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);
        /// <summary>
        /// One-shot timer that fires when the MS wait period ends and runs the LoggingService,
        /// FileStoreService and MS switch-over.
        /// </summary>
        private System.Timers.Timer? msTimer;
        /// <summary>
        /// One-shot timer armed after the MS switch-over to check that the components reconnected
        /// with the new certificates.
        /// </summary>
        private System.Timers.Timer? newConnectionTimer;
        /// <summary>
        /// One-shot timer that pushes the root certificate to active devices once activation has
        /// settled. Its handler stops and disposes it.
        /// </summary>
        private System.Timers.Timer? rootCertificateDeploymentTimer;
        /// <summary>
        /// Set to the current time just before the new-connection timer starts. Health check
        /// results completed earlier than this are treated as not yet reflecting the new
        /// certificates.
        /// </summary>
        private static DateTimeOffset expectedHealthCheckCompletionTime;
        /// <summary>
        /// True when the HTTPS certificate comes from the local trust store by thumbprint rather
        /// than from the database. RunAsync sets it, and it changes how HTTP certificates are
        /// loaded, compared and reported.
        /// </summary>
        private bool httpCertificateLoadedFromStore;
        /// <summary>
        /// Trust store thumbprint of the current HTTPS certificate. RunAsync sets it, and
        /// ActivateMsHttpCertificateAsync replaces it when a different trust store certificate is
        /// activated.
        /// </summary>
        private string httpCertificateStoreThumbprint;
        /// <summary>
        /// Active system root as an X509Certificate2. The logging and telemetry clients are given
        /// it as their trusted root in RunAsync and again after LoggingService activation.
        /// </summary>
        private X509Certificate2? connectActiveRootCertificate;
        /// <summary>
        /// Certificate handed to TLS handshakes by RunTimeHttpsCertificateSelector. It is read
        /// under the read lock and replaced only through ChangeRunTimeHttpsCertificate under the
        /// write lock.
        /// </summary>
        private X509Certificate2? runtimeHttpServerCertificate;
        /// <summary>
        /// Flag shared by all certificate actions. While it is set, CanRunCertificateActionForUser
        /// returns false and the FetchAndValidate helpers throw CertificateOperationInProgress.
        /// </summary>
        private readonly InterlockedToggle IsCertificateActionRunning = new InterlockedToggle();

        /// <summary>
        /// Protocol adapter component types whose HTTP certificates are included in activation;
        /// ActivePaCertificates uses it when filtering the activation list.
        /// </summary>
        private static readonly HashSet<ComponentType> ProtocolAdapterComponentsWithActivatableHttpCert = new HashSet<ComponentType>
        {
            ComponentType.WebhookReceiver
        };

        /// <summary>
        /// Identifies the system root among a certificate list: a root of protocol Ssl whose
        /// component is not FileStoreService. FileStoreService may carry its own third-party HTTP
        /// root, which must not be mistaken for the system root.
        /// </summary>
        private static Func<ConnectCertificate, bool> isSystemRootCertificate = x =>
            x.CertificateType == CertificateType.root.ToString() &&
            x.Protocol == Common.Certificate.Protocol.Ssl.ToString() &&
            x.Component != ComponentType.FileStoreService.ToString();

        /// <summary>
        /// Per-user lock checked before each action. It is acquired for the acting user in the
        /// finally blocks of generation and deployment, so the next action is gated on
        /// IsAvailableFor for that user.
        /// </summary>
        private readonly Common.Concurrency.TemporaryUserLock InBetweenActionsLock = new Common.Concurrency.TemporaryUserLock(30);

        /// <summary>
        /// Replaced at the start of each deployment with a source that cancels itself after
        /// DeploymentGlobalTimeoutInSeconds.
        /// </summary>
        private CancellationTokenSource DeploymentCancellationTokenSource { get; set; } = new CancellationTokenSource();
        /// <summary>
        /// Maps each sent protocol adapter action, keyed by adapter internal id and request id, to
        /// the certificate thumbprint it carried. UpdateProtocolAdapterCertificateActionStateAsync
        /// uses it to find which certificate a response refers to.
        /// </summary>
        private ConcurrentDictionary<(string ProtocolAdapterInternalId, uint RequestId), string> ActiveProtocolAdapterCertificateActionRequests { get; } =
            new ConcurrentDictionary<(string ProtocolAdapterInternalId, uint RequestId), string>();
        /// <summary>
        /// Guards runtimeHttpServerCertificate so TLS handshakes can read it concurrently while
        /// activation swaps it. NoRecursion means a thread holding the lock must not enter it
        /// again.
        /// </summary>
        private ReaderWriterLockSlim runtimeHttpServerCertificateLocker = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

        /// <summary>
        /// Stores the injected services into the private properties below and does nothing else;
        /// certificate state is loaded later by RunAsync.
        /// </summary>
        public CertificateService(
            ICertificateDatabaseService certificateDatabaseService,
            ICertificateUtilities certificateUtilitiesInstance,
            Services.Encryption.IEncryptionService encryptionService,
            IProtocolAdaptersService protocolAdaptersService,
            Services.Communication.ICommunicationService communicationService,
            IHealthCheckService healthCheckService,
            IMsDbContextFactory msDbContextFactory,
            IFileStoreClient fileStoreClient,
            Common.Logging.ILoggingServiceApiClient loggingServiceClient,
            ICertificateActionFiringService certificateActionFiringService,
            Services.Database.IDevicesDatabaseService devicesDatabaseService,
            IMsUrlService msUrlService,
            IClusterOrchestrationService clusterOrchestrationService,
            IAuditLoggingService auditLoggingService,
            IJwtService jwtService,
            Actions.IActionCreationService actionCreationService,
            IApplicationConfigService applicationConfigService
        )
        {
            CertificateDatabaseService = certificateDatabaseService;
            CertificateUtilitiesInstance = certificateUtilitiesInstance;
            EncryptionService = encryptionService;
            ProtocolAdaptersService = protocolAdaptersService;
            CommunicationService = communicationService;
            HealthCheckService = healthCheckService;
            MsDbContextFactory = msDbContextFactory;
            FileStoreClient = fileStoreClient;
            LoggingServiceClient = loggingServiceClient;
            CertificateActionFiringService = certificateActionFiringService;
            DevicesDatabaseService = devicesDatabaseService;
            ClusterOrchestrationService = clusterOrchestrationService;
            MsUrlService = msUrlService;
            AuditLoggingService = auditLoggingService;
            JwtService = jwtService;
            ActionCreationService = actionCreationService;
            ApplicationConfigService = applicationConfigService;
        }
       
        /// <summary>
        /// Startup step: records whether the HTTPS certificate comes from the trust store, loads
        /// it, and loads the active system root. It then hands that root to the logging and
        /// telemetry clients. Any failure is logged as fatal and rethrown, so startup cannot
        /// continue without these certificates.
        /// </summary>
        public async Task RunAsync(bool useHttpCertificateFromTrustStore = false, string? httpCertificateStoreThumbprint = null)
        {
            new MemoryStream().Position = 0;
            // Must be stored before ExtractHttpsCertificateAsync runs, because that method
            // branches on this flag and on the thumbprint set next.
            httpCertificateLoadedFromStore = useHttpCertificateFromTrustStore;
            this.httpCertificateStoreThumbprint = httpCertificateStoreThumbprint!;

            try
            {
                using var dbContext = MsDbContextFactory.CreateNewApplicationDbContext();
                // In trust store mode this call also assigns runtimeHttpServerCertificate
                // directly, which is why the next line keeps the existing value in that case.
                var httpCertificateInfo = await ExtractHttpsCertificateAsync(dbContext);
                // In database mode the certificate is rebuilt from the decrypted bytes and
                // password returned by ExtractHttpsCertificateAsync.
                runtimeHttpServerCertificate = httpCertificateLoadedFromStore ? runtimeHttpServerCertificate : new X509Certificate2(httpCertificateInfo.CertificateBytes, httpCertificateInfo.Password);

                // The active system root row is read from the same context and converted below
                // into an X509Certificate2.
                var connectActiveRootCertificateDbObject = await CertificateDatabaseService.GetActiveSystemRootAsync(dbContext);
                connectActiveRootCertificate = ConvertConnectCertificateToX509Certificate2(connectActiveRootCertificateDbObject);

                // Both outgoing clients need the root to trust the LoggingService and telemetry
                // endpoints, whose certificates chain to it.
                Common.Logging.GlobalLogManager.SetLsClientRootCertificate(connectActiveRootCertificate);
                Telemetry.TelemetryStaticHelper.SetOtelClientRootCertificate(connectActiveRootCertificate);
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "Failed to fetch https server certificate (fetch certificate from trust store = {UseHttpCertificateFromTrustStore}; thumbprint = {HttpCertificateStoreThumbprint})",
                    useHttpCertificateFromTrustStore, httpCertificateStoreThumbprint ?? "-");
                // Rethrown after logging so the caller sees the original exception rather than a
                // partly initialised service.
                throw;
            }
        }


        /// <summary>
        /// Injected dependencies, assigned once in the constructor and never replaced.
        /// </summary>
        private IFileStoreClient FileStoreClient { get; }
        private Common.Logging.ILoggingServiceApiClient LoggingServiceClient { get; }
        private ICertificateActionFiringService CertificateActionFiringService { get; }
        private ICertificateDatabaseService CertificateDatabaseService { get; }
        private ICertificateUtilities CertificateUtilitiesInstance { get; }
        private Services.Encryption.IEncryptionService EncryptionService { get; }
        private IProtocolAdaptersService ProtocolAdaptersService { get; }
        private Services.Communication.ICommunicationService CommunicationService { get; }
        private IHealthCheckService HealthCheckService { get; }
        private IMsDbContextFactory MsDbContextFactory { get; }
        private IDevicesDatabaseService DevicesDatabaseService { get; }
        private IClusterOrchestrationService ClusterOrchestrationService { get; }
        private IMsUrlService MsUrlService { get; }
        private IAuditLoggingService AuditLoggingService { get; }
        private IJwtService JwtService { get; }
        private Actions.IActionCreationService ActionCreationService { get; }
        private IApplicationConfigService ApplicationConfigService { get; }

        /// <summary>
        /// Looks up one stored certificate by type, component and protocol, decrypts it, and
        /// returns it zipped together with its password file. All three description fields are
        /// required, and each missing one raises InvalidParameter naming that field.
        /// </summary>
        public async Task<MemoryStream> GetCertificateDataStream(ApplicationDbContext context, CertificateDescription request)
        {
            if (!request.CertificateType.HasValue)
            {
                Log.Error("Certificate type is null.");
                throw new InvalidArgumentException(ErrorCode.InvalidParameter, nameof(request.CertificateType));
            }

            if (!request.Component.HasValue)
            {
                Log.Error("Certificate component is null.");
                throw new InvalidArgumentException(ErrorCode.InvalidParameter, nameof(request.Component));
            }

            if (!request.Protocol.HasValue)
            {
                Log.Error("Certificate protocol is null.");
                throw new InvalidArgumentException(ErrorCode.InvalidParameter, nameof(request.Protocol));
            }

            // Returns null when no row matches the combination of the three fields, which the next
            // check turns into CertificateNotFound.
            var certificate = await CertificateDatabaseService.GetCertificateRawData(context, request.CertificateType.Value, request.Component.Value, request.Protocol.Value);
            if (certificate == null)
            {
                // The identifier joins the three enum values with slashes, e.g.
                // "root/ManagementServer/Ssl", and is used in both the log and the exception.
                var compoundIdentifier = $"{request.CertificateType}/{request.Component}/{request.Protocol}";
                Log.Error("Invalid certificate download request {CompoundIdentifier}.", compoundIdentifier);
                throw new EntityNotFoundException(ErrorCode.CertificateNotFound, compoundIdentifier, $"Invalid certificate '{compoundIdentifier}'");
            }

            Log.Information("ReadCertificateFromDb certificate file name to be downloaded::{DataFileName}", certificate.FileName);
            // The row's content and password are still encrypted here; the helper decrypts both
            // before zipping.
            return await DecryptConvertToZipStreamAsync(certificate.FileName, certificate.Content, certificate.Password);
        }

        /// <summary>
        /// Parses an uploaded PKCS#12 file, validates it as a custom root that must hold a private
        /// key and have enough remaining lifetime, and stores it encrypted. With validateOnly set,
        /// only the validation result is returned and nothing is written.
        /// </summary>
        public async Task<CertificateItemValidationResult?> ImportCertificateAsync(ApplicationDbContext context, Stream memoryStream, string? fileName, CertificateDescription certificateDescription, bool validateOnly)
        {
            Log.Debug("Certificate file name {FileName}", fileName);

            // The whole upload is read into a byte array once; the same bytes are parsed here and
            // later encrypted as the stored content.
            var certificateBytes = memoryStream.ToArray();

            // A null password is passed as an empty string. The Exportable and PersistKeySet flags
            // keep the private key usable for later export and checks.
            var internalResult = CertificateValidator.CreateCertificateObject(() => new X509Certificate2(certificateBytes, certificateDescription.Password ?? string.Empty, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet));
            if (!internalResult.IsSuccess)
            {
                Log.Error("Could not create X509Certificate2 object {Error}", internalResult.Error);
                throw new InvalidArgumentException(ErrorCode.InvalidCertificateData, "Certificate file",
                    "Certificate object could not be created");
            }

            // Settings for validating the upload as a custom root: a private key is mandatory, and
            // the remaining validity must be at least RootCertMinAllowedRestOfExpirationTime.
            var request = new CommonCertificateValidationRequest()
            {
                Password = certificateDescription.Password,
                IsCustomRoot = true,
                MustHavePrivateKey = true,
                MinAllowedRestOfExpirationTime = CertificatesConstants.RootCertMinAllowedRestOfExpirationTime
            };
            var validationInternalResult = CertificateValidator.ValidateX509CertificateObject(internalResult.X509Certificate2, request);

            if (!validationInternalResult.IsSuccess)
            {
                Log.Error("Certificate is not valid {Error}", validationInternalResult.Error);
                throw new InvalidArgumentException(ErrorCode.InvalidCertificateData, "Certificate file",
                    "Certificate is not valid");
            }

            var validationResultResponse = new CertificateItemValidationResult();
            // A non-zero Warning means validation passed but flagged something, such as a weak
            // key. Only then is the response filled with key-length details; otherwise it stays an
            // empty result.
            if (validationInternalResult.Warning != 0)
            {
                validationResultResponse = ToValidationResultResponse(validationInternalResult);
            }

            // Validate-only requests end here, before the duplicate-name check and any database
            // write.
            if (validateOnly)
            {
                return validationResultResponse;
            }

            Log.Debug("Imported certificate is valid. DB call initiated");

            // Re-checks private key and remaining lifetime, then encrypts content and password
            // into a new ConnectCertificate row object.
            var connectCertificate = GetConnectCertificate(certificateBytes, internalResult.X509Certificate2, fileName, certificateDescription);
            var hasDuplicateFileName = await CertificateDatabaseService.IsDuplicateFileNameAsync(context, connectCertificate.FileName);
            // Unique file names become the label as is. Duplicates are prefixed with the object's
            // Id as it stands before insertion, e.g. a second "root.pfx" gets "{Id} root.pfx".
            connectCertificate.Label = !hasDuplicateFileName ? connectCertificate.FileName ?? "" : $"{connectCertificate.Id} {connectCertificate.FileName}";
            var resultCertificate = await CertificateDatabaseService.AddCertificateDataAsync(context, connectCertificate);

            // A null result from the add call is treated as the certificate already being in the
            // database.
            if (resultCertificate == null)
            {
                throw new InvalidArgumentException(ErrorCode.DuplicateCertificate, "Certificate File", "Certificate already exists in database");
            }

            Log.Debug("Database save successful");

            // The audit entry is written only after a successful save, using the stored row.
            AuditLoggingService.SystemRootCertificateImported(resultCertificate.Id, resultCertificate);

            return validationResultResponse;
        }

        /// <summary>
        /// Reports whether a certificate action may start now: no other action may be running, and
        /// the user lock must be free for this user (or for no user when userId is null).
        /// </summary>
        public bool CanRunCertificateActionForUser(int? userId = default)
        {
            if ((bool)IsCertificateActionRunning)
            {
                return false;
            }

            return InBetweenActionsLock.IsAvailableFor(userId);
        }

        /// <summary>
        /// Creates all component certificates signed by a stored root, with the requested expiry,
        /// and saves them linked to the root's thumbprint. Every failure after validation is
        /// reported as CertificateGenerationFailure. In all cases the finally block takes the user
        /// lock and clears the running toggle.
        /// </summary>
        public async Task<IEnumerable<CertificateInfoView>> GenerateComponentCertificatesFromRootAsync(
            ApplicationDbContext context, CertificateInfoView certificateInfoView, int userId)
        {
            // Validation throws CertificateOperationInProgress or an argument error before the
            // try, so in those cases the lock is not taken and the toggle is left as validation
            // set it.
            var connectCertificate = await FetchAndValidateBeforeGenerationAsync(context, certificateInfoView, userId);
            int certificateId = connectCertificate.Id;
            try
            {
                // Marks the action as running for the rest of generation;
                // CanRunCertificateActionForUser returns false until the finally block clears it.
                IsCertificateActionRunning.SetValue(true);

                Log.Information("Decrypting certificate data and password for certificate id {CertificateId}", certificateId);
                // Content and password are decrypted here because the root is stored encrypted;
                // the private key is needed to sign the component certificates.
                EncryptionService.TryDecrypt(connectCertificate.Content, out var decryptedCertificate);
                EncryptionService.TryDecrypt(connectCertificate.Password!, out var decryptedPassword);
                Log.Information("Finished decrypting certificate data and password for certificate id {CertificateId}", certificateId);

                // A null password becomes an empty string. Exportable lets the signing code use
                // the root's private key.
                var rootCertificate = new X509Certificate2(decryptedCertificate, decryptedPassword ?? string.Empty, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
                Log.Information("Root certificate generated successfully");

                // Ensures the decrypted content really is the certificate the database row
                // describes before anything is signed with it.
                if (!String.Equals(rootCertificate.Thumbprint, connectCertificate.Thumbprint))
                {
                    Log.Error("Invalid certificate thumbprint (Certificate ID:{CertificateId}).", certificateId);
                    throw new InvalidArgumentException(ErrorCode.InvalidCertificateThumbprint, "thumbprint");
                }

                // Components that use third-party HTTP certificates are excluded from HTTP
                // certificate generation in GetCertificateComponentDictionary.
                var withExternalCertificates = await GetComponentsWithExternalCertificatesAsync(context);

                // Returns one ConnectCertificate per component, protocol and, for per-instance
                // entries, per cluster member, all unsaved at this point.
                var componentCertificateList = GenerateCertificatesFromRoot(rootCertificate, certificateInfoView.ExpiryDate, withExternalCertificates);
                Log.Information("Component certificates generated successfully");

                // The list is persisted under the root's thumbprint, which later deployment and
                // activation use to find these rows.
                await CertificateDatabaseService.SaveComponentCertificatesAsync(context, componentCertificateList, rootCertificate.Thumbprint);
                Log.Debug("Component certificates saved in db successfully");

                AuditLoggingService.SystemComponentsCertificateUpdated(certificateId, connectCertificate);

                // Each saved row is projected into a view object for the caller.
                return componentCertificateList.Select(x => new CertificateInfoView(x));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception in generating certificate");
                // Wraps every exception, including the thumbprint mismatch and decryption or
                // signing errors, into a single generation failure for the caller.
                throw new InvalidArgumentException(ErrorCode.CertificateGenerationFailure, "Certificate file", "Component certificate generation from root certificate failed");
            }
            finally
            {
                // Runs on success and failure alike, so the user lock is held after any attempt
                // that passed validation.
                InBetweenActionsLock.Acquire(userId);
                IsCertificateActionRunning.SetValue(false);
            }
        }

        /// <summary>
        /// Checks that no action is running, then loads the root row and checks the requested
        /// expiry. The expiry must not be later than the root's expiry or than one year and one day
        /// from now. It sets the toggle only for the duration of these checks.
        /// </summary>
        private async Task<ConnectCertificate> FetchAndValidateBeforeGenerationAsync(ApplicationDbContext context, CertificateInfoView certificateInfoView, int userId)
        {
            // Both conditions are checked before the toggle is set, so a second caller is rejected
            // without changing the flag.
            if ((bool)IsCertificateActionRunning || !InBetweenActionsLock.IsAvailableFor(userId))
            {
                Log.Error("Certificate Generation was attempted, but is currently in progress");
                throw new InvalidStateException(ErrorCode.CertificateOperationInProgress);
            }
    
            try
            {
                IsCertificateActionRunning.SetValue(true);
                // A null view is rejected inside the try so that the finally still clears the
                // toggle.
                if (certificateInfoView == null)
                {
                    Log.Error("CertificateInfoView is null");
                    throw new InvalidArgumentException(ErrorCode.InvalidCertificateInfoView, "CertificateInfoView");
                }

                int certificateId = certificateInfoView.Id;
                DateTimeOffset certificateExpiryDateTime = certificateInfoView.ExpiryDate;

                Log.Information("Root certificate id {CertificateId} and expiry date for component certificate {CertificateExpiryDateTime} ", certificateId, certificateExpiryDateTime);

                // The id list holds just this root's id, and the type filter limits results to
                // root certificates, so a component certificate id finds nothing.
                List<ConnectCertificate> rootInfoList = await CertificateDatabaseService.GetCertificatesInfoAsync(context, [certificateId], CertificateType.root.ToString());

                if (rootInfoList is null || rootInfoList.Count == 0)
                {
                    Log.Error("No certificate present in database for certificate id {CertificateId}", certificateId);
                    throw new InvalidArgumentException(ErrorCode.CertificateNotFound, nameof(certificateId));
                }

                // Only the first row is used; the list came from a single id.
                ConnectCertificate rootInfo = rootInfoList[0];
                var expiryForRootCertificate = rootInfo.ExpiryDate;

                Log.Debug("Certificate expiry date for root certificate fetched from db {ExpiryForRootCertificate}", expiryForRootCertificate);

                // A component certificate must not outlive the root that signs it.
                if (certificateExpiryDateTime > expiryForRootCertificate)
                {
                    Log.Warning(
                        "Expiry date provided in the request = {CertificateExpiryDateTime} cannot be greater than the expiry date of the root certificate = {ExpiryForRootCertificate}",
                        certificateExpiryDateTime, expiryForRootCertificate);
                    throw new InvalidArgumentException(ErrorCode.InvalidExpiryTimeExpiresAfterRoot, "expiryTime");
                }

                var currentDate = DateTimeOffset.UtcNow;
                // Upper bound is now plus one year plus one day; a request for exactly one year
                // ahead therefore passes even when the call runs slightly later than the client's
                // clock.
                var maxValidityDateTime = currentDate.AddYears(1).AddDays(1);
                if (certificateExpiryDateTime > maxValidityDateTime)
                {
                    Log.Warning(
                        "Expiry date provided in the request = {CertificateExpiryDateTime} cannot be more than 1 year from the current date = {DateTimeOffset}",
                        certificateExpiryDateTime, currentDate);
                    throw new InvalidArgumentException(ErrorCode.InvalidExpiryTimeMaxExpirationPeriodExceeded, "expiryTime");
                }

                // The toggle is cleared in finally before the caller sets it again for the actual
                // work.
                return rootInfo;
            }
            finally
            {
                IsCertificateActionRunning.SetValue(false);
            }
        }

        /// <summary>
        /// Deploys all certificates derived from the given root, plus any uploaded third-party
        /// ones: first ManagementServer status, then LoggingService, FileStoreService and protocol
        /// adapters. Any exception becomes CertificateDeploymentFailure. The user lock is taken and
        /// the toggle cleared whether it succeeds or not; on success it returns true.
        /// </summary>
        public async Task<bool> DeployCertificatesFromRootAsync(ApplicationDbContext context, ConnectCertificateDeployRequest deployRequest, int userId)
        {
            // Validation also stores uploaded third-party certificates in the database, so that
            // side effect happens before the deployment itself starts.
            var (componentCertificateList, rootCertificate) = await FetchAndValidateBeforeDeploymentAsync(context, deployRequest, userId);

            try
            {
                IsCertificateActionRunning.SetValue(true);

                Log.Information("Starting certificate deployment with root certificate thumbprint {RootCertificateThumbprint}", deployRequest.RootCertificateThumbprint);

                // A new source is created for each deployment, replacing the previous one.
                DeploymentCancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(DeploymentGlobalTimeoutInSeconds));

                // The order is fixed: ManagementServer rows are marked deployed first, then the
                // LoggingService and FileStoreService receive their files, and finally protocol
                // adapters are sent DeployCertificate actions.
                await DeployMSCertificate(context, componentCertificateList).ConfigureAwait(false);
                await DeployLSCertificateAsync(context, componentCertificateList).ConfigureAwait(false);
                await DeployFSCertificateAsync(context, componentCertificateList, deployRequest).ConfigureAwait(false);
                await PerformCertificateActionForProtocolAdapter(componentCertificateList, "DeployCertificate");

                Log.Information("Finished certificate deployment");
                // The audit entry refers to the system root picked out by
                // FetchAndValidateBeforeDeploymentAsync.
                AuditLoggingService.SystemComponentsCertificateDeployed(rootCertificate.Id, rootCertificate);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception in certificate deployment");
                throw new FailedOperationException(ErrorCode.CertificateDeploymentFailure);
            }
            finally
            {
                // As with generation, the lock is taken even after a failed deployment.
                InBetweenActionsLock.Acquire(userId);
                IsCertificateActionRunning.SetValue(false);
            }

            return true;
        }

        /// <summary>
        /// Validates the deployment request, saves uploaded external certificates, and merges them
        /// with the generated ones for the root. It requires a non-empty result that contains the
        /// system root. It returns the merged list and that root.
        /// </summary>
        private async Task<(List<ConnectCertificate> ComponentCertificateList, ConnectCertificate RootCertificate)>
            FetchAndValidateBeforeDeploymentAsync(ApplicationDbContext context, ConnectCertificateDeployRequest deployRequest, int userId)
        {
            if ((bool)IsCertificateActionRunning || !InBetweenActionsLock.IsAvailableFor(userId))
            {
                Log.Error("Certificate Deployment was attempted, but is currently in progress");
                throw new InvalidStateException(ErrorCode.CertificateOperationInProgress);
            }

            try
            {
                IsCertificateActionRunning.SetValue(true);

                // The external-certificate view tells the request validation which components must
                // come with a custom certificate configuration.
                var withExternalCertificates = await GetComponentsWithExternalCertificatesAsync(context);

                // Throws on any missing or invalid custom certificate; its result object is not
                // used here.
                await ValidateDeploymentRequestInternal(context, deployRequest, withExternalCertificates);

                var thumbprint = deployRequest.RootCertificateThumbprint;
                var generatedCertificates = await CertificateDatabaseService
                    .GetAllComponentCertificatesFromRootCertificateAsync(context, thumbprint, false);
                // This writes to the database: trust store links for the affected components are
                // removed and the uploaded certificates are saved under the root thumbprint.
                var externalCertificateList = await PrepareExternalComponentCertificatesAsync(context, deployRequest);
                // Generated certificates come first, so lookups with FirstOrDefault find generated
                // rows before uploaded ones of the same kind.
                var componentCertificateList = generatedCertificates.Concat(externalCertificateList).ToList();

                if (!componentCertificateList.Any())
                {
                    Log.Error("Invalid certificate thumbprint. No certificates found");
                    throw new EntityNotFoundException(ErrorCode.InvalidCertificateThumbprint, "rootCertificateThumbprint");
                }

                // Uses the shared predicate, so an uploaded FileStoreService HTTP root is never
                // picked as the system root.
                var rootCertificate = componentCertificateList.FirstOrDefault(isSystemRootCertificate);

                if (rootCertificate == null)
                {
                    Log.Error("Invalid certificate thumbprint. Root certificate not found");
                    throw new InvalidArgumentException(ErrorCode.InvalidCertificateThumbprint, nameof(thumbprint));
                }

                return (componentCertificateList, rootCertificate);
            }
            finally
            {
                IsCertificateActionRunning.SetValue(false);
            }
        }

        /// <summary>
        /// Converts the request's uploaded or trust store certificates into rows and saves them
        /// under the root thumbprint. It returns an empty list when the request has none, and in
        /// that case nothing is written.
        /// </summary>
        private async Task<List<ConnectCertificate>> PrepareExternalComponentCertificatesAsync(ApplicationDbContext context, ConnectCertificateDeployRequest deployRequest)
        {
            if (deployRequest?.CustomCertificates == null || deployRequest.CustomCertificates.Length == 0)
                return new List<ConnectCertificate>();

            var connectCertificates = MapUploadedFilesToConnectCertificates(deployRequest);

            // Only components that are not skipped have their old trust store links removed;
            // duplicates are removed first.
            var certAddedComponents = deployRequest.CustomCertificates
                .Where(x => !x.ShouldSkip)
                .Select(x => x.ComponentType)
                .Distinct()
                .ToArray();

            // Old links are removed before the new rows are saved, so each component is left with
            // only the newly supplied certificates.
            await CertificateDatabaseService.RemoveLinkedTrustStoreCertificatesAsync(context, deployRequest.RootCertificateThumbprint, certAddedComponents);
            await CertificateDatabaseService.SaveComponentCertificatesAsync(context, connectCertificates, deployRequest.RootCertificateThumbprint);

            return connectCertificates;
        }

        /// <summary>
        /// Builds ConnectCertificate rows from the request for the ManagementServer and
        /// FileStoreService only; other component types in the request are ignored. Trust store
        /// entries carry just a normalised thumbprint, and uploaded entries are parsed to read
        /// thumbprint, expiry and key data, then stored encrypted.
        /// </summary>
        private List<ConnectCertificate> MapUploadedFilesToConnectCertificates(ConnectCertificateDeployRequest deployRequest)
        {
            var thumbprint = deployRequest.RootCertificateThumbprint;
            // Keyed by the component type string. Two non-skipped entries for the same component
            // make ToDictionary throw.
            var withoutDisabled = deployRequest.CustomCertificates?
                .Where(x => !x.ShouldSkip)?
                .ToDictionary(
                    x => x.ComponentType)!;

            var result = new List<ConnectCertificate>();
            if (withoutDisabled == null || withoutDisabled.Count == 0)
            {
                return result;
            }

            // The ManagementServer gets a single HTTP server certificate row linked to the system
            // root thumbprint.
            if (withoutDisabled.TryGetValue(ComponentType.ManagementServer.ToString(), out var componentConfig))
            {
                var connectCertificate = ConnectCertificateFactory.CreateMsHttpCertificate(thumbprint);
                // Trust store certificates have no stored content or password; only the sanitised
                // thumbprint and the IsFromTrustStore flag identify them.
                if (componentConfig.IsFromTrustStore)
                {
                    connectCertificate.Thumbprint = CertificateUtilities.SanitizeThumbprint(componentConfig.Thumbprint!, true);
                    connectCertificate.IsFromTrustStore = true;
                }
                else
                {
                    // Uploaded content is Base64. A missing password is treated as empty when
                    // parsing and is stored encrypted as an empty string.
                    var content = Convert.FromBase64String(componentConfig.ContentBase64!);
                    var password = componentConfig.Password ?? string.Empty;
                    var certificate = new X509Certificate2(content, password);

                    connectCertificate.Thumbprint = certificate.Thumbprint;
                    connectCertificate.Password = EncryptionService.Encrypt(password);
                    connectCertificate.Content = EncryptionService.Encrypt(content);
                    connectCertificate.ExpiryDate = certificate.NotAfter;
                    // Key length and algorithm are read from the parsed certificate so later
                    // validation views can warn about weak keys without decrypting.
                    connectCertificate.KeyLengthBits = CertificateValidator.GetKeyLength(certificate, out var keyAlgorithm);
                    connectCertificate.KeyAlgorithm = keyAlgorithm;
                }
                result.Add(connectCertificate);
            }

            // The FileStoreService gets up to two rows: its own HTTP root and the HTTP server
            // certificate that root issues.
            if (withoutDisabled.TryGetValue(ComponentType.FileStoreService.ToString(), out componentConfig))
            {
                if (componentConfig.IsFromTrustStore)
                {
                    // http root certificate
                    var thumbprintFromStore = CertificateUtilities.SanitizeThumbprint(componentConfig.RootThumbprint!, true);
                    // In trust store mode the HTTP root's own thumbprint and its
                    // RootCertificateThumbprint are both the supplied root thumbprint.
                    var httpRootCertificate = ConnectCertificateFactory.CreateFsHttpRootCertificate(thumbprint);
                    httpRootCertificate.RootCertificateThumbprint = thumbprintFromStore;
                    httpRootCertificate.Thumbprint = thumbprintFromStore;
                    httpRootCertificate.IsFromTrustStore = true;
                    result.Add(httpRootCertificate);

                    // http certificate
                    var httpCertificate = ConnectCertificateFactory.CreateFsHttpServerCertificate(thumbprint);
                    httpCertificate.Thumbprint = CertificateUtilities.SanitizeThumbprint(componentConfig.Thumbprint!, true);
                    httpCertificate.RootCertificateThumbprint = thumbprintFromStore;
                    httpCertificate.IsFromTrustStore = true;
                    result.Add(httpCertificate);
                }
                else
                {
                    // http root certificate
                    var rootContent = Convert.FromBase64String(componentConfig.RootContentBase64!);
                    var rootCertificate = new X509Certificate2(rootContent, componentConfig.RootPassword ?? string.Empty);
                    string? encryptedRootCertificatePassword = null;

                    // An empty or missing root password is stored as null, so no encrypted empty
                    // string is written for it.
                    if (!String.IsNullOrEmpty(componentConfig.RootPassword))
                    {
                        encryptedRootCertificatePassword = EncryptionService.Encrypt(componentConfig.RootPassword!);
                    }

                    var httpRootCertificate = ConnectCertificateFactory.CreateFsHttpRootCertificate(thumbprint);
                    httpRootCertificate.Thumbprint = rootCertificate.Thumbprint;
                    httpRootCertificate.RootCertificateThumbprint = rootCertificate.Thumbprint;
                    httpRootCertificate.ExpiryDate = rootCertificate.NotAfter;
                    httpRootCertificate.Password = encryptedRootCertificatePassword;
                    httpRootCertificate.Content = EncryptionService.Encrypt(rootContent);
                    httpRootCertificate.KeyLengthBits = CertificateValidator.GetKeyLength(rootCertificate, out var httpRootKeyAlgorithm);
                    httpRootCertificate.KeyAlgorithm = httpRootKeyAlgorithm;

                    result.Add(httpRootCertificate);

                    // http certificate
                    if (!String.IsNullOrEmpty(componentConfig.ContentBase64))
                    {
                        var content = Convert.FromBase64String(componentConfig.ContentBase64);
                        var password = componentConfig.Password ?? string.Empty;
                        var certificate = new X509Certificate2(content, password);

                        var httpCertificate = ConnectCertificateFactory.CreateFsHttpServerCertificate(thumbprint);
                        httpCertificate.Thumbprint = certificate.Thumbprint;
                        // Links the server certificate to the uploaded HTTP root so activation can
                        // find the right root via SelectHttpRoot.
                        httpCertificate.RootCertificateThumbprint = httpRootCertificate.Thumbprint;
                        httpCertificate.ExpiryDate = certificate.NotAfter;
                        httpCertificate.Password = EncryptionService.Encrypt(password);
                        httpCertificate.Content = EncryptionService.Encrypt(content);
                        httpCertificate.KeyLengthBits = CertificateValidator.GetKeyLength(certificate, out var httpKeyAlgorithm);
                        httpCertificate.KeyAlgorithm = httpKeyAlgorithm;

                        result.Add(httpCertificate);
                    }

                }
            }

            return result;
        }

        /// <summary>
        /// Public entry for checking a deployment request without deploying; it computes the
        /// external-certificate view and runs the shared validation.
        /// </summary>
        public async Task<ConnectCertificateDeployValidationResult> ValidateDeploymentRequestAsync(
            ApplicationDbContext context,
            ConnectCertificateDeployRequest deployRequest)
        {
            var withExternalCertificates = await GetComponentsWithExternalCertificatesAsync(context);
            return await ValidateDeploymentRequestInternal(context, deployRequest, withExternalCertificates);
        }

        /// <summary>
        /// Checks the root thumbprint and the system root row, and adds a key-strength warning for
        /// the system root. For each component that uses external HTTP certificates, it checks the
        /// supplied configuration. It throws on the first problem; otherwise it returns warnings
        /// per certificate.
        /// </summary>
        private async Task<ConnectCertificateDeployValidationResult> ValidateDeploymentRequestInternal(
            ApplicationDbContext context,
            ConnectCertificateDeployRequest deployRequest,
            ComponentWithExternalCertificatesView withExternalCertificates)
        {
            // A blank thumbprint is rejected before any lookup, as an argument error rather than a
            // not-found error.
            if (string.IsNullOrWhiteSpace(deployRequest.RootCertificateThumbprint))
            {
                Log.Error("Invalid root certificate thumbprint = {DeployRequestRootCertificateThumbprint}",
                    deployRequest.RootCertificateThumbprint);
                throw new InvalidArgumentException(ErrorCode.InvalidCertificateThumbprint,
                    "rootCertificateThumbprint");
            }

            // Must match an existing system root; otherwise the request is reported as not found.
            var systemRoot = await CertificateDatabaseService.GetSystemRootCertificateByThumbprintAsync(context, deployRequest.RootCertificateThumbprint);
            if (systemRoot == null)
            {
                Log.Error("Invalid root certificate thumbprint = {DeployRequestRootCertificateThumbprint}",
                    deployRequest.RootCertificateThumbprint);
                throw new EntityNotFoundException(ErrorCode.InvalidCertificateThumbprint,
                    "rootCertificateThumbprint");
            }

            var deployValidationResponse = new ConnectCertificateDeployValidationResult();

            // validate system certificate
            PopulateCertificateKeyLength(context, systemRoot);
            // Null unless the root's key is shorter than expected for its algorithm.
            deployValidationResponse.SystemRootCertificate = BuildValidationResult(systemRoot);

            // validate compoments that use 3rd party certificates
            foreach (var component in withExternalCertificates.AllWithExternalCertificates)
            {
                var config = deployRequest.CustomCertificates?.FirstOrDefault(x => x.ComponentType == component.ToString());
                if (config == null)
                {
                    Log.Error("User did not provide configuration for a component using 3rd party http certificate. {ComponentType}", component);
                    throw new InvalidArgumentException(ErrorCode.MissingDeploymentConfigForComponent, component.ToString());
                }

                // Skipping keeps the component's existing certificate. Its current validation
                // results are copied into the response instead.
                if (config.ShouldSkip)
                {
                    Log.Debug("Skipping certificate update for {ComponentType} which uses 3rd party http certificate",
                        component);
                    AddWarningsForExistingExternalCertificates(component, deployValidationResponse, withExternalCertificates.ExternalSystemCertificates);
                    continue;
                }

                // Trust store components need the flag and a thumbprint. The FileStoreService also
                // needs a root thumbprint, and the ManagementServer certificate is looked up in
                // the local store and checked.
                if (withExternalCertificates.WithTrustStoreCertificates.Contains(component))
                {
                    if (!config.IsFromTrustStore || String.IsNullOrWhiteSpace(config.Thumbprint))
                    {
                        Log.Error("{ComponentType} uses Http Certificates from Trust Store, but either appropriate flag or thumbprint was not provided", component);
                        throw new InvalidArgumentException(ErrorCode.MissingCertificateForComponentInDeployConfig, component.ToString());
                    }

                    if (component == ComponentType.FileStoreService && String.IsNullOrWhiteSpace(config.RootThumbprint))
                    {
                        Log.Error("FileStore uses Http Certificates from Trust Store, but root certificate thumbprint was not provided");
                        throw new InvalidArgumentException(ErrorCode.MissingCertificateForComponentInDeployConfig, component.ToString());
                    }

                    // Only the ManagementServer's trust store certificate can be checked here,
                    // because it lives in this machine's store.
                    if (component == ComponentType.ManagementServer)
                    {
                        var certificateFromStore = CertificateUtilitiesInstance.GetCertificateFromLocalTrustStore(config.Thumbprint, false); // note: trust store access is synchronous
                        
                        if (certificateFromStore == null)
                        {
                            Log.Error("Management Server could not locate the specified certificate in the Trust Store");
                            throw new InvalidArgumentException(ErrorCode.DeployedCertificateNotFoundInTrustStore, component.ToString());
                        }

                        // The password and chain checks are skipped: trust store certificates have
                        // no password here, and the MS HTTP certificate is not used as a trust
                        // anchor for others.
                        var requestFromStore = new CommonCertificateValidationRequest()
                        {
                            IsCustomRoot = false,
                            MustHavePrivateKey = true,
                            SkipPasswordValidation = true,
                            SkipChainValidation = true, // if user used this particular store and selected MS http, MS HTTP certificate is always being used only for itself, and never as a trust to other components
                        };
                        var validationInternalResultFromStore = CertificateValidator.ValidateX509CertificateObject(certificateFromStore, requestFromStore);
                        
                        if (!validationInternalResultFromStore.IsSuccess)
                        {
                            Log.Error("Invalid custom http certificate for component. ${ComponentType}, error: ${CertificateValidationError}", component, validationInternalResultFromStore.Error);
                            // Always throws, so control never reaches the line below when
                            // validation failed.
                            MapToErrorCodeThrowException(validationInternalResultFromStore.Error, component);
                        }

                        // For the trust store case the result is recorded even when it has no
                        // warning.
                        deployValidationResponse.ManagementServerHttpCertificate = ToValidationResultResponse(validationInternalResultFromStore);
                    }

                    // The trust store path ends here; the upload checks below do not apply to it.
                    continue;
                }

                // A non-skipped, non-trust-store component must supply certificate content.
                if (String.IsNullOrEmpty(config.ContentBase64))
                {
                    Log.Error("Http certificate for a component using 3rd party http certificate was neither skipped nor provided. ${ComponentType}", component);
                    throw new InvalidArgumentException(ErrorCode.MissingCertificateForComponentInDeployConfig, component.ToString());
                }

                // Bad Base64, a wrong password or corrupt data all come back as an unsuccessful
                // result instead of an exception.
                var httpCertificateInternalResult = CertificateValidator.CreateCertificateObject(() => new X509Certificate2(Convert.FromBase64String(config.ContentBase64!), config.Password ?? string.Empty));
                if (!httpCertificateInternalResult.IsSuccess)
                {
                    Log.Error("Invalid custom http certificate for component. ${ComponentType}, error: ${CertificateValidationError}", component, httpCertificateInternalResult.Error);
                    MapToErrorCodeThrowException(httpCertificateInternalResult.Error, component);
                }

                // Only the FileStoreService certificate is validated against its own uploaded HTTP
                // root; for other components the chain check is skipped.
                var isHttpChainRequired = component == ComponentType.FileStoreService; // Only FS uses HTTP certificate to establish connection with external services

                var request = new CommonCertificateValidationRequest
                {
                    Password = config.Password,
                    IsCustomRoot = false,
                    MustHavePrivateKey = true,
                    SkipChainValidation = !isHttpChainRequired // certificate chain validation only makes sense for cases when http certificate is checked against http root certificate that is also custom/3rd party 
                };

                // The HTTP root is parsed and validated first, because its object is then used as
                // the anchor for the server certificate's chain check.
                if (isHttpChainRequired)
                {
                    if (String.IsNullOrEmpty(config.RootContentBase64))
                    {
                        Log.Error("Root certificate for a component using 3rd party http certificate was neither skipped nor provided. ${ComponentType}", component);
                        throw new InvalidArgumentException(ErrorCode.MissingCertificateForComponentInDeployConfig, component.ToString());
                    }

                    // HTTP certificate chain validation - we need to do another pass - with custom root certificate
                    var httpRootCertificateInternalResult = CertificateValidator.CreateCertificateObject(() => new X509Certificate2(Convert.FromBase64String(config.RootContentBase64!), config.RootPassword ?? string.Empty));
                    if (!httpRootCertificateInternalResult.IsSuccess)
                    {
                        Log.Error("Invalid root certificate for component. ${ComponentType}, error: ${CertificateValidationError}", component, httpRootCertificateInternalResult.Error);
                        MapToErrorCodeThrowException(httpRootCertificateInternalResult.Error, component);
                    }

                    // The HTTP root is validated as a custom root but need not include a private
                    // key.
                    var requestForHttpRoot = new CommonCertificateValidationRequest()
                    {
                        Password = config.RootPassword,
                        IsCustomRoot = true,
                        MustHavePrivateKey = false,
                    };
                    var validationInternalResultForHttpRoot = CertificateValidator.ValidateX509CertificateObject(httpRootCertificateInternalResult.X509Certificate2, requestForHttpRoot);

                    if (!validationInternalResultForHttpRoot.IsSuccess)
                    {
                        Log.Error("Invalid custom root certificate for component. ${ComponentType}, error: ${CertificateValidationError}", component, validationInternalResultForHttpRoot.Error);
                        MapToErrorCodeThrowException(validationInternalResultForHttpRoot.Error, component);
                    }

                    // HTTP root warnings are kept only when non-empty, and only for the
                    // FileStoreService.
                    if (validationInternalResultForHttpRoot.Warning != CertificateValidationWarning.None && component == ComponentType.FileStoreService)
                    {
                        deployValidationResponse.FileServiceRootCertificate = ToValidationResultResponse(validationInternalResultForHttpRoot);
                    }

                    // Sets the anchor the server certificate chain must end at in the validation
                    // below.
                    request.RootToValidateAgainst = validationInternalResultForHttpRoot.X509Certificate2!;
                }

                // Runs with or without the chain anchor, depending on whether the branch above set
                // one.
                var validationInternalResult = CertificateValidator.ValidateX509CertificateObject(httpCertificateInternalResult.X509Certificate2, request);

                if (!validationInternalResult.IsSuccess)
                {
                    Log.Error("Invalid custom http certificate for component. ${ComponentType}, error: ${CertificateValidationError}", component, validationInternalResult.Error);
                    MapToErrorCodeThrowException(validationInternalResult.Error, component);
                }

                // Warnings go to the FileStoreService slot for that component, and to the
                // ManagementServer slot for any other external component.
                if (validationInternalResult.Warning != CertificateValidationWarning.None)
                {
                    var validationResult = ToValidationResultResponse(validationInternalResult);

                    if (component == ComponentType.FileStoreService)
                    {
                        deployValidationResponse.FileServiceHttpCertificate = validationResult;
                    }
                    else
                    {
                        deployValidationResponse.ManagementServerHttpCertificate = validationResult;
                    }
                }
            }

            return deployValidationResponse;
        }

        /// <summary>
        /// Copies the stored validation results of a component's current external certificates into
        /// the response, used when the user skipped that component. A null or empty list leaves the
        /// response unchanged.
        /// </summary>
        private static void AddWarningsForExistingExternalCertificates(ComponentType component, ConnectCertificateDeployValidationResult validationResult, List<ExternalSystemCertificateView> externalCertificates)
        {
            if (externalCertificates == null || externalCertificates.Count == 0)
            {
                return;
            }

            if (component == ComponentType.ManagementServer)
            {
                validationResult.ManagementServerHttpCertificate = externalCertificates.FirstOrDefault(x => x.Owner == ComponentType.ManagementServer)?.ValidationResult;
            }

            if (component == ComponentType.FileStoreService)
            {
                var externalFsCertificates = externalCertificates.Where(x => x.Owner == ComponentType.FileStoreService).ToList();
                // The FileStoreService can have both a server and a root entry; each fills its own
                // slot, and a missing entry leaves that slot null.
                var httpCertificate = externalFsCertificates.FirstOrDefault(x => x.CertificateType == CertificateType.server);
                validationResult.FileServiceHttpCertificate = httpCertificate?.ValidationResult;

                var httpRootCertificate = externalFsCertificates.FirstOrDefault(x => x.CertificateType == CertificateType.root);
                validationResult.FileServiceRootCertificate = httpRootCertificate?.ValidationResult;
            }
        }

        /// <summary>
        /// Maps a validation error to an API error code and always throws. The three chain-related
        /// errors become CertificateChainValidationFailed, and every other error becomes
        /// InvalidCertificateForComponentInDeployConfig.
        /// </summary>
        private static void MapToErrorCodeThrowException(CertificateValidationError error, ComponentType component)
        {
            ErrorCode errorCode;
            switch (error)
            {
                case CertificateValidationError.CertificateChainValidationFailedOnUntrustedRoot:
                case CertificateValidationError.CertificateChainValidationFailedOnRevokation:
                case CertificateValidationError.CantVerifyX509CertificateChain:
                    errorCode = ErrorCode.CertificateChainValidationFailed;
                    break;
                default:
                    errorCode = ErrorCode.InvalidCertificateForComponentInDeployConfig;
                    break;
            }

            throw new InvalidArgumentException(errorCode, component.ToString());
        }

        /// <summary>
        /// Returns a key-strength warning for a stored row, or null. For example, a row whose
        /// KeyLengthBits is below the expected length for its KeyAlgorithm yields both numbers in
        /// the result. A row with unknown key length yields null.
        /// </summary>
        private static CertificateItemValidationResult? BuildValidationResult(ConnectCertificate item)
        {
            var expectedKeyLength = CertificateValidator.ToExpectedKeyLength(item.KeyAlgorithm);
            if (item.KeyLengthBits != null && item.KeyLengthBits < expectedKeyLength)
            {
                return new CertificateItemValidationResult
                {
                    Warning = CertificateValidationWarning.KeyStrengthInsufficient,
                    ActualPrivateKeyLength = item.KeyLengthBits.Value,
                    ExpectedPrivateKeyLength = expectedKeyLength
                };
            }

            return null;
        }

        /// <summary>
        /// Converts an internal validation result into the response shape, reading actual and
        /// expected key lengths from the validated certificate object.
        /// </summary>
        private static CertificateItemValidationResult ToValidationResultResponse(CertificateValidationResult internalResult)
        {
            return new CertificateItemValidationResult
            {
                Warning = internalResult.Warning,
                ActualPrivateKeyLength = CertificateValidator.GetKeyLength(internalResult.X509Certificate2!, out var keyAlgorithm),
                ExpectedPrivateKeyLength = CertificateValidator.ToExpectedKeyLength(keyAlgorithm)
            };
        }

        /// <summary>
        /// Starts activation of the certificates derived from the given root. After the MS wait
        /// period, a one-shot timer switches the LoggingService, FileStoreService and MS over;
        /// protocol adapters are sent ActivateCertificate actions immediately. The toggle stays set
        /// after this method returns and is cleared by the timer handler's finally.
        /// </summary>
        public async Task ActivateCertificatesFromRootAsync(ApplicationDbContext context, string rootCertificateThumbprint, bool activationCancellationFlagFromController,
            int mSWaitPeriodInMilliSeconds, int userId, bool overrideWaitTimer = false)
        {
            // Validation rejects a blank thumbprint, an out-of-range wait period and a root
            // without rows. When the controller flag asks for it, an incomplete deployment is also
            // rejected.
            var (componentCertificateList, rootCertificate) = await FetchAndValidateBeforeActivationAsync(
                context, rootCertificateThumbprint, activationCancellationFlagFromController,
                mSWaitPeriodInMilliSeconds, overrideWaitTimer, userId);

            try
            {
                IsCertificateActionRunning.SetValue(true);

                // Audited before the timer starts, so the entry exists even if the later
                // switch-over fails.
                AuditLoggingService.SystemRootCertificateTriggeredActivation(rootCertificate.Id, rootCertificate);

                // AutoReset false makes the timer fire once; the handler also stops it on entry.
                msTimer = new System.Timers.Timer(mSWaitPeriodInMilliSeconds) { AutoReset = false };
                // Timer events run on a thread-pool thread after this request has ended. The
                // handler opens its own database context rather than using this one.
                msTimer.Elapsed += async (sender, e) =>
                {
                    await RunCertificateActivationMSTimerCompleteEvent(sender, e, componentCertificateList, userId).ConfigureAwait(false);
                    return;
                };
                msTimer.Start();

                Log.Information("Starting certificate activation with root certificate thumbprint {RootCertificateThumbprint}", rootCertificateThumbprint);

                //call action to activate PA certificates
                ActivePaCertificates(componentCertificateList, mSWaitPeriodInMilliSeconds, overrideWaitTimer);
            }
            catch (Exception ex)
            {
                // The toggle is cleared here only on failure. On success it stays set until
                // RunCertificateActivationMSTimerCompleteEvent finishes.
                IsCertificateActionRunning.SetValue(false);
                Log.Error(ex, "Exception in certificate activation for root certificate thumbprint {RootCertificateThumbprint}", rootCertificateThumbprint);
                throw new FailedOperationException(ErrorCode.CertificateDeploymentFailure);
            }
        }

        /// <summary>
        /// Checks that no action is running, then validates the thumbprint and the wait period. It
        /// loads the activatable certificates for the root and finds the system root among them. It
        /// also confirms deployment is complete when asked to.
        /// </summary>
        private async Task<(List<ConnectCertificate>, ConnectCertificate)> FetchAndValidateBeforeActivationAsync(
            ApplicationDbContext context, string rootCertificateThumbprint, bool activationCancellationFlagFromController,
            int mSWaitPeriodInMilliSeconds, bool overrideWaitTimer, int userId)
        {
            if ((bool)IsCertificateActionRunning || !InBetweenActionsLock.IsAvailableFor(userId))
            {
                Log.Error("Certificate activation was attempted, but is currently in progress");
                throw new InvalidStateException(ErrorCode.CertificateOperationInProgress);
            }

            try
            {
                IsCertificateActionRunning.SetValue(true);
                if (string.IsNullOrWhiteSpace(rootCertificateThumbprint))
                {
                    Log.Error("Root certificate thumbprint cannot be null");
                    throw new InvalidArgumentException(ErrorCode.InvalidCertificateThumbprint, "thumbprint");
                }

                // With overrideWaitTimer the caller may use any wait period, e.g. a short one;
                // otherwise it must lie between 120000 and 600000 ms.
                if (!overrideWaitTimer)
                {
                    if (mSWaitPeriodInMilliSeconds > ActivationMSWaitPeriodMaxInMilliSeconds ||
                        mSWaitPeriodInMilliSeconds < ActivationMSWaitPeriodMinInMilliSeconds)
                    {
                        Log.Error("Invalid MS wait period provided {MSWaitPeriodInMilliSeconds}. Valid values are in the range of {ActivationMsWaitPeriodMinInMilliSeconds} and {ActivationMsWaitPeriodMaxInMilliSeconds}",
                            mSWaitPeriodInMilliSeconds, ActivationMSWaitPeriodMinInMilliSeconds,
                            ActivationMSWaitPeriodMaxInMilliSeconds);
                        throw new InvalidArgumentException(ErrorCode.InvalidMSWaitPeriodInMilliSeconds,
                            nameof(mSWaitPeriodInMilliSeconds));
                    }
                }

                // An empty list means the thumbprint matches no root with certificates to
                // activate.
                var componentCertificateList = await CertificateDatabaseService.GetCertificatesForActivationFromRootAsync(context, rootCertificateThumbprint).ConfigureAwait(false);

                if (!componentCertificateList.Any())
                {
                    Log.Error("Invalid certificate thumbprint");
                    throw new EntityNotFoundException(ErrorCode.InvalidCertificateThumbprint, rootCertificateThumbprint);
                }

                var rootCertificate = componentCertificateList.FirstOrDefault(isSystemRootCertificate);
                if (rootCertificate == null)
                {
                    Log.Error("Invalid certificate thumbprint");
                    throw new InvalidArgumentException(ErrorCode.InvalidCertificateThumbprint, "thumbprint");
                }

                // The deployment check runs only when the controller flag is true; a false flag
                // skips the database query.
                var deploymentIsIncomplete = activationCancellationFlagFromController &&
                                                await CertificateDatabaseService
                                                    .ValidateComponentCertificatesNotDeployed(context, rootCertificateThumbprint);
                if (deploymentIsIncomplete)
                {
                    Log.Error("Certificate activation cannot start if deployment is not complete");
                    throw new InvalidArgumentException(ErrorCode.CertificateDeploymentNotComplete, nameof(rootCertificateThumbprint));
                }

                return (componentCertificateList, rootCertificate);
            }
            finally
            {
                IsCertificateActionRunning.SetValue(false);
            }
        }

        /// <summary>
        /// Computes the protocol adapter timeout and sends ActivateCertificate actions for adapter
        /// certificates. These are the HTTP certificates of the types in
        /// ProtocolAdapterComponentsWithActivatableHttpCert, plus every Websocket or Ssl
        /// certificate in the list.
        /// </summary>
        private void ActivePaCertificates(List<ConnectCertificate> componentCertificateList, int mSWaitPeriodInMilliSeconds, bool overrideWaitTimer)
        {
            // For example, a 120000 ms MS wait gives adapters 150000 ms; with the override the
            // adapters get the same value as the MS wait.
            ActionPAWaitPeriodInMilliSeconds = !overrideWaitTimer
                ? mSWaitPeriodInMilliSeconds + ActivationPAIncrementWaitPeriodInMilliSeconds
                : mSWaitPeriodInMilliSeconds;

            // Component names are parsed case-insensitively; rows whose component is not a valid
            // ComponentType are skipped.
            var proxyCertList =
                from cert in componentCertificateList
                where
                    Enum.TryParse<ComponentType>(cert.Component, true, out var parsedComponent)
                    && ProtocolAdapterComponentsWithActivatableHttpCert.Contains(parsedComponent)
                    && cert.Protocol == Common.Certificate.Protocol.Http.ToString()
                select cert;

            // Websocket and Ssl certificates of any component are included. Adapters pick out
            // their own ones later, when the actions are sent.
            var componentCertList =
                from cert in componentCertificateList
                where cert.Protocol == Common.Certificate.Protocol.Websocket.ToString() ||
                      cert.Protocol == Common.Certificate.Protocol.Ssl.ToString()
                select cert;

            // HTTP certificates come first in the combined list, followed by Websocket and Ssl
            // ones.
            var protocolAdapterCertificateActivationList = proxyCertList.Concat(componentCertList).ToList();

            PerformCertificateActionForProtocolAdapter(protocolAdapterCertificateActivationList, "ActivateCertificate");
        }

        /// <summary>
        /// Passes straight through to the database service, which sets the active flag on each
        /// thumbprint/component pair.
        /// </summary>
        public async Task<List<ConnectCertificate>> UpdateIsActiveForAllConnectedCertificatesAsync(ApplicationDbContext context, List<(string thumbprint, ComponentType? component)> thumbprintList, bool activationStatus)
        {
            return await CertificateDatabaseService.UpdateIsActiveForAllConnectedCertificates(context, thumbprintList, activationStatus).ConfigureAwait(false);
        }

        /// <summary>
        /// Creates a new self-signed root with a generated password and stores it encrypted. The
        /// label is the request's label, or the certificate type name when none is given. It
        /// returns the PFX and password zipped in memory.
        /// </summary>
        public async Task<MemoryStream> GenerateRootCertificateAsync(ApplicationDbContext databaseContext, RootCertificateGenerateRequest generateRequest)
        {
            Log.Debug("Generating root cert with name {RootDistinguishedName}. {NumYearsRootValid} years valid.", ConnectRootCertificateDefaults.RootDistinguishedName, RootCertValidityPeriodInYears);

            var password = ConnectRootCertificateDefaults.GeneratePassword();
            // A 4096-bit key with the private key included, valid for
            // RootCertValidityPeriodInYears.
            var (rootCertificate, _) = CertificateUtilitiesInstance.GenerateCACertificate(ConnectRootCertificateDefaults.RootDistinguishedName, 
                "Dratavo Connect Infrastructure", RootCertValidityPeriodInYears, password, includeKey: true, 4096);

            // A blank or whitespace label falls back to the enum name of the default certificate
            // type.
            var labelOfTheCertificate = String.IsNullOrWhiteSpace(generateRequest.Label) ? Enum.GetName(typeof(CertificateType), ConnectRootCertificateDefaults.CertificateType) : generateRequest.Label;

            var certificateDescription = new CertificateDescription()
            {
                Password = password,
                CertificateType = ConnectRootCertificateDefaults.CertificateType,
                Protocol = ConnectRootCertificateDefaults.Protocol,
                Component = ConnectRootCertificateDefaults.ComponentType,
                Label = labelOfTheCertificate
            };
            // Exports the certificate to PFX with the generated password, then applies the same
            // private-key and remaining-lifetime checks used for imports.
            var connectCertificate = GetConnectCertificate(rootCertificate, password, "root.pfx", certificateDescription);

            var resultCertificate = await CertificateDatabaseService.AddCertificateDataAsync(databaseContext, connectCertificate);

            Log.Debug("Database save successful");

            AuditLoggingService.SystemRootCertificateGenerated(resultCertificate.Id, resultCertificate);

            // The zip carries the unencrypted PFX and its password, so the user can keep a copy of
            // the new root.
            return await CertificateUtilitiesInstance.ExportCertPfxInMemoryZipAsync(rootCertificate, connectCertificate.FileName, password);
        }

        /// <summary>
        /// Returns the current HTTPS certificate for each TLS handshake, ignoring both arguments.
        /// The read lock lets many handshakes read at once while blocking during a swap.
        /// </summary>
        public X509Certificate2 RunTimeHttpsCertificateSelector(ConnectionContext context, string dnsName)
        {
            runtimeHttpServerCertificateLocker.EnterReadLock();
            try
            {
                return runtimeHttpServerCertificate!;
            }
            finally
            {
                runtimeHttpServerCertificateLocker.ExitReadLock();
            }
        }

        /// <summary>
        /// Replaces the HTTPS certificate under the write lock, so no handshake sees a half-updated
        /// reference; new handshakes pick up the new certificate immediately.
        /// </summary>
        private void ChangeRunTimeHttpsCertificate(X509Certificate2 newHttpCertificate)
        {
            runtimeHttpServerCertificateLocker.EnterWriteLock();
            try
            {
                runtimeHttpServerCertificate = newHttpCertificate;
            }
            finally
            {
                runtimeHttpServerCertificateLocker.ExitWriteLock();
            }
        }

        /// <summary>
        /// Runs when the new-connection timer fires. It checks whether a health check has completed
        /// since activation and, if not, either re-arms the timer for five seconds or starts a
        /// health check run. The attempt counter caps how often this repeats.
        /// </summary>
        private async Task ValidateConnectionsWithNewCertificatesAsync(object? source, System.Timers.ElapsedEventArgs elapsedEventArgs)
        {
            Log.Information("Trying to run health check service for attempt {I}", HealthCheckRetryAttemptCounter);
            // Stopped first so a later Start below restarts it with the shorter interval.
            newConnectionTimer!.Stop();
            // The status is read once; the loop below does not refresh it.
            var healthStatus = HealthCheckService.GetHealthStatus();
            while (HealthCheckRetryAttemptCounter < HealthCheckRetryMaxAttemptCount)
            {
                // A missing completion time, or one earlier than the activation moment, means no
                // health check has yet run against the new connections.
                var healthCheckWasNotYetExecuted = healthStatus.LastCompletionTime == null
                                                   || healthStatus.LastCompletionTime < expectedHealthCheckCompletionTime;
                if (healthCheckWasNotYetExecuted)
                {
                    HealthCheckRetryAttemptCounter++;
                    // If a run is already in progress, waiting five seconds gives it time to
                    // finish. Otherwise a fresh run is started now.
                    if (HealthCheckService.GetCurrentHealthCheckRunStatus() == HealthCheckRunStatus.InProgress)
                    {
                        // if health-check service is running, means that MS-FS or MS-LS connection is not established yet, so adding some delay to make sure the health-check service has enough time to confirm the connection
                        newConnectionTimer.Interval = HealthCheckRetryWaitPeriod;
                        newConnectionTimer.Start();
                    }
                    else
                    {
                        // no need to increase the wait period since the previous health check is likely performed before the connections re-established
                        await HealthCheckService.RunHealthCheckAsync();
                    }
                }

                // The loop body runs at most once per timer firing; further attempts come from the
                // timer being started again.
                break;
            }
        }

        /// <summary>
        /// Timer handler for the end of the MS wait period. It switches the LoggingService,
        /// FileStoreService and MS to the new certificates, each in its own try, so one failure
        /// does not stop the others. It then links independent HTTP certificates to the new root
        /// and clears the running toggle in finally.
        /// </summary>
        private async Task<bool> RunCertificateActivationMSTimerCompleteEvent(object? source, System.Timers.ElapsedEventArgs elapsedEventArgs,
            List<ConnectCertificate> componentCertificateList, int userId)
        {
            // Stopped on entry as well, although AutoReset is false.
            msTimer?.Stop();
            try
            {
                // A new context is created because the request's context is gone by the time the
                // timer fires.
                using var context = MsDbContextFactory.CreateNewApplicationDbContext();
                var result = true;
                // The list was validated to contain a system root before the timer was armed.
                var rootCert = componentCertificateList.FirstOrDefault(isSystemRootCertificate)!;

                // first activate new LS certificates
                try
                {
                    // The LoggingService goes first, and the logging and telemetry clients are
                    // told the new root only after it succeeds.
                    await ActivateLSCertificateAsync(context, componentCertificateList).ConfigureAwait(false);

                    // Replaces the cached root so outgoing connections trust certificates from the
                    // new root.
                    connectActiveRootCertificate = ConvertConnectCertificateToX509Certificate2(rootCert);
                    Common.Logging.GlobalLogManager.SetLsClientRootCertificate(connectActiveRootCertificate);
                    Telemetry.TelemetryStaticHelper.SetOtelClientRootCertificate(connectActiveRootCertificate);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Exception in trying to activate new Logging Service certificate");
                    result = false;
                }

                // then activate new FS certificate
                try
                {
                    // The FileStoreService switches next; a failure here marks the result false
                    // but the MS switch still runs.
                    await ActivateFSCertificateAsync(context, componentCertificateList).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Exception in trying to activate new FS certificate");
                    result = false;
                }

                // finally activate new MS/WS certificates
                try
                {
                    // The MS switch runs last, because it restarts adapter connections and arms
                    // the follow-up timers.
                    await InitiateMSReconnectionWithNewCertificates(context, componentCertificateList, userId).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Exception in trying to restart MS with new WS certificates");
                    result = false;
                }

                // trying to make independent http certificate linked with new root
                await CertificateDatabaseService.LinkIndependentHttpCertificateWithNewRootAsync(context, rootCert?.Thumbprint);

                Log.Debug("Switching MS, FS, LS to new certificates successful: {Result}", result);
                return result;
            }
            finally
            {
                // Clears the toggle set when activation started, ending the action for
                // CanRunCertificateActionForUser.
                IsCertificateActionRunning.SetValue(false);
            }
        }

        /// <summary>
        /// Tells the LoggingService to activate its certificate by thumbprint and resets its
        /// activation action status. It then throws if the service refused; otherwise it records
        /// the certificate as active.
        /// </summary>
        private async Task ActivateLSCertificateAsync(ApplicationDbContext context, List<ConnectCertificate> connectCertificates)
        {
            Log.Information("Switching LS to new certificate");

            // The first LoggingService row in the list is used; there is one per generation.
            var serverCertificate = connectCertificates.FirstOrDefault(x => x.Component == ComponentType.LoggingService.ToString());
            if (serverCertificate == null)
            {
                throw new Exception("Server certificate of Logging Service is not defined");
            }

            var result = await LoggingServiceClient.ActivateCertificateAsync(serverCertificate.Thumbprint, CancellationToken.None).ConfigureAwait(false);

            // The action status is reset before the result is checked, so it is cleared even when
            // activation fails.
            await CertificateDatabaseService.UpdateCertificateActivationActionResponse(context, serverCertificate.Thumbprint,
                ComponentType.LoggingService, false, false);

            if (!result)
            {
                throw new FailedOperationException(ErrorCode.LoggingServiceCertificateActivationFailed);
            }

            // Only reached when the service reported success.
            await CertificateDatabaseService.UpdateComponentCertificateOnActivationSuccessAsync(context, ComponentType.LoggingService,
                serverCertificate.CertificateType, serverCertificate.Thumbprint);
        }

        /// <summary>
        /// Tells the FileStoreService to activate three thumbprints: the system root, its HTTP root
        /// and its HTTP server certificate. Missing ones are sent as empty strings. It updates
        /// action status and, on success, active status for the HTTP certificates.
        /// </summary>
        private async Task ActivateFSCertificateAsync(ApplicationDbContext context, List<ConnectCertificate> connectCertificates)
        {
            Log.Information("Switching FS to new certificates");

            var systemRootCertificate = connectCertificates.FirstOrDefault(isSystemRootCertificate);
            if (systemRootCertificate == null)
            {
                throw new Exception("System root certificate to use in FS not found");
            }

            // The FileStoreService HTTP server certificate may be absent, for example when the
            // user skipped it.
            var httpServerCertificate = connectCertificates.FirstOrDefault(x =>
                x.CertificateType != CertificateType.root.ToString() &&
                x.Protocol == Common.Certificate.Protocol.Http.ToString() &&
                x.Component == ComponentType.FileStoreService.ToString()
            );

            // Decides whether the HTTP server certificate chains to the system root or to a
            // separate FileStoreService HTTP root.
            var (useSystemRootAsHttpRoot, httpRootCertificate) = SelectHttpRoot(httpServerCertificate, systemRootCertificate, connectCertificates);

            // Empty strings tell the service no HTTP root or server certificate is being changed.
            var result = await FileStoreClient.ActivateCertificatesAsync(systemRootCertificate.Thumbprint, httpRootCertificate?.Thumbprint ?? string.Empty,
                httpServerCertificate?.Thumbprint ?? string.Empty, CancellationToken.None).ConfigureAwait(false);

            if (httpServerCertificate != null)
            {
                await CertificateDatabaseService.UpdateCertificateActivationActionResponse(context, httpServerCertificate.Thumbprint,
                    ComponentType.FileStoreService, false, false, httpServerCertificate.LinkedRootCertificateThumbprint);

                // A separate HTTP root is updated too, so it shows as still in use and is not
                // treated as removable.
                if (!useSystemRootAsHttpRoot)
                {
                    // to indicate that different http root is still in use and cannot be removed, we need to update its status as well
                    await CertificateDatabaseService.UpdateCertificateActivationActionResponse(context, httpRootCertificate!.Thumbprint,
                        ComponentType.FileStoreService, false, false, httpRootCertificate.LinkedRootCertificateThumbprint);
                }
            }

            // Throws after the status updates above, so those happen even on failure.
            if (!result)
            {
                throw new FailedOperationException(ErrorCode.FileStoreCertificateActivationFailed);
            }

            if (httpServerCertificate != null)
            {
                await CertificateDatabaseService.UpdateComponentCertificateOnActivationSuccessAsync(context, ComponentType.FileStoreService,
                        httpServerCertificate.CertificateType, httpServerCertificate.Thumbprint, httpServerCertificate.LinkedRootCertificateThumbprint)
                    .ConfigureAwait(false);

                if (!useSystemRootAsHttpRoot)
                {
                    await CertificateDatabaseService.UpdateComponentCertificateOnActivationSuccessAsync(context, ComponentType.FileStoreService,
                            httpRootCertificate!.CertificateType, httpRootCertificate.Thumbprint, httpRootCertificate.LinkedRootCertificateThumbprint)
                        .ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Picks the HTTP root for the FileStoreService server certificate. With no server
        /// certificate it returns (false, null). If the certificate's root is the system root it
        /// returns (true, system root). Otherwise it returns the FileStoreService HTTP root from
        /// the list, or throws when none exists.
        /// </summary>
        private (bool UseSystemRootAsHttpRoot, ConnectCertificate? HttpRootCertificate) SelectHttpRoot(ConnectCertificate? httpServerCertificate,
            ConnectCertificate systemRootCertificate, List<ConnectCertificate> connectCertificates)
        {
            if (httpServerCertificate == null)
            {
                return (false, null);
            }

            if (httpServerCertificate.RootCertificateThumbprint == systemRootCertificate.Thumbprint)
            {
                return (true, systemRootCertificate);
            }

            var httpRootCertificate = connectCertificates.FirstOrDefault(x =>
                x.CertificateType == CertificateType.root.ToString() &&
                x.Protocol == Common.Certificate.Protocol.Http.ToString() &&
                x.Component == ComponentType.FileStoreService.ToString()
            );
            if (httpRootCertificate == null)
            {
                throw new Exception("HTTP root certificate to use in FS not found");
            }

            return (false, httpRootCertificate);
        }

        /// <summary>
        /// Switches the MS to the new certificates. The order is: MS HTTPS certificate, file store
        /// client reset, adapter Websocket restart, database activation, JWT signing key, health
        /// check data, then cluster certificates. It then arms two timers: a connection check after
        /// 60000 ms and root deployment to devices after 90000 ms.
        /// </summary>
        private async Task InitiateMSReconnectionWithNewCertificates(ApplicationDbContext context, List<ConnectCertificate> connectCertificates, int userId)
        {
            Log.Information("Initiating MS WS connection restart with new certificates");

            var rootCertificateDbObject = connectCertificates.FirstOrDefault(isSystemRootCertificate);
            // Only the Websocket certificate generated for this MS instance's ComponentId is used;
            // other cluster members have their own.
            var msCertificateWebsocketObject = connectCertificates.FirstOrDefault(x =>
                    x.Component == ComponentType.ManagementServer.ToString() &&
                    x.CertificateType != CertificateType.root.ToString() &&
                    x.Protocol == Common.Certificate.Protocol.Websocket.ToString() &&
                    x.ComponentId == MSParameterInfo.ComponentId); // needs to be a deployed cert specifically for the master
            var jwtCertificateObject = connectCertificates.FirstOrDefault(x =>
                x.Component == ComponentType.ManagementServer.ToString() &&
                x.CertificateType != CertificateType.root.ToString() &&
                x.Protocol == Common.Certificate.Protocol.MsApiToken.ToString());
            var httpCertificateObject = connectCertificates.FirstOrDefault(x =>
                x.Component == ComponentType.ManagementServer.ToString() &&
                x.CertificateType == CertificateType.server.ToString() &&
                x.Protocol == Common.Certificate.Protocol.Http.ToString());

            // Both root and Websocket certificates are needed to restart the adapter connection
            // below.
            var rootCert = ConvertConnectCertificateToX509Certificate2(rootCertificateDbObject!);
            var wsCert = ConvertConnectCertificateToX509Certificate2(msCertificateWebsocketObject!);
            // Exportable and PersistKeySet keep the JWT key usable for signing.
            var jwtCert = ConvertConnectCertificateToX509Certificate2(jwtCertificateObject!, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

            // The HTTPS certificate is switched before the adapter connection restart.
            await ActivateMsHttpCertificateAsync(context, httpCertificateObject);
            // Clears the file store client's cached HTTP root so its next connection picks up the
            // new one.
            FileStoreClient.ResetRootHttpCertificate();

            Log.Information("Initiating transaction with communication service for MS WS connection restart");
            // Restarts adapter Websocket connections so they use the new root and server
            // certificate.
            CommunicationService.RestartPAConnection(rootCert, wsCert);

            Log.Information("Activating MS WS certificate {Thumbprint} and root certificate {S} and JWT token cert {Thumbprint1}", msCertificateWebsocketObject!.Thumbprint, rootCertificateDbObject!.Thumbprint, jwtCertificateObject!.Thumbprint);
            await CertificateDatabaseService.ActivateMsNonClusterCertificates(context, rootCertificateDbObject.Thumbprint,
                msCertificateWebsocketObject.Thumbprint, jwtCertificateObject.Thumbprint).ConfigureAwait(false);
            Log.Information("Activated MS non-cluster certificates.");

            // New tokens are signed with the new certificate from here on.
            JwtService.SetSigningCertificate(jwtCert);

            // A null expiry is replaced with a date 1000 years ahead, so the health check shows no
            // expiry warning for it.
            HealthCheckService.UpdateCertificateStatusForMS(rootCertificateDbObject.Thumbprint,
                rootCertificateDbObject.ExpiryDate ?? DateTimeOffset.UtcNow.AddYears(1000), // root certificate is special - it has no validity period (cannot be set explicitly)
                msCertificateWebsocketObject.Thumbprint, msCertificateWebsocketObject.ExpiryDate ?? DateTimeOffset.UtcNow.AddYears(1000), Common.Certificate.Protocol.Websocket);
            Log.Information("Update health check status with new MS WS certificate {Thumbprint}", msCertificateWebsocketObject.Thumbprint);

            Log.Information("Initiating MS CLUSTER connection restart with new certificates (if is in cluster)");
            // Marks MS Websocket and MsCluster certificates active and asks cluster orchestration
            // to apply the change.
            await ActivateMsClusterCertificatesAsync(context, connectCertificates).ConfigureAwait(false);
            // 30000 × 2 = 60000 ms before checking that components reconnected.
            var newConnectionValidationWaitPeriod = MSWaitPeriodIncrementForValidatingNewConnectionInMilliSeconds * 2;
            Log.Information("Starting timer with {MsWaitPeriodIncrementForValidatingNewConnectionInMilliSeconds} ms for components to switch over", newConnectionValidationWaitPeriod);
            newConnectionTimer = new System.Timers.Timer(newConnectionValidationWaitPeriod) { AutoReset = false };

            // Set before the timer starts, so only health checks finishing after this moment count
            // as confirming the new connections.
            expectedHealthCheckCompletionTime = DateTimeOffset.UtcNow;
            newConnectionTimer.Elapsed += async (sender, e) =>
            {
                await ValidateConnectionsWithNewCertificatesAsync(sender, e);
                return;
            };
            newConnectionTimer.Start();
            
            // root certificate deployment to devices starts 30 seconds after the new connections are validated
            int postCertificateActivationTimerDuration = MSWaitPeriodIncrementForValidatingNewConnectionInMilliSeconds * 3;
            // 30000 × 3 = 90000 ms, 30 seconds after the connection check fires.
            rootCertificateDeploymentTimer = new System.Timers.Timer(postCertificateActivationTimerDuration) { AutoReset = false };
            // The handler starts the async deployment without waiting for it; that method catches
            // and logs its own errors.
            rootCertificateDeploymentTimer.Elapsed += (sender, e) =>
            {
                InvokeRootCertificateDeploymentAsync(userId);
                return;
            };
            // When activation is done in a cluster, for the same root as before, new deployment will solve the issue of cluster AAA not yet connected
            rootCertificateDeploymentTimer.Start();
        }

        /// <summary>
        /// Switches the HTTPS certificate to the given row. A null row means no HTTP certificate is
        /// linked to the new root, and nothing happens. Trust store rows are loaded from the local
        /// store and their thumbprint is saved as the startup config. Database rows are decrypted.
        /// In both cases the live certificate is swapped and the row marked active.
        /// </summary>
        private async Task ActivateMsHttpCertificateAsync(ApplicationDbContext context, ConnectCertificate? msHttpCertificateObject)
        {
            Log.Debug("Switching MS Http certificate");

            if (msHttpCertificateObject == null)
            {
                Log.Debug("MS Http certificate linked to target root not found. No switch needed.");
                return;
            }

            X509Certificate2 msHttpCertificateX509;
            // The trust store branch is chosen by the current startup mode, not by the row's own
            // IsFromTrustStore flag.
            if (httpCertificateLoadedFromStore)
            {
                Log.Debug("Using MS Http certificate from the trust store");

                // When the thumbprint matches the one in use, the row is marked active but the
                // live certificate is not swapped.
                if (CertificateUtilities.AreEqualThumbprints(httpCertificateStoreThumbprint, msHttpCertificateObject.Thumbprint))
                {
                    Log.Debug("MS Http Certificate Thumbprint equals to the existing one. Switch not needed");
                    await CertificateDatabaseService.UpdateComponentCertificateOnActivationSuccessAsync(context, ComponentType.ManagementServer, 
                        msHttpCertificateObject.CertificateType, msHttpCertificateObject.Thumbprint, msHttpCertificateObject.LinkedRootCertificateThumbprint);
                    return;
                }
                
                msHttpCertificateX509 = CertificateUtilitiesInstance.GetCertificateFromLocalTrustStore(msHttpCertificateObject.Thumbprint, false); // note: trust store access is synchronous

                // Persists the new thumbprint so the next startup loads this certificate from the
                // trust store.
                await ApplicationConfigService.UpsertConfigAsync(context, "httpCertificateThumbprint", msHttpCertificateObject.Thumbprint);
                // Keeps the in-memory thumbprint in step with the saved config, for later
                // comparisons and external-certificate views.
                httpCertificateStoreThumbprint = msHttpCertificateObject.Thumbprint;
            }
            else
            {
                msHttpCertificateX509 = ConvertConnectCertificateToX509Certificate2(msHttpCertificateObject);
            }

            // From here on, new TLS handshakes use the new certificate.
            ChangeRunTimeHttpsCertificate(msHttpCertificateX509);

            var thumbprintList = new List<(string Thumbprint, ComponentType? Component)> { (msHttpCertificateObject.Thumbprint, ComponentType.ManagementServer) };
            await CertificateDatabaseService.UpdateIsActiveForAllConnectedCertificates(context, thumbprintList, true);
        }

        /// <summary>
        /// Sends the given certificate action to each protocol adapter that is not in the Cluster
        /// role. Adapters are handled one after another, each awaited before the next.
        /// </summary>
        private async Task PerformCertificateActionForProtocolAdapter(
            List<ConnectCertificate> connectCertificates, string actionId)
        {
            var protocolAdapters = ProtocolAdaptersService.GetProtocolAdapters();
            // Adapters in the Cluster role are excluded.
            protocolAdapters = protocolAdapters.Where(p => p.ClusterRole != ProtocolAdapterClusterRole.Cluster);

            var adaptersList = protocolAdapters.ToList();
            Log.Information("performing certificate action '{ActionId}' for {Count} physical PAs...", actionId, adaptersList.Count);

            foreach (var paInput in adaptersList)
            {
                Log.Information("Certificate action '{ActionId}' initiated for Protocol adapter id {ProtocolAdapterInternalId} and name {ProtocolAdapterName}", actionId, paInput.InternalId, paInput.Name);
                await SendProtocolAdapterCertificateActionAsync(paInput, connectCertificates, actionId);
            }
        }

        /// <summary>
        /// Fills an action's inputs from one certificate row. It first clears the inputs, then
        /// decrypts the content and password, and adds one input per public property of the message
        /// type, named after the property. It returns false, and leaves the action partly filled,
        /// when either decryption fails.
        /// </summary>
        private bool TryAddValuesForCertificateAction(Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action protocolAdapterCertificateAction, ConnectCertificate certificateObject,
            string rootCertificateThumbprint, string actionId, Type messageObjectType, ComponentType componentConnectedFrom)
        {
            // Clearing allows the method to fill a fresh action even if inputs were added earlier.
            protocolAdapterCertificateAction.Inputs.Clear();

            Log.Debug("Adding input values for certificate  action {ActionId} for certificate id {CertificateObjectId} and thumbprint {CertificateObjectThumbprint}", actionId, certificateObject.Id, certificateObject.Thumbprint);

            Log.Information("Decrypting certificate data for certificate id {CertificateObjectId}", certificateObject.Id);
            if (!EncryptionService.TryDecrypt(certificateObject.Content, out var decryptedCertificate))
            {
                Log.Error("Certificate data could not be decrypted while trying to add to the inputs of Certificate action {ActionId}", actionId);
                return false;
            }
            Log.Information("Successfully decrypted certificate data for certificate id {CertificateObjectId}", certificateObject.Id);

            Log.Information("Decrypting certificate password for certificate id {CertificateObjectId}", certificateObject.Id);
            var decryptedPassword = string.Empty;
            // A null password is decrypted as an empty string.
            if (!EncryptionService.TryDecrypt(certificateObject.Password ?? string.Empty, out decryptedPassword))
            {
                Log.Error("Password could not be decrypted while trying to add to the inputs of Certificate action {ActionId}", actionId);
                return false;
            }
            Log.Information("Successfully decrypted certificate password for certificate id {CertificateObjectId}", certificateObject.Id);

            // The message type's properties decide which inputs exist and in what order they are
            // added.
            foreach (var property in Type.GetType(messageObjectType.AssemblyQualifiedName!)!.GetProperties())
            {
                protocolAdapterCertificateAction.Inputs.Add(property.Name, new ActionInput());
                protocolAdapterCertificateAction.Inputs[property.Name].Id = property.Name;
                protocolAdapterCertificateAction.Inputs[property.Name].Values = new ListOfValues();
                // Properties the switch does not handle take the value of the row property with
                // the same name, with an empty string as fallback.
                var certificateObjectPropertyValue = certificateObject.TryGetPropertyValue(property.Name, "");

                switch (property.Name)
                {
                    case nameof(CertificateInfo.Certificate):
                        // The certificate is sent as a JSON file object named by the thumbprint,
                        // holding the decrypted PFX bytes.
                        protocolAdapterCertificateAction.Inputs[property.Name].Values!.Value.Add((new FileType(certificateObject.Thumbprint,"application/application/x-pkcs12",decryptedCertificate)).ToJson());
                        break;
                    case nameof(CertificateActivationCancellationInfo.TimeoutInMs):
                        // For actions other than ActivateCertificate, the TimeoutInMs input is
                        // left with an empty value list; continue skips adding a value.
                        if (!actionId.Equals("ActivateCertificate"))
                        {
                            continue;
                        }
                        // Value set by ActivePaCertificates, e.g. 150000 for a 120000 ms MS wait.
                        protocolAdapterCertificateAction.Inputs[property.Name].Values!.Value.Add(ActionPAWaitPeriodInMilliSeconds.ToString());
                        break;
                    case nameof(CertificateActivationCancellationInfo.RootCertificateThumbprint):
                        // Always the public system root's thumbprint passed in by the caller, not
                        // the row's own root thumbprint.
                        protocolAdapterCertificateAction.Inputs[property.Name].Values!.Value.Add(rootCertificateThumbprint);
                        break;
                    case nameof(CertificateInfo.Password):
                        protocolAdapterCertificateAction.Inputs[property.Name].Values!.Value.Add(decryptedPassword);
                        break;
                    case nameof(CertificateActivationCancellationInfo.Component):
                        // The component the certificate is sent for, e.g. WebhookReceiver for
                        // certificates forwarded through a WebAgentBridge adapter.
                        protocolAdapterCertificateAction.Inputs[property.Name].Values!.Value.Add(componentConnectedFrom.ToString());
                        break;
                    default:
                        protocolAdapterCertificateAction.Inputs[property.Name].Values!.Value.Add(certificateObjectPropertyValue!);
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Sends one adapter its certificate actions. For DeployCertificate it first sends the
        /// public part of the system root. It then sends each certificate for the adapter's
        /// component type and, for WebAgentBridge adapters only, each WebhookReceiver certificate.
        /// A certificate whose inputs cannot be filled is logged and skipped.
        /// </summary>
        private async Task SendProtocolAdapterCertificateActionAsync(ProtocolAdapter protocolAdapter, List<ConnectCertificate> connectCertificates, string actionId)
        {
            var paComponentType = protocolAdapter.ComponentType;
            // Activation and cancellation messages use this type's properties as inputs;
            // deployment switches to CertificateInfo below.
            var messageObjectType = typeof(CertificateActivationCancellationInfo);

            Log.Information("Sending certificate {ActionId} for component type {PaComponentType} ", actionId, paComponentType);
            // Only rows whose component matches this adapter's type are sent to it.
            var paCertificateObjectList = connectCertificates
                .Where(x => x.Component == paComponentType.ToString()).ToList();
            // First throws when no system root is in the list; callers pass lists already checked
            // for one.
            ConnectCertificate systemRootCertificate = connectCertificates.First(isSystemRootCertificate);
            var (rootCertificateBytes, rootPassword) = CertificateDatabaseService.ExtractCertificateAndPasswordFromDbObject(systemRootCertificate);
            var decryptedRootCertificate = new X509Certificate2(rootCertificateBytes, rootPassword ?? string.Empty, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
            // Exporting as Cert keeps only the public certificate, so the root's private key is
            // never sent to adapters.
            var publicPartOfRootCertificateBytes = decryptedRootCertificate.Export(X509ContentType.Cert);

            Log.Information("Encrypting root certificate data");
            publicPartOfRootCertificateBytes = EncryptionService.Encrypt(publicPartOfRootCertificateBytes);
            Log.Information("Successfully encrypted root certificate data");
            // A copy is changed so the shared row keeps its original content and password. Key
            // data is cleared because the export has no private key.
            var publicRootCertificate = systemRootCertificate.Clone();
            publicRootCertificate.Content = publicPartOfRootCertificateBytes;
            publicRootCertificate.Password = string.Empty;
            publicRootCertificate.KeyLengthBits = 0;
            publicRootCertificate.KeyAlgorithm = CertificateKeyAlgorithm.Unknown;

            // This action object is used for the root message only; each certificate below gets a
            // new one.
            var protocolAdapterCertificateAction = ActionCreationService.CreateAction(actionId, actionId);

            //adding deployment of system root certificate to PA deployment message
            if (actionId.Equals("DeployCertificate"))
            {
                // From here on every message in this call, including the per-certificate loop,
                // uses CertificateInfo's properties.
                messageObjectType = typeof(CertificateInfo);
                if (TryAddValuesForCertificateAction(protocolAdapterCertificateAction, publicRootCertificate, publicRootCertificate.Thumbprint, actionId, messageObjectType, paComponentType))
                {
                    await InitiateSendingMessageToTransactionEngineAsync(protocolAdapterCertificateAction, protocolAdapter, publicRootCertificate.Thumbprint);
                }
                else
                {
                    Log.Error("Could not add input values for certificate action {ActionId} for root certificate with thumbprint {Thumbprint}.", actionId, publicRootCertificate.Thumbprint);
                }
            }

            // One message is sent per certificate, each awaited in turn.
            foreach (var certificateObject in paCertificateObjectList)
            {
                // A new action per certificate keeps each message's inputs separate.
                protocolAdapterCertificateAction = ActionCreationService.CreateAction(actionId, actionId);
                Log.Debug("PA certificate thumbprint {Thumbprint} certificate type {CertificateType} protocol {Protocol}",
                    certificateObject.Thumbprint, certificateObject.CertificateType, certificateObject.Protocol);

                if (TryAddValuesForCertificateAction(protocolAdapterCertificateAction, certificateObject, publicRootCertificate.Thumbprint, actionId, messageObjectType, paComponentType))
                {
                    await InitiateSendingMessageToTransactionEngineAsync(protocolAdapterCertificateAction, protocolAdapter, certificateObject.Thumbprint);
                }
                else
                {
                    Log.Error("Could not add input values for certificate  action {ActionId} for PA certificate with thumbprint {Thumbprint}.", actionId, certificateObject.Thumbprint);
                }
            }

            // Only WebAgentBridge adapters also carry WebhookReceiver certificates.
            if (paComponentType != ComponentType.WebAgentBridge)
            {
                return;
            }

            // These are sent through this adapter with WebhookReceiver as the component input.
            var whrCertificateObjectList = connectCertificates
                .Where(x => x.Component == ComponentType.WebhookReceiver.ToString()).ToList();

            foreach (var certificateObject in whrCertificateObjectList)
            {
                protocolAdapterCertificateAction = ActionCreationService.CreateAction(actionId, actionId);
                Log.Debug("WHR certificate thumbprint {Thumbprint} certificate type {CertificateType} protocol {Protocol}",
                    certificateObject.Thumbprint, certificateObject.CertificateType, certificateObject.Protocol);

                if (TryAddValuesForCertificateAction(protocolAdapterCertificateAction, certificateObject, publicRootCertificate.Thumbprint, actionId, messageObjectType, ComponentType.WebhookReceiver))
                {
                    await InitiateSendingMessageToTransactionEngineAsync(protocolAdapterCertificateAction, protocolAdapter, certificateObject.Thumbprint);
                }
                else
                {
                    Log.Error("Could not add input values for certificate action with action id {ActionId} for WHR certificate with thumbprint {Thumbprint}.", actionId, certificateObject.Thumbprint);
                }
            }
        }

        /// <summary>
        /// Wraps an action in a protocol invocation for the adapter's first protocol and records
        /// the request so its response can be matched. It then sends the message to the transaction
        /// engine.
        /// </summary>
        private async Task InitiateSendingMessageToTransactionEngineAsync(Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action protocolAdapterCertificateAction, ProtocolAdapter protocolAdapter, string certificateThumbprint)
        {
            var protocol = ProtocolAdaptersService.GetProtocolsByProtocolAdapterId(protocolAdapter.Id).FirstOrDefault();
            // A fresh request id per message; together with the adapter's internal id it keys the
            // tracking map.
            var requestId = RequestIdHelper.GetNextRequestId();
            var message = new ProtocolActionInvocation
            {
                Action = protocolAdapterCertificateAction,
                RequestId = requestId,
                ProtocolAdapterId = protocolAdapter.InternalId,
                ProtocolId = protocol!.InternalId,
                ActionTrackingInfo = new ActionTrackingInfo()
            };

            Log.Information("Initiate sending message to transaction engine for thumbprint{CertificateThumbprint} and request id {RequestId}", certificateThumbprint, requestId);
            // Recorded before sending, so a quick response can still be matched. GetOrAdd keeps an
            // existing entry for the same key.
            ActiveProtocolAdapterCertificateActionRequests.GetOrAdd((protocolAdapter.InternalId, requestId), certificateThumbprint);

            var transactionEngineMessage = new IncomingTransactionEngineMessage
            {
                ProtocolAction = message
            };

            await CommunicationService.SendMsgToTransactionEngineAsync(transactionEngineMessage, null);
        }

        /// <summary>
        /// Handles an adapter's reply to a certificate action. It looks up the thumbprint recorded
        /// for the request and updates that certificate's deployment or activation status depending
        /// on the action id. Unknown action ids change nothing, and all exceptions are logged and
        /// swallowed.
        /// </summary>
        public async Task UpdateProtocolAdapterCertificateActionStateAsync(ApplicationDbContext context, ActionResponse actionResponse, string actionId)
        {
            try
            {
                Log.Information("Certificate action update response {ActionResponseSuccess} received for PA {ActionResponseProtocolAdapterInternalId} and  and request Id {ActionResponseRequestId} and action id {ActionId}",
                    actionResponse.Success, actionResponse.ProtocolAdapterInternalId, actionResponse.RequestId, actionId);
                
                // A missing entry leaves thumbprint null, which is then passed on as is.
                ActiveProtocolAdapterCertificateActionRequests.TryGetValue((actionResponse.ProtocolAdapterInternalId, actionResponse.RequestId), out var thumbprint);

                switch (actionId)
                {
                    case "DeployCertificate":
                        // On success both flags passed are true; on failure both are false.
                        await CertificateDatabaseService.UpdateCertificateDeploymentActionResponse(
                            context, thumbprint, null, actionResponse.Success, actionResponse.Success);
                        break;
                    case "ActivateCertificate":
                        // Both flags passed are the negation of Success: true when the adapter
                        // failed to activate, false when it succeeded.
                        await CertificateDatabaseService.UpdateCertificateActivationActionResponse(
                            context, thumbprint, null, !actionResponse.Success, !actionResponse.Success);
                        break;
                    case "CancelCertificateActivation":
                        // The first flag passed is always false; the second is true only when
                        // cancellation failed.
                        await CertificateDatabaseService.UpdateCertificateActivationActionResponse(
                            context, thumbprint, null, false, !actionResponse.Success);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Swallowed so a single bad response does not break message handling.
                Log.Error(ex, "Exception occurred when attempting to perform action {ActionId} on certificate for response paID: {ActionResponseProtocolAdapterInternalId} requestID:{ActionResponseRequestId} {EMessage}", actionId, actionResponse.ProtocolAdapterInternalId, actionResponse.RequestId, ex.Message);
            }
        }

        /// <summary>
        /// Creates the directory when it does not exist; an existing directory is left unchanged.
        /// </summary>
        private void CreatePathForCertificateDirectory(string directoryName)
        {
            Log.Information("Certificate directory path {DirectoryName}", directoryName);

            var dirExists = System.IO.Directory.Exists(directoryName);
            if (!dirExists)
            {
                Log.Debug("Certificate path for {DirectoryName} does not exist and needs to be created", directoryName);
                System.IO.Directory.CreateDirectory(directoryName);
            }
        }


        /// <summary>
        /// Marks ManagementServer certificates from the list as deployed. Database-held ones are
        /// first test-decrypted to confirm their content is readable. No network call is involved,
        /// because these certificates are used by this process itself.
        /// </summary>
        private async Task DeployMSCertificate(ApplicationDbContext context, List<ConnectCertificate> connectCertificates)
        {
            Log.Information("Deploy MS certificate started");

            var msCertificates = connectCertificates.Where(x => x.Component == ComponentType.ManagementServer.ToString());
            foreach (var m in msCertificates)
            {
                Log.Debug("MS certificate thumbprint {Thumbprint} deployment status update", m.Thumbprint);

                // Trust store certificates have no stored content to decrypt.
                if (!m.IsFromTrustStore)
                {
                    Log.Information("Decrypting certificate data for MS certificate");
                    // The decrypted bytes are discarded; a failure is only logged and does not
                    // stop the status update.
                    if (EncryptionService.TryDecrypt(m.Content, out var _))
                    {
                        Log.Information("Successfully decrypted certificate data for MS certificate");
                    }
                    else
                    {
                        Log.Error("MS certificate could not be decrypted during deployment");
                    }
                }

                // Root rows are skipped; only component certificates get a deployment status.
                if (m.CertificateType != CertificateType.root.ToString())
                {
                    await CertificateDatabaseService.UpdateCertificateDeploymentActionResponse(context, m.Thumbprint, ComponentType.ManagementServer, true, true, m.LinkedRootCertificateThumbprint);
                }
            }
        }

        /// <summary>
        /// Sends the LoggingService HTTP certificate, decrypted and Base64 encoded, to the service.
        /// On success it marks the row deployed. A missing row, an exception or a false result is
        /// logged and returns without throwing, so deployment carries on.
        /// </summary>
        private async Task DeployLSCertificateAsync(ApplicationDbContext context, List<ConnectCertificate> connectCertificates)
        {
            Log.Information("Starting certificate deployment for LS");

            // The first LoggingService row is used.
            var lsCertificateObject = connectCertificates.Find(x => x.Component == ComponentType.LoggingService.ToString());
            if (lsCertificateObject == null)
            {
                Log.Error("LS certificate deployment failed as LS certificate object is null");
                return;
            }

            // Returns decrypted content and password ready to be sent.
            var (certificateData, password) = CertificateDatabaseService.ExtractCertificateAndPasswordFromDbObject(lsCertificateObject);

            CertificateBase64Dto requestMesage = new CertificateBase64Dto() // [MESS-25881] no guts to integrate model dependency in common
            {
                FileName = "cert.pfx",
                Protocol = Common.Certificate.Protocol.Http,
                CertificateType = CertificateType.server,
                ContentBase64 = Convert.ToBase64String(certificateData),
                Password = password,
                RootCertificateThumbprint = lsCertificateObject.RootCertificateThumbprint,
                Thumbprint = lsCertificateObject.Thumbprint
            };

            bool lsCertificateDeploymentResult;
            // Exceptions from the call are logged and end this step only, leaving the row's status
            // unchanged.
            try
            {
                // Invoke LS API
                lsCertificateDeploymentResult = await LoggingServiceClient.DeployCertificatesAsync(requestMesage, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to deploy certificate to Logging Service, exception occurred");
                return;
            }
            if (!lsCertificateDeploymentResult)
            {
                Log.Error("Failed to deploy certificate to Logging service, result is unsuccessful");
                return;
            }

            Log.Information("LS certificate deployment finished with result {Result}", lsCertificateDeploymentResult);
            // Reached only on success, so both flags are true here.
            await CertificateDatabaseService.UpdateCertificateDeploymentActionResponse(context, lsCertificateObject.Thumbprint, ComponentType.LoggingService, lsCertificateDeploymentResult, lsCertificateDeploymentResult).ConfigureAwait(false);
        }

        private async Task DeployFSCertificateAsync(ApplicationDbContext context, List<ConnectCertificate> connectCertificates, ConnectCertificateDeployRequest deployRequest)
        {
            Log.Information("Starting certificate deployment for FSS");

            var rootCertificates = connectCertificates.Where(x => x.CertificateType == CertificateType.root.ToString()).ToList();
            // The system root is the root row whose component is not FileStoreService; a
            // FileStoreService root is its separate HTTP root.
            var systemRootObject = rootCertificates.FirstOrDefault(x => x.Component != ComponentType.FileStoreService.ToString());
            if (systemRootObject == null)
            {
                Log.Error("FS certificate deployment failed as system root certificate is null");
                return;
            }

            // The system root is sent with its private key and password, not only its public part.
            var (decryptedRootCertificateBytes, decryptedRootPassword) = CertificateDatabaseService.ExtractCertificateAndPasswordFromDbObject(systemRootObject);
            CertificateBase64Dto systemRootCertificate = new ()// [MESS-25881] no guts to integrate model dependency in common
            {
                FileName = "root-cert.pfx",
                Protocol = Common.Certificate.Protocol.Ssl,
                CertificateType = CertificateType.root,
                ContentBase64 = Convert.ToBase64String(decryptedRootCertificateBytes),
                Password = decryptedRootPassword,
                RootCertificateThumbprint = systemRootObject.RootCertificateThumbprint,
                Thumbprint = systemRootObject.Thumbprint
            };

            // The FileStoreService's entry in the request, if any; a skip there limits what is
            // sent.
            var fsCustomCertificateConfiguration = deployRequest.CustomCertificates?.FirstOrDefault(x => x.ComponentType == ComponentType.FileStoreService.ToString());
            // When the FileStoreService uses external certificates and the user skipped it, only
            // the system root is sent and no status is updated.
            if ((await GetComponentsWithExternalCertificatesAsync(context)).AllWithExternalCertificates.Contains(
                ComponentType
                    .FileStoreService) && fsCustomCertificateConfiguration != null && fsCustomCertificateConfiguration.ShouldSkip)
            {
                Log.Debug("Deploying just system root certificate to FS, as user chose to skip the rest");

                // Errors are logged inside the helper; its result is not used in this branch.
                await ExecuteFsDeploymentSafeAsync(new List<CertificateBase64Dto> { systemRootCertificate }); // [MESS-25881] no guts to integrate model dependency in common
                return;
            }

            // The HTTP server certificate is required from here on; without it nothing is sent to
            // the FileStoreService.
            var serverCertificateObject = connectCertificates.Find(x => x.Component == ComponentType.FileStoreService.ToString() && x.Protocol == Common.Certificate.Protocol.Http.ToString() && x.CertificateType != CertificateType.root.ToString());
            if (serverCertificateObject == null)
            {
                Log.Error("FS certificate deployment failed as server certificate object or root certificate object is null");
                return;
            }

            // Trust store certificates are sent by thumbprint only, and their content and password
            // stay empty.
            var httpCertificateBase64Dto = new CertificateBase64Dto() // [MESS-25881] no guts to integrate model dependency in common
            {
                FileName = "cert.pfx",
                Protocol = Common.Certificate.Protocol.Http,
                CertificateType = CertificateType.server,
                RootCertificateThumbprint = serverCertificateObject.RootCertificateThumbprint,
                Thumbprint = serverCertificateObject.Thumbprint,
                IsFromTrustStore = serverCertificateObject.IsFromTrustStore
            };
            if (!httpCertificateBase64Dto.IsFromTrustStore)
            {
                var (httpCertificateBytes, httpCertificatePassword) = CertificateDatabaseService.ExtractCertificateAndPasswordFromDbObject(serverCertificateObject);
                httpCertificateBase64Dto.ContentBase64 = Convert.ToBase64String(httpCertificateBytes);
                httpCertificateBase64Dto.Password = httpCertificatePassword;
            }

            // The list holds the system root and the HTTP server certificate, and gains the HTTP
            // root below when one exists.
            var itemsToDeploy = new List<CertificateBase64Dto> { systemRootCertificate, httpCertificateBase64Dto };

            // A separate FileStoreService HTTP root exists only when a third-party root was
            // uploaded or chosen from the trust store.
            var httpRootCertificateObject = rootCertificates.FirstOrDefault(x => x.Component == ComponentType.FileStoreService.ToString());
            if (httpRootCertificateObject != null)
            {
                var httpRootCertificateBase64Dto = new CertificateBase64Dto() // [MESS-25881] no guts to integrate model dependency in common
                {
                    FileName = "root-cert.pfx",
                    Protocol = Common.Certificate.Protocol.Http,
                    CertificateType = CertificateType.root,
                    RootCertificateThumbprint = httpRootCertificateObject.Thumbprint,
                    Thumbprint = httpRootCertificateObject.Thumbprint,
                    IsFromTrustStore = httpRootCertificateObject.IsFromTrustStore
                };
                if (!httpRootCertificateBase64Dto.IsFromTrustStore)
                {
                    var (httpRootCertificateBytes, httpRootCertificatePassword) = CertificateDatabaseService.ExtractCertificateAndPasswordFromDbObject(httpRootCertificateObject);
                    httpRootCertificateBase64Dto.ContentBase64 = Convert.ToBase64String(httpRootCertificateBytes);
                    httpRootCertificateBase64Dto.Password = httpRootCertificatePassword;
                }

                Log.Debug("Including http root certificate for FS");
                itemsToDeploy.Add(httpRootCertificateBase64Dto);
            }

            // Invoke FS API
            var result = await ExecuteFsDeploymentSafeAsync(itemsToDeploy);

            // The result, success or failure, is written as both flags for the server certificate
            // and, below, for the HTTP root.
            await CertificateDatabaseService.UpdateCertificateDeploymentActionResponse(context, serverCertificateObject.Thumbprint,
                ComponentType.FileStoreService, result, result, serverCertificateObject.LinkedRootCertificateThumbprint);

            if (httpRootCertificateObject != null)
            {
                await CertificateDatabaseService.UpdateCertificateDeploymentActionResponse(context, httpRootCertificateObject.Thumbprint,
                    ComponentType.FileStoreService, result, result, httpRootCertificateObject.LinkedRootCertificateThumbprint);
            }
        }

        /// <summary>
        /// Sends the certificates to the FileStoreService and returns its result. Exceptions are
        /// logged and returned as false instead of being thrown.
        /// </summary>
        private async Task<bool> ExecuteFsDeploymentSafeAsync(List<CertificateBase64Dto> itemsToDeploy)
        {
            try
            {
                bool fsCertificateDeploymentResult = await FileStoreClient.DeployCertificatesAsync(itemsToDeploy.ToArray(), CancellationToken.None);

                if (fsCertificateDeploymentResult)
                {
                    Log.Information("FSS certificate deployment finished successfully");
                }
                else
                {
                    Log.Error("Failed to deploy certificate to File Store service");
                }

                return fsCertificateDeploymentResult;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to deploy certificate to File Store service, exception occurred");
                return false;
            }
        }

        /// <summary>
        /// Builds a multipart body with the certificate bytes as an attachment named cert.pfx and
        /// the password as a form field named password.
        /// </summary>
        private MultipartFormDataContent CertificatesDataIntoMultipartDataContent(byte[] certificateBytes, string password)
        {
            var multipartContent = new MultipartFormDataContent();

            var byteArrayContent = new ByteArrayContent(certificateBytes);
            byteArrayContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
            {
                FileName = "cert.pfx"
            };
            byteArrayContent.Headers.Add("Content-Type", "application/x-x509-ca-cert");
            // Content-Length is set from the byte array's length.
            byteArrayContent.Headers.Add("Content-Length", certificateBytes.Length.ToString());
            multipartContent.Add(byteArrayContent);

            var passwordContent = new StringContent(password);
            passwordContent.Headers.Add("Name", "password");
            passwordContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
            {
                Name = "password"
            };
            multipartContent.Add(passwordContent);

            return multipartContent;
        }

        /// <summary>
        /// Lists a root's component certificates, optionally filtered by active state, each with
        /// its expiry copied into EarliestExpiryDate. It also reports whether an active/inactive
        /// set exists for the root. A null thumbprint is rejected.
        /// </summary>
        public (IEnumerable<CertificateInfoView> certInfo, bool isActiveInactiveSetIsDeployed) FetchComponentCertificatesStatusFromRoot(
            ApplicationDbContext dbContext, string? rootCertificateThumbprint, bool? isActive)
        {
            if (rootCertificateThumbprint == null)
            {
                Log.Error("Root certificate thumbprint is null");
                throw new InvalidArgumentException(ErrorCode.InvalidCertificateThumbprint, nameof(rootCertificateThumbprint));
            }

            IEnumerable<ConnectCertificate> componentCertificates =
                CertificateDatabaseService.FetchComponentCertificatesStatusFromRoot(dbContext, rootCertificateThumbprint, isActive);
            var isActiveInactiveSetExists = CertificateDatabaseService.CheckActiveInactiveSetExists(dbContext, rootCertificateThumbprint);

            // The projection is deferred; rows are turned into views only when the caller
            // enumerates them.
            return (componentCertificates.Select(x => new CertificateInfoView(x) { EarliestExpiryDate = x.ExpiryDate }), isActiveInactiveSetExists);
        }

        /// <summary>
        /// Describes which components use HTTP certificates not issued by the active system root.
        /// The MS entry comes from its startup mode or from the HTTPS row's root. The
        /// FileStoreService entries come from its health check. When the FileStoreService is not
        /// initialised or reports no root, the view lists only MS entries.
        /// </summary>
        public async Task<ComponentWithExternalCertificatesView> GetComponentsWithExternalCertificatesAsync(ApplicationDbContext databaseContext)
        {
            var activeConnectRoot = await CertificateDatabaseService.GetActiveSystemRootAsync(databaseContext);
            if (activeConnectRoot == null)
            {
                Log.Error("System certificate update not possible. Active system root was not found");
                throw new FailedOperationException(ErrorCode.ActiveRootCertificateNotFoundInDb, "System certificate update not possible. Active system root was not found");
            }

            // Local variable that shadows the field of the same name; only this view is built from
            // it.
            var connectActiveRootCertificate = ConvertConnectCertificateToX509Certificate2(activeConnectRoot);
            var withExternalCertificates = new ComponentWithExternalCertificatesView
            {
                ConnectRootThumbprint = connectActiveRootCertificate.Thumbprint,
                ConnectRootValidationResult = HealthCheckCertificateExtensions.BuildValidationResult(connectActiveRootCertificate, true)
            };

            // In trust store mode the MS certificate always counts as external, and its validation
            // uses the live HTTPS certificate.
            if (httpCertificateLoadedFromStore)
            {
                Log.Information("MS uses HTTP certificate from certificate trust store");
                withExternalCertificates.ExternalSystemCertificates.Add(new ExternalSystemCertificateView
                {
                    CertificateType = CertificateType.server,
                    IsFromTrustStore = true,
                    Owner = ComponentType.ManagementServer,
                    Thumbprint = httpCertificateStoreThumbprint,
                    ValidationResult = HealthCheckCertificateExtensions.BuildValidationResult(runtimeHttpServerCertificate!, false)
                });
            }
            else
            {
                var httpsCertificate = await CertificateDatabaseService.FetchActiveHttpsCertificateAsync(databaseContext);

                // A database HTTPS certificate counts as external when its root thumbprint is not
                // the active system root.
                if (httpsCertificate.RootCertificateThumbprint != activeConnectRoot.Thumbprint)
                {
                    Log.Information("MS uses third party HTTP certificate (not generated from system root)");

                    var httpCertificate = ConvertConnectCertificateToX509Certificate2(httpsCertificate);
                    withExternalCertificates.ExternalSystemCertificates.Add(new ExternalSystemCertificateView
                    {
                        CertificateType = CertificateType.server,
                        IsFromTrustStore = false,
                        Owner = ComponentType.ManagementServer,
                        Thumbprint = httpsCertificate.Thumbprint,
                        ValidationResult = HealthCheckCertificateExtensions.BuildValidationResult(httpCertificate, false)
                    });
                }
            }

            try
            {
                // Note: in case it is needed to revert to version without GetHealthCheckStateAsync, just remove this block and change certificate chain logic in HealthCheckService

                var healthCheckStates = (await FileStoreClient.GetHealthCheckStateAsync()).healthCheckStates;
                // Takes the first root and first server entries across all returned health check
                // states.
                var fsHttpCertificate = healthCheckStates.SelectMany(x => x.CertificateList).FirstOrDefault(x => x.CertificateType == CertificateType.root);
                var fsHttpChild = healthCheckStates.SelectMany(x => x.CertificateList).FirstOrDefault(x => x.CertificateType == CertificateType.server);

                // Without a root entry the FileStoreService's certificates cannot be classified,
                // so it is left out of the view.
                if (fsHttpCertificate == null)
                {
                    Log.Error("FileStore health-check did not return proper certificate information. It seems that FS was not updated to the latest version");
                    return withExternalCertificates;
                }

                // Trust store certificates on the FileStoreService always count as external; two
                // entries, root and server, are added.
                if (fsHttpCertificate.IsFromTrustStore)
                {
                    Log.Information("FS uses HTTP certificate from certificate trust store");
                    withExternalCertificates.ExternalSystemCertificates.Add(new ExternalSystemCertificateView
                    {
                        CertificateType = CertificateType.root,
                        IsFromTrustStore = true,
                        Owner = ComponentType.FileStoreService,
                        Thumbprint = fsHttpCertificate.Thumbprint,
                        ValidationResult = fsHttpCertificate.ValidationResult
                    });

                    withExternalCertificates.ExternalSystemCertificates.Add(new ExternalSystemCertificateView()
                    {
                        CertificateType = CertificateType.server,
                        IsFromTrustStore = true,
                        Owner = ComponentType.FileStoreService,
                        Thumbprint = fsHttpChild?.Thumbprint,
                        ValidationResult = fsHttpChild?.ValidationResult
                    });
                }
                else if (fsHttpCertificate.Thumbprint != activeConnectRoot.Thumbprint)
                {
                    // A root from the database that is not the system root is a third-party root;
                    // its root and server entries are added.
                    Log.Information("FS uses third party HTTP certificate (not generated from system root)");

                    withExternalCertificates.ExternalSystemCertificates.Add(new ExternalSystemCertificateView
                    {
                        CertificateType = CertificateType.root,
                        IsFromTrustStore = false,
                        Owner = ComponentType.FileStoreService,
                        Thumbprint = fsHttpCertificate.Thumbprint,
                        ValidationResult = fsHttpCertificate.ValidationResult
                    });

                    withExternalCertificates.ExternalSystemCertificates.Add(new ExternalSystemCertificateView
                    {
                        CertificateType = CertificateType.server,
                        IsFromTrustStore = false,
                        Owner = ComponentType.FileStoreService,
                        Thumbprint = fsHttpChild?.Thumbprint,
                        ValidationResult = fsHttpChild?.ValidationResult
                    });
                }
            }
            catch (FailedOperationException ex)
            {
                // An uninitialised FileStoreService is not an error here; every other failure is
                // rethrown.
                if (ex.ErrorCode == ErrorCode.FsNotInitialized)
                {
                    Log.Debug("Can't retrieve http certificate as FS is not initialized");
                    return withExternalCertificates;
                }

                throw;
            }

            return withExternalCertificates;
        }

        /// <summary>
        /// Issues one certificate from the root for a subject name and alternate names, then checks
        /// it chains to that root. It exports it as PFX protected by a new GUID and encrypts the
        /// result. The RSA key is 3K when useOldKeyStrength is set, otherwise 4K.
        /// </summary>
        private ConnectCertificate GenerateCertificateFromRoot(X509Certificate2 rootCertificate, DateTimeOffset certificateExpiryTime, CertificateData certificateData,
            string subjectCn, List<string> alternateNames, string? componentId = null, bool useOldKeyStrength = false)
        {
            // The GUID is both the certificate's identifier and its PFX password; it is stored
            // encrypted as the row's password.
            var certificateId = Guid.NewGuid().ToString();
            var certificateKeyLengthToUse = useOldKeyStrength ? CertificateUtilities.KeyStrengthRsa3K : CertificateUtilities.KeyStrengthRsa4K;
            var certificateObject = CertificateUtilitiesInstance.GenerateCertificateFromRoot(rootCertificate, subjectCn,
                rootCertificate!.SubjectName, certificateExpiryTime, alternateNames, certificateData.CertificateName, keyStrength: certificateKeyLengthToUse);

            // A certificate that does not validate against the root fails generation before
            // anything is saved.
            if (!CertificateUtilitiesInstance.ValidateClientCertificateWithRoot(certificateObject, new X509Certificate2Collection(rootCertificate)))
            {
                Log.Error("Invalid root certificate. Certificate chain validation failed");
                throw new InvalidArgumentException(ErrorCode.CertificateGenerationFailure, "Certificate file", " Certificate chain validation failed");
            }

            Log.Information("Encrypting certificate data for certificate {CertificateDataCertificateName}", certificateData.CertificateName);
            var encryptedComponentCertificateData = EncryptionService.Encrypt(certificateObject.Export(X509ContentType.Pfx, certificateId));
            Log.Information("Successfully encrypted certificate data for certificate {CertificateDataCertificateName}", certificateData.CertificateName);

            // Key details are recorded so validation views can report key strength without
            // decrypting.
            var keyLengthBits = CertificateValidator.GetKeyLength(certificateObject, out var keyAlgorithm);

            return GenerateConnectCertificateFromCertificateData(certificateData, encryptedComponentCertificateData, certificateId,
                certificateExpiryTime, certificateObject.Thumbprint, keyLengthBits, keyAlgorithm, rootCertificate.Thumbprint, componentId);
        }

        /// <summary>
        /// Issues every component certificate for the root, grouped by subject name. Shared
        /// certificates use the FileStoreService FQDN for that group and the MS FQDN for all
        /// others. Per-instance MS certificates are issued once per cluster member using its host
        /// name and ComponentId.
        /// </summary>
        private List<ConnectCertificate> GenerateCertificatesFromRoot(X509Certificate2 rootCertificate, DateTimeOffset certificateExpiryTime,
            ComponentWithExternalCertificatesView withExternalCertificates)
        {
            // Groups already reflect which components use external HTTP certificates and which
            // adapter types are installed.
            var groupedCertificates = GetCertificateComponentDictionary(certificateExpiryTime, withExternalCertificates);
            var componentCertificateList = new List<ConnectCertificate>();
            var fsUrl = MsUrlService.GetFileStoreFqdn();
            // Only the FileStoreService group has its own common name; every other group uses the
            // MS FQDN.
            var subjectCommonNameList = new Dictionary<CertificateSubjectName, string>()
            {
                { CertificateSubjectName.SOTICONNECTFSS, fsUrl }
            };

            var msUrl = MsUrlService.GetFqdn();
            foreach (var (subjectName, componentsWithCertificateData) in groupedCertificates)
            {
                var subjectCommonName = msUrl;

                // A group in this map uses its mapped name; all other groups keep msUrl.
                if (subjectCommonNameList.TryGetValue(subjectName, out var customSubject))
                {
                    subjectCommonName = customSubject;
                }
               
                Log.Debug("Generate component certificates for subject name {CertificateSubjectName}", subjectName);
                // Only shared certificates are issued here; per-instance ones are handled below
                // for each cluster member.
                foreach (var certificateData in componentsWithCertificateData.Where(d => !d.PerInstance))
                {
                    // An empty common name skips the certificate with a warning instead of failing
                    // the whole generation.
                    if (string.IsNullOrEmpty(subjectCommonName))
                    {
                        Log.Warning("CN for {CertificateSubjectName} is not defined, skip certificate generation.", subjectName);
                        continue;
                    }

                    // Only the FileStoreService HTTP server certificate gets the 3K key; all
                    // others get 4K.
                    bool isHttpCertificateIsForFs = certificateData.ComponentConnectedFrom == ComponentType.FileStoreService 
                                                    && certificateData.CertificateType == CertificateType.server 
                                                    && certificateData.Protocol == Common.Certificate.Protocol.Http;
                    var outputCertificate = GenerateCertificateFromRoot(
                        rootCertificate,
                        certificateExpiryTime,
                        certificateData,
                        subjectCommonName,
                        [subjectCommonName],
                        null,
                        useOldKeyStrength: isHttpCertificateIsForFs);

                    componentCertificateList.Add(outputCertificate);
                }

                // Per-instance entries exist only in the MS group, so only it is expanded per
                // cluster member.
                if (subjectName == CertificateSubjectName.SOTICONNECTMS)
                {
                    foreach (var item in ClusterOrchestrationService.AllComponents)
                    {
                        var msInstanceSubjectCn = item.Host;
                        Log.Debug(
                            "Generate component certificates for MS instance {MsInstanceComponentId} with subject common name {MsInstanceSubjectCn}",
                            item.ComponentId, msInstanceSubjectCn);
                        // For each member, the Websocket server, MsCluster server and MsCluster
                        // client entries are issued with that member's host and ComponentId.
                        foreach (var certificateData in componentsWithCertificateData.Where(d => d.PerInstance))
                        {
                            var clusterCertificate = GenerateCertificateFromRoot(
                                rootCertificate,
                                certificateExpiryTime,
                                certificateData,
                                msInstanceSubjectCn,
                                [msInstanceSubjectCn],
                                item.ComponentId);

                            componentCertificateList.Add(clusterCertificate);
                        }
                    }
                }
            }

            return componentCertificateList;
        }

        /// <summary>
        /// Builds the database row for a generated certificate. The GUID password is encrypted, and
        /// the row starts inactive and not deployed. The label joins component, protocol and type,
        /// and adds a connected-to suffix for client certificates.
        /// </summary>
        private ConnectCertificate GenerateConnectCertificateFromCertificateData(CertificateData certificateData, byte[] encryptedCertificate,
            string componentCertificatePassword, DateTimeOffset certificateExpiryTime, string thumbprint, int keyLengthBits,
            CertificateKeyAlgorithm keyAlgorithm, string rootCertificateThumbprint, string? componentId)
        {
            Log.Debug("Connect certificate object generated for Component{CertificateDataComponentConnectedFrom} expiryDate {CertificateExpiryTime} certificateType {CertificateDataCertificateType} protocol {CertificateDataProtocol}",
                certificateData?.ComponentConnectedFrom, certificateExpiryTime, certificateData?.CertificateType, certificateData?.Protocol);

            var componentName = string.Empty;
            // For example, a client Websocket certificate from ManagementServer to ProxyAgent gets
            // the suffix " connected to ProxyAgent".
            if (certificateData != null && certificateData.CertificateType == CertificateType.client)
                componentName = $" connected to {certificateData.ComponentConnectedTo}";

            Log.Information("Encrypting password for certificate {CertificateDataCertificateName}", certificateData?.CertificateName);
            var encryptedCertificatePassword = EncryptionService.Encrypt(componentCertificatePassword);
            Log.Information("Successfully encrypted password for certificate {CertificateDataCertificateName}", certificateData?.CertificateName);

            // FileName is always cert.pfx and the root thumbprint links the row back to its
            // signing root.
            var connectCertificate = new ConnectCertificate
            {
                CertificateType = certificateData?.CertificateType.ToString(),
                Component = certificateData?.ComponentConnectedFrom.ToString(),
                ExpiryDate = certificateExpiryTime,
                FileName = "cert.pfx",
                IsActive = false,
                IsDeployed = false,
                Label = $"{certificateData?.ComponentConnectedFrom}  {certificateData?.Protocol} {certificateData?.CertificateType}  certificate {componentName}",
                Password = encryptedCertificatePassword,
                Protocol = certificateData != null ? certificateData.Protocol.ToString() : null,
                Thumbprint = thumbprint,
                UploadedTimeStamp = DateTimeOffset.Now,
                RootCertificateThumbprint = rootCertificateThumbprint,
                ComponentConnectedTo = certificateData?.ComponentConnectedTo.ToString(),
                Content = encryptedCertificate,
                ComponentId = componentId,
                KeyLengthBits = keyLengthBits,
                KeyAlgorithm = keyAlgorithm
            };
            return connectCertificate;
        }

        /// <summary>
        /// Lists what to generate per subject name. It always includes the MS Websocket, MsCluster
        /// and MsApiToken certificates and the LoggingService HTTP certificate. HTTP certificates
        /// for the FileStoreService and MS are added only when those components do not use external
        /// ones. One client certificate is added per installed adapter type, plus a WebhookReceiver
        /// HTTP certificate when a WebAgentBridge exists.
        /// </summary>
        private Dictionary<CertificateSubjectName, List<CertificateData>> GetCertificateComponentDictionary(DateTimeOffset certificateExpiryTime,
            ComponentWithExternalCertificatesView withExternalCertificates)
        {
            // The first three MS entries are marked per instance and are issued once per cluster
            // member; MsApiToken is shared.
            var certificateData = new Dictionary<CertificateSubjectName, List<CertificateData>>
            {
                {
                    CertificateSubjectName.SOTICONNECTMS, new List<CertificateData>
                    {
                        // MS Certificate
                        new(null, ComponentType.Unknown, certificateExpiryTime, CertificateType.server, Common.Certificate.Protocol.Websocket, ComponentType.ManagementServer, -1, perInstance: true),
                        new(null, ComponentType.Unknown, certificateExpiryTime, CertificateType.server, Common.Certificate.Protocol.MsCluster, ComponentType.ManagementServer, -1, perInstance: true),
                        new(null, ComponentType.ManagementServer, certificateExpiryTime, CertificateType.client, Common.Certificate.Protocol.MsCluster, ComponentType.ManagementServer, -1, perInstance: true),
                        new(null, ComponentType.Unknown, certificateExpiryTime, CertificateType.server, Common.Certificate.Protocol.MsApiToken, ComponentType.ManagementServer, -1)
                    }
                },
                {
                    CertificateSubjectName.SOTICONNECTLS, new List<CertificateData>
                    {
                        // LS certificate
                        new(null, ComponentType.Unknown, certificateExpiryTime, CertificateType.server, Common.Certificate.Protocol.Http, ComponentType.LoggingService)
                    }
                },
                {
                    CertificateSubjectName.SOTICONNECTFSS, new List<CertificateData>()
                }
            };

            // A FileStoreService with external certificates gets no generated HTTP certificate,
            // and its group stays empty.
            if (!withExternalCertificates.AllWithExternalCertificates.Contains(ComponentType.FileStoreService))
            {
                // FS HTTP Certificate
                certificateData[CertificateSubjectName.SOTICONNECTFSS].Add(new CertificateData(null, ComponentType.Unknown, certificateExpiryTime,
                    CertificateType.server, Common.Certificate.Protocol.Http, ComponentType.FileStoreService));
            }

            if (!withExternalCertificates.AllWithExternalCertificates.Contains(ComponentType.ManagementServer))
            {
                certificateData[CertificateSubjectName.SOTICONNECTMS].Add(new CertificateData(null, ComponentType.Unknown, certificateExpiryTime,
                    CertificateType.server, Common.Certificate.Protocol.Http, ComponentType.ManagementServer));
            }

            // Client Websocket certificates from the MS to each adapter type, used only when an
            // adapter of that type is installed.
            var connectedComponents = new Dictionary<CertificateSubjectName, List<CertificateData>>
            {
                {
                    CertificateSubjectName.ProxyAgent, new List<CertificateData>
                    {
                        new(null, ComponentType.ManagementServer, certificateExpiryTime, CertificateType.client, Common.Certificate.Protocol.Websocket, ComponentType.ProxyAgent)
                    }
                },
                {
                    CertificateSubjectName.WebAgentBridge, new List<CertificateData>
                    {
                        new(null, ComponentType.ManagementServer, certificateExpiryTime, CertificateType.client, Common.Certificate.Protocol.Websocket, ComponentType.WebAgentBridge)
                    }
                },
                {
                    CertificateSubjectName.LdapBridge, new List<CertificateData>
                    {
                        new(null, ComponentType.ManagementServer, certificateExpiryTime, CertificateType.client, Common.Certificate.Protocol.Websocket, ComponentType.LdapBridge)
                    }
                },
                {
                    CertificateSubjectName.KnoxManageConfigAdapter, new List<CertificateData>
                    {
                        new(null, ComponentType.ManagementServer, certificateExpiryTime, CertificateType.client, Common.Certificate.Protocol.Websocket, ComponentType.KnoxManageConfigAdapter)
                    }
                },
                {
                    CertificateSubjectName.KnoxManageAdapter, new List<CertificateData>
                    {
                        new(null, ComponentType.ManagementServer, certificateExpiryTime, CertificateType.client, Common.Certificate.Protocol.Websocket, ComponentType.KnoxManageAdapter)
                    }
                },
            };

            // Maps adapter component types to their group. An adapter type missing from this map
            // makes the lookup below throw.
            var componentToSubjectMap = new Dictionary<ComponentType, CertificateSubjectName>
            {
                { ComponentType.ProxyAgent, CertificateSubjectName.ProxyAgent },
                { ComponentType.WebAgentBridge, CertificateSubjectName.WebAgentBridge },
                { ComponentType.LdapBridge, CertificateSubjectName.LdapBridge },
                { ComponentType.KnoxManageConfigAdapter, CertificateSubjectName.KnoxManageConfigAdapter },
                { ComponentType.KnoxManageAdapter, CertificateSubjectName.KnoxManageAdapter },
            };

            foreach (var paDetails in ProtocolAdaptersService.GetProtocolAdapters())
            {
                var key = componentToSubjectMap[paDetails.ComponentType];
                // TryAdd adds each group once, even when several adapters share a type.
                certificateData.TryAdd(key, connectedComponents[key]);
            }

            // A WebAgentBridge adapter also needs a WebhookReceiver HTTP server certificate.
            if (certificateData.ContainsKey(CertificateSubjectName.WebAgentBridge))
            {
                certificateData.Add(CertificateSubjectName.SOTICONNECTWHR, new List<CertificateData>
                {
                    new(null, ComponentType.Unknown, certificateExpiryTime, CertificateType.server, Common.Certificate.Protocol.Http, ComponentType.WebhookReceiver)
                });
            }

            return certificateData;
        }

        /// <summary>
        /// Exports the certificate to PFX with the plain password, then builds the row from those
        /// bytes.
        /// </summary>
        private ConnectCertificate GetConnectCertificate(X509Certificate2 certificateObject, string passwordPlain, string? fileName, CertificateDescription certificateDescription)
        {
            var certificateBytes = certificateObject.Export(X509ContentType.Pfx, passwordPlain);
            return GetConnectCertificate(certificateBytes, certificateObject, fileName, certificateDescription);
        }

        /// <summary>
        /// Builds a root row from PFX bytes and the parsed certificate. It requires a private key
        /// and enough remaining validity, then encrypts bytes and password. The row's root
        /// thumbprint is its own thumbprint, and it starts inactive and undeployed.
        /// </summary>
        public ConnectCertificate GetConnectCertificate(byte[] certificateBytes, X509Certificate2 certificateObject, string? fileName, CertificateDescription certificateDescription)
        {
            if (!certificateObject.HasPrivateKey)
            {
                throw new InvalidArgumentException(ErrorCode.InvalidRootCertificateWithNoPrivateKey, "Certificate file",
                    "Certificate object could not be created");
            }

            var certificateExpiryDateTime = certificateObject.NotAfter.ToUniversalTime();
            // Expiry is compared in UTC against now plus RootCertMinAllowedRestOfExpirationTime.
            if (certificateExpiryDateTime < DateTime.UtcNow + CertificatesConstants.RootCertMinAllowedRestOfExpirationTime)
            {
                throw new InvalidArgumentException(ErrorCode.InvalidExpiryTimeRestOfExpirationTimeTooSmall, "Certificate file",
                    "The rest of the expiration time can not be smaller than 1 year");
            }

            Log.Information("Encrypting certificate data and password for file {FileName}", fileName);
            // The description's password is required here and is stored only in encrypted form.
            var encryptedCertificatePassword = EncryptionService.Encrypt(certificateDescription.Password!);
            var encryptedCertificateData = EncryptionService.Encrypt(certificateBytes);
            Log.Information("Successfully encrypted certificate data and password for file {FileName}", fileName);

            var connectCertificate = new ConnectCertificate
            {
                Thumbprint = certificateObject.Thumbprint,
                CertificateType = Enum.GetName(typeof(CertificateType), certificateDescription.CertificateType),
                FileName = fileName,
                Password = encryptedCertificatePassword,
                UploadedTimeStamp = DateTimeOffset.UtcNow,
                ExpiryDate = certificateExpiryDateTime,
                IsActive = false,
                Label = certificateDescription.Label,
                Protocol = Enum.GetName(typeof(Common.Certificate.Protocol), certificateDescription.Protocol),
                Component = Enum.GetName(typeof(ComponentType), certificateDescription.Component!),
                ComponentConnectedTo = Enum.GetName(typeof(ComponentType), ConnectRootCertificateDefaults.ComponentTypeConnectedTo),
                IsDeployed = false,
                RootCertificateThumbprint = certificateObject.Thumbprint,
                Content = encryptedCertificateData,
                KeyLengthBits = CertificateValidator.GetKeyLength(certificateObject, out var keyAlgorithm),
                KeyAlgorithm = keyAlgorithm
            };
            return connectCertificate;
        }

        /// <summary>
        /// Decrypts a stored certificate and its password and zips them, with the password in
        /// password.txt. It throws InvalidCertificateData when either decryption fails or the
        /// decrypted content is null.
        /// </summary>
        private async Task<MemoryStream> DecryptConvertToZipStreamAsync(string fileName, byte[] encryptedCertificateData,
            string encryptedPassword)
        {
            Log.Information("CreateZipFile fileName::{FileName}", fileName);
            Log.Information("Decrypting certificate data and password for file {FileName}", fileName);

            var isCertificateDecrypted = EncryptionService.TryDecrypt(encryptedCertificateData, out var decryptedCertificateData);
            var isPasswordDecrypted = EncryptionService.TryDecrypt(encryptedPassword, out var decryptedPassword);
          
            if (!isCertificateDecrypted || !isPasswordDecrypted)
            {
                Log.Error("Could not decrypt data from db isCertificateDecrypted::{IsCertificateDecrypted} and isPasswordDecrypted::{IsPasswordDecrypted}", isCertificateDecrypted, isPasswordDecrypted);
                throw new FailedOperationException(ErrorCode.InvalidCertificateData);
            }

            Log.Information("Successfully decrypted certificate data and password for file {FileName}", fileName);

            if (decryptedCertificateData == null)
            {
                Log.Error("Could not decode certificate data");
                throw new FailedOperationException(ErrorCode.InvalidCertificateData);
            }

            return await CertificateUtilitiesInstance.ExportToZipStreamAsync(decryptedCertificateData, fileName, decryptedPassword, "password.txt");
        }

        /// <summary>
        /// Returns one page of root certificates. Missing key lengths are filled in first, then
        /// each root gets its earliest component expiry and any key-strength warning.
        /// </summary>
        public PaginatedItems<CertificateInfoView> GetRootCertificatesInfo(ApplicationDbContext context, string sortProperty, bool sortAsc,
            int skip, int take)
        {
            var result = CertificateDatabaseService.GetCertificatesInfo(context, "root",
                true, sortProperty, sortAsc, skip, take);
            // The projection has side effects: PopulateCertificateKeyLength may write to the
            // database for each row.
            var items = result.Items.Select(x =>
            {
                PopulateCertificateKeyLength(context, x);
                return new CertificateInfoView(x)
                {
                    EarliestExpiryDate = CertificateDatabaseService.GetEarliestSystemCertificate(context, x.Thumbprint)?.ExpiryDate,
                    ValidationResult = BuildValidationResult(x)
                };
            }).ToList();

            Log.Debug("Returning ${PaginatedCertificatesTotalCount} root certificates.", result.TotalCount);
            return new PaginatedItems<CertificateInfoView>() { Items = items, TotalCount = result.TotalCount };
        }

        /// <summary>
        /// Works out and stores key length and algorithm for a row that lacks them. Rows that
        /// already have a length are left alone, and failures are only logged, so listing still
        /// works.
        /// </summary>
        private void PopulateCertificateKeyLength(ApplicationDbContext context, ConnectCertificate item)
        {
            if (item.KeyLengthBits != null)
                return;

            try
            {
                EncryptionService.TryDecrypt(item.Content, out var content);
                EncryptionService.TryDecrypt(item.Password, out var password);
                var certificate = new X509Certificate2(content!, password);
                var keyLengthBits = CertificateValidator.GetKeyLength(certificate, out var keyAlgorithm);

                item.KeyLengthBits = keyLengthBits;
                item.KeyAlgorithm = keyAlgorithm;

                // Persists the values so the next listing does not need to decrypt again.
                CertificateDatabaseService.PopulateCertificateKeyLength(context, item.Id, keyLengthBits, keyAlgorithm);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Could not populate private key length for existing Connect certificate");
            }
        }

        /// <summary>
        /// Deletes roots by id together with all their component certificates. It throws when any
        /// id is not a stored root, or when any of them is active.
        /// </summary>
        public async Task DeleteRootCertificatesAsync(ApplicationDbContext databaseContext, IEnumerable<int> certIds)
        {
            var rootCerts = await CertificateDatabaseService.GetCertificatesInfoAsync(databaseContext, certIds, CertificateType.root.ToString());
            // For example, ids [1, 2, 3] where only 1 and 3 are roots report 2 as missing.
            // Duplicate ids in the input also make the counts differ.
            if (rootCerts.Count != certIds.Count())
            {
                var missingCerts = certIds.Except(rootCerts.Select(x => x.Id)).Distinct().ToList();
                var certIdsString = string.Join(", ", missingCerts);
                Log.Error("No certificate present in database for certificate ids {CertIdsString}", certIdsString);
                throw new InvalidArgumentException(ErrorCode.CertificateNotFound, "certificateIds");
            }

            // An active root cannot be deleted; the whole request fails and nothing is removed.
            if (rootCerts.Any(rootCert => rootCert.IsActive))
            {
                Log.Error("Some Certificate is Active. Can not be deleted");
                throw new InvalidArgumentException(ErrorCode.ActiveCertificate, "certificateIds");
            }

            IEnumerable<string> thumbprints = rootCerts.Select(x => x.Thumbprint);

            // Component certificates are deleted before their roots.
            await CertificateDatabaseService.DeleteAllComponentCertificatesFromRootThumbprintsAsync(databaseContext, thumbprints);
            await CertificateDatabaseService.DeleteCertificateWithThumbprintsAsync(databaseContext, thumbprints);

            AuditLoggingService.SystemRootCertificatesDeleted(rootCerts);
        }

        /// <summary>
        /// Returns the active system root's decrypted bytes and password.
        /// </summary>
        public async Task<(byte[]? certificateBytes, string password)> ExtractRootCertificateBytesAndPassAsync(ApplicationDbContext dbContext)
        {
            var rootCertificateInfoFromDatabase = await CertificateDatabaseService.GetActiveSystemRootAsync(dbContext).ConfigureAwait(false);
            return CertificateDatabaseService.ExtractCertificateAndPasswordFromDbObject(rootCertificateInfoFromDatabase);
        }

        /// <summary>
        /// Returns the active root's public certificate in PEM form, without its private key.
        /// </summary>
        public async Task<string> ExtractRootCertificatePemFormat(ApplicationDbContext context)
        {
            var rootCertificate = await ExtractRootCertificateBytesAndPassAsync(context);
            var rootCertificateObject = new X509Certificate2(rootCertificate.certificateBytes, rootCertificate.password, X509KeyStorageFlags.Exportable);
            var sb = new StringBuilder();
            sb.AppendLine("-----BEGIN CERTIFICATE-----");
            // Convert.ToBase64String emits a single line, so the body between the markers is not
            // wrapped.
            var certificateBase64String = Convert.ToBase64String(rootCertificateObject.Export(X509ContentType.Cert));
            sb.AppendLine(certificateBase64String);
            sb.AppendLine("-----END CERTIFICATE-----");
            return sb.ToString();
        }

        /// <summary>
        /// Returns the HTTPS certificate's bytes and password, from the trust store or the
        /// database. In trust store mode it also sets runtimeHttpServerCertificate and returns only
        /// the public part, with a null password.
        /// </summary>
        public async Task<ExtractedHttpCertificateInfo> ExtractHttpsCertificateAsync(ApplicationDbContext dbContext)
        {
            byte[] certificateBytes;
            string? password;
            if (httpCertificateLoadedFromStore)
            {
                runtimeHttpServerCertificate = CertificateUtilitiesInstance.GetCertificateFromLocalTrustStore(httpCertificateStoreThumbprint, false); // note: trust store access is synchronous
                password = null; // password for certificates coming from certificate trust stores is not supported. Forcing to return null, even though null is the intended value of this variable
                // Only the public certificate can be exported here; the private key stays in the
                // store.
                certificateBytes = runtimeHttpServerCertificate.Export(X509ContentType.Cert);
            }
            else
            {
                var activeHttpsCertificate = await CertificateDatabaseService.FetchActiveHttpsCertificateAsync(dbContext).ConfigureAwait(false);
                (certificateBytes, password) =
                    CertificateDatabaseService.ExtractCertificateAndPasswordFromDbObject(activeHttpsCertificate);
            }

            return new ExtractedHttpCertificateInfo(certificateBytes, password, httpCertificateLoadedFromStore);
        }

        /// <summary>
        /// Timer handler that stops and disposes its timer, then sends a root deploy action to
        /// active devices in batches. It skips this when CheckHttpRootCertificateAvailableAsync
        /// returns true. Any exception is logged and not rethrown.
        /// </summary>
        private async void InvokeRootCertificateDeploymentAsync(int userId)
        {
            try
            {
                using var dbContext = MsDbContextFactory.CreateNewApplicationDbContext();
                {
                    // The timer is disposed on first firing, so each activation arms a new one.
                    rootCertificateDeploymentTimer!.Stop();
                    rootCertificateDeploymentTimer.Dispose();

                    /// CR : 572964 -> restriction to perform root certificate deployment during root certificate activation in scenario: when multiple times activation is performed without changing activation wait time
                    /// this would cause issue because activation action only gets dispatched to ws and its adapters and not to http protocol
                    /// http certs will change when root cert changes, if this is the case then http protocol will instead receive deployCertificate action if proceeding further
                    if (await CheckHttpRootCertificateAvailableAsync(dbContext).ConfigureAwait(false))
                    {
                        // Deployment stops here when the check above returned true.
                        Log.Information("Http Root certificate is different from the Connect Root certificate. Skipping root certificate deploy action");
                        return;
                    }

                    Log.Debug("Root certificate deployment initiated for devices after system certificate update completion");

                    // Devices are read and processed batch by batch rather than all at once.
                    await foreach (var batch in BatchingHelper.SliceBatchesAsync<IDevice>(batchInfo => Task.FromResult(DevicesDatabaseService.FindActiveDevicesBatched(dbContext, batchInfo))).ConfigureAwait(false))
                    {
                        await CertificateActionFiringService.TriggerRootCertificateDeployActionAsync(dbContext,
                            batch.ToList(),
                            callback: null,
                            ruleId: null,
                            collectData: false, userId: userId).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to process RootCertificateDeployment");
            }
        }

        /// <summary>
        /// Decrypts a stored row and builds an X509Certificate2, using the default key storage
        /// unless flags are given.
        /// </summary>
        private X509Certificate2 ConvertConnectCertificateToX509Certificate2(ConnectCertificate connectCert, X509KeyStorageFlags flags = X509KeyStorageFlags.DefaultKeySet)
        {
            var (certificateBytes, password) = CertificateDatabaseService.ExtractCertificateAndPasswordFromDbObject(connectCert);
            return new X509Certificate2(certificateBytes, password, flags);
        }

        /// <summary>
        /// Marks the MS Websocket certificates and all MsCluster certificates in the list as active
        /// for the ManagementServer, then asks cluster orchestration to switch members over.
        /// </summary>
        private async Task ActivateMsClusterCertificatesAsync(ApplicationDbContext context, List<ConnectCertificate> deployedCerts)
        {
            var certList = deployedCerts
                .Where(x =>
                    (x.Component == ComponentType.ManagementServer.ToString() && x.Protocol == Common.Certificate.Protocol.Websocket.ToString()) ||
                    (x.Protocol == Common.Certificate.Protocol.MsCluster.ToString())
                ).Select(x => (thumbprint: x.Thumbprint, component: (ComponentType?)ComponentType.ManagementServer))
                .ToList();
            
            await CertificateDatabaseService.UpdateIsActiveForAllConnectedCertificates(context, certList, true).ConfigureAwait(false);
            await ClusterOrchestrationService.TriggerClusterCertificateChangeAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Returns true when the live HTTPS certificate's issuer, or the certificate itself when
        /// self-signed, has the active system root's thumbprint. Trust store mode always returns
        /// false. Errors are logged and rethrown.
        /// </summary>
        private async Task<bool> CheckHttpRootCertificateAvailableAsync(ApplicationDbContext dbContext)
        {
            if (httpCertificateLoadedFromStore)
            {
                return false;
            }

            try
            {
                // Goes through the selector so the read lock is used; both arguments are ignored.
                var serverCertificate = RunTimeHttpsCertificateSelector(null, null);
               
                var httpIssuer = GetIssuer(serverCertificate);
                
                var rootCertificateFromDbObject = await CertificateDatabaseService.GetActiveSystemRootAsync(dbContext).ConfigureAwait(false);

                // A null issuer, when no chain could be built, gives false.
                return httpIssuer != null && httpIssuer.Thumbprint == rootCertificateFromDbObject.Thumbprint;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to fetch root certificate");
                throw;
            }
        }

        /// <summary>
        /// Returns the certificate that issued the given one. A self-signed certificate counts as
        /// its own issuer, and null is returned when the chain has only one element.
        /// </summary>
        private static X509Certificate2? GetIssuer(X509Certificate2 leafCert)
        {
            if (leafCert.Subject == leafCert.Issuer)
            {
                // if it is self-signed, return the certificate itself
                return leafCert;
            }

            // build chain
            var chain = new X509Chain();
            // Revocation is not checked; only the issuer is wanted here, not a trust decision.
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            chain.Build(leafCert);
            X509Certificate2? httpRootCertificate = null;
            // Element 0 is the certificate itself and element 1 is its issuer.
            if (chain.ChainElements.Count > 1)
            {
                httpRootCertificate = chain.ChainElements[1].Certificate;
            }

            return httpRootCertificate;
        }


        /// <summary>
        /// Releases the lock, timers and cached certificates; the null-conditional calls allow
        /// fields that were never created.
        /// </summary>
        public void Dispose()
        {
            InBetweenActionsLock?.Dispose();
            msTimer?.Dispose();
            newConnectionTimer?.Dispose();
            rootCertificateDeploymentTimer?.Dispose();
            runtimeHttpServerCertificateLocker?.Dispose();
            connectActiveRootCertificate?.Dispose();
            runtimeHttpServerCertificate?.Dispose();
        }
    }
}

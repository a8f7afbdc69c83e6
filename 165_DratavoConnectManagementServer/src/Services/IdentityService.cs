/*
 * Manages the identity-provider settings record and the certificate used by the identity client
 * API. InitializeAsync loads the stored certificate and settings through a fresh database context,
 * creates a new one-year certificate when bossMode is set and the stored one is missing,
 * unreadable or expired, and passes the certificate to the client API. It then schedules a Quartz
 * job at the certificate's expiry, or 90 seconds ahead when there is none.
 * RefreshIdentityCertificateAsync makes the same decision again and reschedules. The settings
 * methods read and write the identity record through IIdentityDatabaseService, register or
 * reconnect the client, switch the enabled state with audit entries, and send the active license's
 * asset reference id.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Quartz;
using Quartz.Impl;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Database.Licensing;
using Dratavo.Connect.ManagementServer.Services.Certificate;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Settings;

namespace Dratavo.Connect.ManagementServer.Services
{
    public class IdentityService : IIdentityService, IAsyncDisposable
    {
        /// <summary>
        /// Used only for the status probe. The injection constructor creates it with a 10-second
        /// timeout; the other constructor takes it from the caller.
        /// </summary>
        private readonly HttpClient httpClient;

        private static readonly ILogger Log = Serilog.Log.ForContext(
            System.Reflection.MethodBase
                .GetCurrentMethod()
                .DeclaringType
            );

        /// <summary>
        /// Written by InitializeAsync and read by RefreshIdentityCertificateAsync, so
        /// InitializeAsync must run first. It decides whether this instance creates certificates or
        /// only loads the stored one.
        /// </summary>
        private bool bossMode;

        /// <summary>
        /// Fallback delay when no usable certificate exists, so a renewal attempt runs 90 seconds
        /// later instead of waiting for an expiry date.
        /// </summary>
        private const int reloadCertificateDelaySec = 90;
        /// <summary>
        /// Passed to GenerateCACertificate as the certificate's lifetime in years.
        /// </summary>
        private const int identityCertificateValidityYears = 1;

        /// <summary>
        /// Marked for the Unity container. This constructor also receives the certificate accessor
        /// and builds its own HttpClient.
        /// </summary>
        [Unity.InjectionConstructor]
        public IdentityService
            (
                IIdentityDatabaseService identityDatabaseService,
                IIdentityClientAPI identityClientAPI,
                IMsDbContextFactory msDbContextFactory,
                ISecurityService securityService,
                IMsCertificateAccessorService certificateAccessorService,
                IAuditLoggingService auditLoggingService,
                ILicenseDatabaseService licenseDatabaseService
            )
        {
            this.IdentityDatabaseService = identityDatabaseService;
            this.IdentityClientAPI = identityClientAPI;
            this.MsDbContextFactory = msDbContextFactory;
            this.SecurityService = securityService;
            this.CertificateAccessorService = certificateAccessorService;
            this.AuditLoggingService = auditLoggingService;
            this.LicenseDatabaseService = licenseDatabaseService;
            this.httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        }

        /// <summary>
        /// This overload takes the HttpClient from the caller and has no certificate accessor
        /// parameter.
        /// </summary>
        public IdentityService
            (
                IIdentityDatabaseService identityDatabaseService,
                IIdentityClientAPI identityClientAPI,
                IMsDbContextFactory msDbContextFactory,
                ISecurityService securityService,   
                IAuditLoggingService auditLoggingService,
                ILicenseDatabaseService licenseDatabaseService,
                HttpClient httpClient
            )
        {
            this.IdentityDatabaseService = identityDatabaseService;
            this.IdentityClientAPI = identityClientAPI;
            this.MsDbContextFactory = msDbContextFactory;
            this.SecurityService = securityService;
            this.AuditLoggingService = auditLoggingService;
            this.httpClient = httpClient;
            this.LicenseDatabaseService = licenseDatabaseService;
        }

        private IIdentityDatabaseService IdentityDatabaseService
        {
            get;
        }

        private ILicenseDatabaseService LicenseDatabaseService { get; }

        private IIdentityClientAPI IdentityClientAPI
        {
            get;
        }

        private IMsDbContextFactory MsDbContextFactory
        {
            get;
        }

        private ISecurityService SecurityService
        {
            get;
        }

        private IMsCertificateAccessorService CertificateAccessorService
        {
            get;
        }

        private IAuditLoggingService AuditLoggingService
        {
            get;
        }

        /// <summary>
        /// Chooses between reusing, regenerating or going without a certificate, then schedules
        /// renewal in every case.
        /// </summary>
        public async Task InitializeAsync(bool bossMode)
        {
            this.bossMode = bossMode;

            (var identityCert, var identitySettings) = await LoadIdentityCertificateAndSettingsAsync();

            // Expiry is compared in UTC. Without bossMode an expired certificate is kept, so it
            // still reaches InitializeAPIAsync and the renewal time is already in the past.
            if (identityCert != null)
            {
                // existing certificate was found 
                if ((identityCert.NotAfter.ToUniversalTime() < DateTime.UtcNow) && (this.bossMode))
                {
                    // expired
                    Log.Information("existing certificate is expired");
                    // For example, if NotAfter was yesterday and bossMode is set, a new
                    // certificate is created and stored. GenerateNewIdentityCertificate also
                    // initializes the API with it.
                    identityCert = await this.GenerateNewIdentityCertificate();
                }
            }
            else
            {
                // there was no certificate or it was invalid
                Log.Information("existing certificate not found");

                if (this.bossMode)
                {
                    identityCert = await this.GenerateNewIdentityCertificate();
                }
            }

            // With no certificate, which happens only without bossMode, the client API is left
            // uninitialized until a refresh finds one.
            if (identityCert != null) await InitializeAPIAsync(identityCert, identitySettings);

            // schedule update regardless of it being the primary node or not
            // in case this node becomes the primary node in the future
            await ScheduleIdentityCertificateRenewalJobForCert(identityCert);
        }

        /// <summary>
        /// A new StdSchedulerFactory with default properties returns the same named scheduler, so
        /// this shuts down the scheduler that holds the renewal job.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            var schedulerFactory = new StdSchedulerFactory();
            var scheduler = await schedulerFactory.GetScheduler();
            await scheduler.Shutdown();
        }

        public async Task<IdentitySettingsView> GetSettingsAsync(ApplicationDbContext context)
        {
            var result = 
                await this
                    .IdentityDatabaseService
                    .GetSettingsAsync(context, IDPSource.DRATAVO_Identity)
                    .ConfigureAwait(false);

            return new IdentitySettingsView(result);
        }

        /// <summary>
        /// Returns true when at least one of the two sources has enabled settings. A null or empty
        /// result gives false.
        /// </summary>
        public async Task<bool> IsIdentityOrSamlEnabled(ApplicationDbContext context)
        {
            var res =
                await this
                    .IdentityDatabaseService
                    .GetEnabledSettingsAsync(context, new List<IDPSource>() { IDPSource.DRATAVO_Identity, IDPSource.Saml })
                    .ConfigureAwait(false);

            if (res == null || res.Count == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the submitted view onto the stored record. The first call registers with the
        /// identity server; later calls reconnect with the stored values.
        /// </summary>
        public async Task RegisterAndSaveSettingsAsync(ApplicationDbContext context, IdentitySettingsView identitySettingsView)
        {
            var identitySetting = 
                await this
                    .IdentityDatabaseService
                    .GetSettingsAsync(context, IDPSource.DRATAVO_Identity)
                    .ConfigureAwait(false);

            // A non-empty ClientId marks an earlier registration. After that, IdentityUri and
            // ClientId are locked and only logged if they differ.
            bool IdpInfoAlreadySet = !string.IsNullOrEmpty(identitySetting.ClientId);

            if (IdpInfoAlreadySet)
            {
                // A trailing slash is trimmed before the comparison, so the same URI with or
                // without a final "/" does not count as a change.
                bool IdentityUriChanged = identitySetting.IdentityUri != identitySettingsView.IdentityUri.TrimEndIfApplies("/");
                bool ClientIdChanged = identitySetting.ClientId != identitySettingsView.ClientId;

                if (IdentityUriChanged || ClientIdChanged)
                {
                    Log.Warning("IdentityUri or ClientId were submitted with different values but cannot be changed after initial registration. Ignoring. "
                                + "IdentityUri changed: {IdentityUriChanged}, ClientId changed: {ClientIdChanged}", IdentityUriChanged, ClientIdChanged);
                }
            }
            else
            {
                identitySetting.IdentityUri = identitySettingsView.IdentityUri.TrimEndIfApplies("/");
                identitySetting.ClientId = identitySettingsView.ClientId;
            }

            identitySetting.Enabled = identitySettingsView.Enabled;
            identitySetting.Type = IDPSource.DRATAVO_Identity.ToString();

            // A blank secret in the view leaves the stored secret unchanged, so clients can omit
            // it on later saves.
            if (!string.IsNullOrWhiteSpace(identitySettingsView.ClientSecret.Secret))
            {
                identitySetting.ClientSecret = identitySettingsView.ClientSecret.Secret;
            }
            
            try
            {
                // On first registration the record returned by RegisterWithIdentity is saved, not
                // the local one, so values assigned by the server are persisted.
                if (!IdpInfoAlreadySet)
                {
                    Log.Information("Registering to Identity...");
                    this.IdentityClientAPI.ConstructIdentityResourceClient(identitySetting);
                    var response = await this.IdentityClientAPI.RegisterWithIdentity(identitySetting).ConfigureAwait(false);

                    Log.Debug("register success");
                    await this.IdentityDatabaseService.SaveSettingsAsync(context, response).ConfigureAwait(false);

                }
                else
                {
                    Log.Information("Reconnecting to Identity...");

                    // Reconnect builds both the resource client and the SDK from the stored
                    // values, then saves the updated local record.
                    this.IdentityClientAPI.ConstructIdentityResourceClient(identitySetting);
                    this.IdentityClientAPI.ConstructIdentitySDK(identitySetting);

                    await this.IdentityDatabaseService.SaveSettingsAsync(context, identitySetting).ConfigureAwait(false);

                }
                // Runs only after a successful registration or reconnect. That call returns early
                // on an empty id and skips the send when the settings are disabled.
                await this.SetSalesForceAssetIdExtensionAsync(context, LicenseDatabaseService.GetActiveLicenseSFAssetReferenceId(context));
            }
            catch (Exception ex)
            {
                // Logged here and rethrown so the caller still sees the failure.
                Log.Error(ex, "Problem Connecting to Identity.");
                throw;
            }
        }

        /// <summary>
        /// Acts only when settings exist and are disabled. Already-enabled or missing settings
        /// produce no state change, audit entry or reference-id send.
        /// </summary>
        public async Task ActivateCurrentSettingAsync(ApplicationDbContext context)
        {
            try
            {
                var identitySettingsCurrent =
                    await this
                        .IdentityDatabaseService
                        .GetSettingsAsync(context, IDPSource.DRATAVO_Identity)
                        .ConfigureAwait(false);

                if (identitySettingsCurrent != null && identitySettingsCurrent.Enabled == false)
                {
                    await this
                        .IdentityDatabaseService
                        .SetEnabledSettingsStateAsync(context, true, identitySettingsCurrent.Id)
                        .ConfigureAwait(false);
                    this.AuditLoggingService.IdpAuthSetActive(identitySettingsCurrent.Id, identitySettingsCurrent);

                    // Called after the state change so the asset reference id is sent for the
                    // settings just enabled.
                    await this.SetSalesForceAssetIdExtensionAsync(context, LicenseDatabaseService.GetActiveLicenseSFAssetReferenceId(context));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to activate current identity settings");
                throw;
            }
        }

        /// <summary>
        /// Sends the given reference id through the client API. An empty or null id logs a warning
        /// and returns. Missing or disabled settings log a warning without a call, and a failure
        /// during the send is logged and rethrown.
        /// </summary>
        public async Task SetSalesForceAssetIdExtensionAsync(ApplicationDbContext context, string salesForceId)
        {
            try
            {
                if (String.IsNullOrEmpty(salesForceId))
                {
                    Log.Warning("Reference Id is null or empty");
                    return;
                }

               
                // Read again from the database rather than passed in, so the Enabled flag reflects
                // what is currently stored.
                var identitySetting =
                    await this
                        .IdentityDatabaseService
                        .GetSettingsAsync(context, IDPSource.DRATAVO_Identity)
                        .ConfigureAwait(false);

                if (identitySetting != null &&identitySetting.Enabled)
                {
                    await this.IdentityClientAPI.SetSalesForceAssetIdExtension(identitySetting, salesForceId).ConfigureAwait(false);
                    Log.Debug("Reference Id {SalesForceId} successfully sent to Identity", salesForceId);

                }
                else
                {
                    Log.Warning("Identity Settings does not exist or is disabled");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to set salesforceId");
                throw;
            }
        }

        /// <summary>
        /// Mirror of activation: acts only when settings exist and are enabled, then writes an
        /// audit entry. It does not send anything to the identity server.
        /// </summary>
        public async Task DeactivateCurrentSettingAsync(ApplicationDbContext context)
        {
            try
            {
                var identitySettingsCurrent =
                    await this
                        .IdentityDatabaseService
                        .GetSettingsAsync(context, IDPSource.DRATAVO_Identity)
                        .ConfigureAwait(false);

                if (identitySettingsCurrent != null &&
                    identitySettingsCurrent.Enabled == true)
                {
                    await this
                        .IdentityDatabaseService
                        .SetEnabledSettingsStateAsync(context, false, identitySettingsCurrent.Id)
                        .ConfigureAwait(false);
                    this.AuditLoggingService.IdpAuthSetDeactived();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to deactivate current identity settings");
                throw;
            }
        }

        /// <summary>
        /// Throws FailedServiceCallException if the status endpoint does not answer 200, otherwise
        /// rebuilds the resource client with the flag set to true.
        /// </summary>
        public async Task CheckHealthStatus(ApplicationDbContext context)
        {
            var identitySettingsCurrent =
                await this
                    .IdentityDatabaseService
                    .GetSettingsAsync(context, IDPSource.DRATAVO_Identity);

            await ValidateSettingsAndConnectionAsync(identitySettingsCurrent);
        }

        public async Task SaveIdentityServerMetadata(ApplicationDbContext context, IdentitySettings identityServerMetadata)
        {
            await
                this
                    .IdentityDatabaseService
                    .SaveSettingsAsync(context, identityServerMetadata)
                    .ConfigureAwait(false);
        }

        /// <summary>
        /// Builds the status URI by trimming a trailing slash and appending "/api/status", so
        /// "base/" and "base" both give "base/api/status". Any status other than 200, even another
        /// 2xx, throws. The body is read only for logging, and timeouts from HttpClient propagate.
        /// </summary>
        private async ValueTask ValidateIdentityServerOnlineAsync(string uri)
        {
            var statusURI = uri.TrimEndIfApplies("/") + "/api/status";

            Log.Debug("checking Identity status at {StatusUri}", statusURI);
            var result = await httpClient.GetAsync(statusURI);

            var resultStatusCode = result.StatusCode;
            var content = await result.Content.ReadAsStringAsync();

            Log.Debug(" Identity status {ResultStatusCode} {Result}", resultStatusCode, content);

            if (result.StatusCode != HttpStatusCode.OK)
            {
                throw new FailedServiceCallException(ErrorCode.IdentityServerNotFound);
            }
        }
        private void ValidateIdentityServerMetadata(IdentitySettings identityServerMetadata)
        {
            if (identityServerMetadata == null)
                throw new Exception("IdentitySettings is null");
        }

        /// <summary>
        /// The online check runs first, so an unreachable server throws before either client object
        /// is constructed.
        /// </summary>
        private async ValueTask ConstructSdkAndResourceClientAsync(IdentitySettings identitySettings)
        {
            await ValidateIdentityServerOnlineAsync(identitySettings.IdentityUri);
            ValidateIdentityServerMetadata(identitySettings);
            this.IdentityClientAPI.ConstructIdentitySDK(identitySettings);
            this.IdentityClientAPI.ConstructIdentityResourceClient(identitySettings);
        }

        /// <summary>
        /// Used by the health check. It builds only the resource client, not the SDK.
        /// </summary>
        private async ValueTask ValidateSettingsAndConnectionAsync(IdentitySettings identitySettings)
        {
            await ValidateIdentityServerOnlineAsync(identitySettings.IdentityUri);
            this.IdentityClientAPI.ConstructIdentityResourceClient(identitySettings, true);
        }

        /// <summary>
        /// The trigger starts at the certificate's NotAfter, or at now plus 90 seconds when the
        /// certificate is null, and fires once.
        /// </summary>
        private async ValueTask ScheduleIdentityCertificateRenewalJobForCert(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
        {
            DateTimeOffset timeOfExpiration = certificate?.NotAfter.ToUniversalTime() ?? DateTimeOffset.UtcNow.AddSeconds(reloadCertificateDelaySec);

            var job = new JobDetailImpl(
                "IdentityCertificateRnewalJob",
                typeof(IdentityCertificateRnewalJob));

            Log.Information("scheduling identity cert update for {ToStringIso}", timeOfExpiration.ToStringISO());

            var schedulerFactory = new StdSchedulerFactory();
            var scheduler = await schedulerFactory.GetScheduler();
            // Any earlier job with this key is removed first, because Quartz rejects ScheduleJob
            // when a job with the same key already exists.
            await this.RemoveScheduling(scheduler);

            // The trigger reuses the job's name. Deleting the job in RemoveScheduling also removes
            // its trigger, which frees the name for reuse.
            var trigger = TriggerBuilder
                .Create()
                .WithIdentity("IdentityCertificateRnewalJob")
                .StartAt(timeOfExpiration)
                .ForJob("IdentityCertificateRnewalJob")
                .Build();

            await scheduler.ScheduleJob(job, trigger);
            await scheduler.Start();
        }

        /// <summary>
        /// Checks for the job before deleting it, so the first scheduling call, when no job exists
        /// yet, goes straight on.
        /// </summary>
        private async ValueTask RemoveScheduling(IScheduler scheduler)
        {
            var job = new JobKey("IdentityCertificateRnewalJob");
            var isJobExist = await scheduler.GetJobDetail(job);
            if (isJobExist != null)
            {
                await scheduler.DeleteJob(job);
            }
        }

        /// <summary>
        /// With bossMode a new certificate is always created. Otherwise the stored one is reloaded:
        /// a valid one initializes the API and schedules the next run at its expiry. An expired or
        /// missing one gives null, so the job runs again in 90 seconds until a valid certificate
        /// appears.
        /// </summary>
        public async Task RefreshIdentityCertificateAsync()
        {
            X509Certificate2 newCert;
            if (this.bossMode)
            {
                newCert = await this.GenerateNewIdentityCertificate();
            }
            else
            {
                (var identityCert, var settings) = await this.LoadIdentityCertificateAndSettingsAsync();
                if (identityCert != null)
                {
                    // Strictly later than now counts as valid. A certificate expiring exactly now
                    // is treated as expired.
                    if (identityCert.NotAfter.ToUniversalTime() > DateTime.UtcNow)
                    {
                        // not expired
                        newCert = identityCert;
                        await InitializeAPIAsync(identityCert, settings);
                    }
                    else
                    {
                        newCert = null;
                    }
                }
                else
                {
                    newCert = null;
                }
            }
            await this.ScheduleIdentityCertificateRenewalJobForCert(newCert);
        }

        /// <summary>
        /// Uses its own context to read the settings, generates a self-issued CA certificate and
        /// stores it as base64 PFX, then initializes the API with the updated settings.
        /// </summary>
        private async ValueTask<X509Certificate2> GenerateNewIdentityCertificate()
        {
            Log.Information("Generating new certificate for Identity");
            var context = this.MsDbContextFactory.CreateNewApplicationDbContext();
            var settings =
                await this.IdentityDatabaseService.GetSettingsAsync(context, IDPSource.DRATAVO_Identity);

            CertificateUtilities certificateUtilities =
                new CertificateUtilities(new CertificateEncryptionUtilities());
            var distinguishingName =
                new X500DistinguishedName("CN=DratavoConnectIDP, O=Example Org, L=Example City, S=ON, C=CA");

            var identityCert =
                certificateUtilities.GenerateCACertificate(distinguishingName, "Connect Identity Cert", identityCertificateValidityYears).Item1;

            // Newlines are removed so the certificate description fits in one log entry.
            Log.Information(identityCert.ToString().Replace(Environment.NewLine, ""));
            var certificateBase64 =
                Convert.ToBase64String(identityCert.Export(System.Security.Cryptography.X509Certificates.X509ContentType.Pfx));

            settings.CertificateBase64 = certificateBase64;
            // Saving before InitializeAPIAsync means the certificate is stored even if connecting
            // to the identity server later fails.
            context.SaveChanges();

            await InitializeAPIAsync(identityCert, settings);
            return identityCert;
        }

        /// <summary>
        /// The context is disposed on return. The settings are returned even when no certificate
        /// could be loaded, so callers can still use them.
        /// </summary>
        private async Task<(X509Certificate2 identityCert, IdentitySettings identitySettings)> LoadIdentityCertificateAndSettingsAsync()
        {
            Log.Information("Loading certificate for Identity");
            using ApplicationDbContext context = this.MsDbContextFactory.CreateNewApplicationDbContext();
            
            var identitySettings = await
                this
                    .IdentityDatabaseService
                    .GetSettingsAsync(context, IDPSource.DRATAVO_Identity);

            X509Certificate2 identityCert = null;
            if (!string.IsNullOrEmpty(identitySettings.CertificateBase64))
            {
                var certificateBase64 = identitySettings.CertificateBase64;
                Log.Information("found existing certificate");
                try
                {
                    // A bad base64 string or unreadable certificate data throws here. The catch
                    // turns both into null, so callers treat it the same as a missing certificate.
                    identityCert = new X509Certificate2(Convert.FromBase64String(certificateBase64));

                    Log.Information(identityCert.ToString().Replace(Environment.NewLine, ""));
                }
                catch (Exception ex)
                {
                    identityCert = null;
                    Log.Error(ex, "existing certificate is invalid");
                }
            }
            else
            {
                Log.Information("there is no existing certificate");
            }

            return (identityCert, identitySettings);
        }

        /// <summary>
        /// The certificate goes to the client API even when identity is disabled. Only enabled
        /// settings lead to building the SDK and resource client.
        /// </summary>
        private async ValueTask InitializeAPIAsync(X509Certificate2 cert, IdentitySettings settings)
        {
            this.IdentityClientAPI.Initialize(cert);

            if (settings.Enabled)
            {
                Log.Information("Identity is Enabled in DB");
                // init SDK and identity resource client
                try
                {
                    await this.ConstructSdkAndResourceClientAsync(settings);
                }
                catch (Exception ex)
                {
                    // Errors are logged and not rethrown, so startup and renewal continue when the
                    // identity server is unreachable.
                    Log.Error(ex, "Error Initializing Identity Objects.");
                }
            }
            else
            {
                Log.Information("Identity is not Enabled in DB");
            }
        }
    }
}

/*
 * Issues device certificates through a certification-authority manager, stores their files in the
 * file store, and keeps their database records, deployment state, renewal permissions and deletion
 * in step. GetCertificateAsync tests the CA connection and retries the request. It uploads the
 * result either as PEM certificate and key files or as one PFX file, and returns an unsaved
 * Certificate entity that AddCertificateMetadataAsync can later write for a device. Every deletion
 * path removes database rows first and then deletes, or schedules for removal, the file-store
 * tokens those rows held, so file-store failures are only logged. Most other methods pass through
 * to the database services, and an in-memory dictionary gives per-instance locks on certificate
 * ids.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Serilog;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Database.Helpers;
using Dratavo.Connect.ManagementServer.Services.Encryption;
using Dratavo.Connect.ManagementServer.Services.FileStore;
using Dratavo.Connect.ManagementServer.Services.Macros;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Certificates;
using Unity;
using CA = Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities.CertificateAuthorityTemplate;
using ILogger = Serilog.ILogger;

namespace Dratavo.Connect.ManagementServer.Services.Certificate
{
    using Certificate = Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities.Certificate;

    /// <inheritdoc />
    public class CertificateManagementService : ICertificateManagementService
    {
        /// <summary>
        /// Holds one entry per locked certificate id; only the presence of a key matters, and the
        /// bool value is never read. ConcurrentDictionary lets several threads lock and unlock at
        /// once. The locks live only in this instance's memory.
        /// </summary>
        private ConcurrentDictionary<int, bool> certificateLockDictionary = new ConcurrentDictionary<int, bool>();

        /// <summary>
        ///     .ctor
        /// </summary>
        [InjectionConstructor]
        public CertificateManagementService(ICertificationAuthorityManagerFactory managerFactory,
                                            IDeviceCertificateDatabaseService deviceCertificateDatabaseService,
                                            IFileStoreClient fileStoreClient,
                                            IUserRolesFilteringHelper userRolesFilteringHelper,
                                            IAuditLoggingService auditLoggingService,
                                            ICertificateTemplateDatabaseService certificateTemplateDatabaseService,
                                            ICATemplateDatabaseService caTemplateDatabaseService,
                                            IEncryptionService encryptionService,
                                            IMacrosService macrosService,
                                            ICacheManager cacheManager)
        {
            // Unity picks this constructor because of the InjectionConstructor attribute, and it
            // sets every dependency, including both template database services.
            ManagerFactory = managerFactory;
            DeviceCertificateDatabaseService = deviceCertificateDatabaseService;
            FileStoreClient = fileStoreClient;
            UserRolesFilteringHelper = userRolesFilteringHelper;
            AuditLoggingService = auditLoggingService;
            CertificateTemplateDatabaseService = certificateTemplateDatabaseService;
            CaTemplateDatabaseService = caTemplateDatabaseService;
            EncryptionService = encryptionService;
            MacrosService = macrosService;
            CacheManager = cacheManager;
        }

        /// <summary>
        ///     .ctor
        /// </summary>
        public CertificateManagementService(ICertificationAuthorityManagerFactory mockFactory,
                                            IDeviceCertificateDatabaseService deviceCertificateDatabaseService,
                                            IFileStoreClient fileStoreClient,
                                            IUserRolesFilteringHelper userRolesFilteringHelper,
                                            IAuditLoggingService auditLoggingService,
                                            IEncryptionService encryptionService,
                                            IMacrosService macrosService,
                                            ICacheManager cacheManager)
        {
            // CertificateTemplateDatabaseService and CaTemplateDatabaseService stay null with this
            // constructor, so GetTemplateWithUpdateLastUsedForCertificateGenerationAsync and
            // GetCATemplateByIdAsync need an instance built by the other one.
            ManagerFactory = mockFactory;
            DeviceCertificateDatabaseService = deviceCertificateDatabaseService;
            FileStoreClient = fileStoreClient;
            UserRolesFilteringHelper = userRolesFilteringHelper;
            AuditLoggingService = auditLoggingService;
            EncryptionService = encryptionService;
            MacrosService = macrosService;
            CacheManager = cacheManager;
        }

        /// <summary>
        /// Static logger tagged with this class as its source context; the type is found by
        /// reflection on the declaring type of the static initializer.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);
        private ICertificationAuthorityManagerFactory ManagerFactory { get; }
        private IDeviceCertificateDatabaseService DeviceCertificateDatabaseService { get; }
        private IFileStoreClient FileStoreClient { get; }
        private IUserRolesFilteringHelper UserRolesFilteringHelper { get; }
        private IAuditLoggingService AuditLoggingService { get; }
        private ICertificateTemplateDatabaseService CertificateTemplateDatabaseService { get; }
        private ICATemplateDatabaseService CaTemplateDatabaseService { get; }
        private IEncryptionService EncryptionService { get; }
        private IMacrosService MacrosService { get; }
        private ICacheManager CacheManager { get; }

        /// <summary>
        /// Builds a manager for the CA template with no CA authority name and returns that
        /// manager's own connection test result. A null template, or a factory that returns null,
        /// throws before any connection attempt.
        /// </summary>
        public async Task<bool> TestConnectionAsync(CA certificationAuthority, CancellationToken cancellationToken)
        {
            if (certificationAuthority is null)
            {
                Log.Error("Certificate Authority is null");
                throw new InvalidArgumentException(ErrorCode.NullCertificateAuthority, nameof(certificationAuthority), "Certificate Authority is null");
            }
        
            var caManager = ManagerFactory.CreateManager(certificationAuthority, null);

            if (caManager is null)
            {
                Log.Error("Fail to get CA Manager");
                throw new FailedOperationException(ErrorCode.FailToGetCertificateManager, "Fail to get CA Manager");
            }

            bool connected = await caManager.TestConnectionAsync(cancellationToken);
            
            return connected;
        }
        
        /// <summary>
        /// Convenience overload for a new certificate: no renewal source, no cancellation and the
        /// default format, which leads to the PEM branch.
        /// </summary>
        public Task<GeneratedCertificate> GetCertificateAsync(int deviceId, CertificateAuthorityTemplate certificationAuthority, CertificateTemplate certificateTemplate)
        {
            return GetCertificateAsync(deviceId, certificationAuthority, certificateTemplate, null, CancellationToken.None);
        }

        /// <summary>
        /// Same as the three-argument call, but the renewFromCertificate Id and expiry feed the
        /// renewal fields of the result.
        /// </summary>
        public Task<GeneratedCertificate> GetCertificateAsync(
            int deviceId,
            CertificateAuthorityTemplate certificationAuthority,
            CertificateTemplate certificateTemplate,
            Certificate renewFromCertificate)
        {
            return GetCertificateAsync(deviceId, certificationAuthority, certificateTemplate, renewFromCertificate, CancellationToken.None);
        }

        /// <inheritdoc />
        public async Task<GeneratedCertificate> GetCertificateAsync(int deviceId,
            CertificateAuthorityTemplate certificationAuthority,
            CertificateTemplate certificateTemplate,
            Certificate renewFromCertificate,
            CancellationToken cancellationToken,
            CertificateFormat? format = default)
        {
            // Returns an unsaved Certificate together with the uploaded file info. It returns
            // null, without throwing, when the connection test fails or no attempt yields a
            // certificate. InvalidArgumentException, upload failures and cancellation do
            // propagate.
            cancellationToken.ThrowIfCancellationRequested();

            // The template's CaAuthorityName goes to the factory together with the CA template, so
            // certificateTemplate must be non-null here.
            var caManager = ManagerFactory.CreateManager(certificationAuthority, certificateTemplate.CaAuthorityName);

            // A failed connection test skips the request entirely and ends in the logged error and
            // the null result below.
            bool connected = await caManager.TestConnectionAsync(cancellationToken);

            if (connected)
            {
                X509Certificate2? certificate = null;
                // retryCount counts retries, not attempts. With retryCount 2 the loop runs i = 0,
                // 1 and 2, which is three attempts, and it waits retryDelay seconds only after the
                // first two failures.
                var (retryCount, retryDelay) = caManager.GetRetryInfo();
                // Built once for deviceId and MacrosService and reused by every attempt.
                var macroResolver = new DeviceCertificateMacrosResolver(deviceId, MacrosService);
                for (int i = 0; i <= retryCount; i++)
                {
                    // Checked before each attempt, so no new request starts once cancellation has
                    // been requested.
                    cancellationToken.ThrowIfCancellationRequested();
                    
                    try
                    {
                        Log.Information("Getting certificate from CA with template '{CertificateTemplateName}' for device {DeviceId}", certificateTemplate.Name, deviceId);
                        certificate = await caManager.GetCertificateForDeviceAsync(macroResolver, certificateTemplate, cancellationToken);
                        Log.Information("Success to get certificate from CA with template '{CertificateTemplateName}'", certificateTemplate.Name);
                    }
                    catch (InvalidArgumentException)
                    {
                        // No need to retry as it needs input argument correction.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // Any other exception counts as a failed attempt. Before the last attempt
                        // the code waits and retries, and a cancellation during that wait throws
                        // out of the method. After the last attempt it only logs, the loop ends
                        // and certificate stays null, so the method returns null.
                        if (i < retryCount)
                        {
                            Log.Error("Retrying {I}/{RetryCount} to send request in {RetryDelay} s", i + 1, retryCount, retryDelay);
                            // retryDelay is in seconds, so it is multiplied by 1000 for
                            // milliseconds. The wait does not block the thread and ends early if
                            // the cancellation token is cancelled.
                            await Task.Delay(retryDelay * 1000, cancellationToken);
                        }
                        else
                        {
                            Log.Error("Can't get certificate from CA for device {DeviceId} due to exception after {RetryCount} retries : {EMessage}", deviceId, retryCount, ex.Message);
                        }

                        // Skips the break below so the next attempt runs; on the last iteration
                        // the for condition ends the loop instead.
                        continue;
                    }

                    // Reached only when the request returned without throwing. A null certificate
                    // returned this way also ends the retries and leads to a null result.
                    break;
                }

                if (certificate != null)
                {
                    // Computed once before either branch, so both result shapes carry the same SAN
                    // string.
                    string subjectAlternativeNames = ExtractSubjectAlternativeNames(certificate);

                    // Renewal and deploy dates come from the template, the new certificate's
                    // expiry in UTC and, when renewing, the old certificate's expiry. They are
                    // returned through out parameters and stored on the new record.
                    DeviceCertificateDatabaseService.CalculateAutoRenewalDates(
                        certificateTemplate,
                        certificate.NotAfter.ToUniversalTime(),
                        renewFromCertificate?.ExpirationDateTime,
                        out var autoRenewDate,
                        out var autoDeployDate);

                    // File names use the thumbprint: thumbprint AB12 gives AB12.pem and AB12.key,
                    // or AB12.pfx. A null thumbprint leaves only the extension.
                    var fileName = certificate.Thumbprint ?? "";
                    FileStoreType pemFileInfo;
                    FileStoreType keyFileInfo;
                    // Constant pattern on the nullable enum: it is true only when format holds
                    // PKCS12, so a null format takes the PEM branch.
                    if (format is CertificateFormat.PKCS12)
                    {
                        Log.Debug("Saving certificate as PKCS12 format for device {DeviceId}", deviceId);
                        // The PFX export is protected with MSParameterInfo.TenantId as its
                        // password, so opening the stored file requires that value.
                        var cert = certificate.Export(X509ContentType.Pfx, MSParameterInfo.TenantId);
                        // A single uploaded file holds both the certificate and the key; its
                        // removal date follows the template's expiry period.
                        var pfxFileInfo = await UploadPfxCertificate(cancellationToken, cert, fileName + ".pfx", certificateTemplate.ExpiryPeriodDays);
                        // KeyLocation and the third GeneratedCertificate argument are null because
                        // the key sits inside the .pfx. Locations are stored as the relative-path
                        // part of the file-store URL. The record starts as not renewed, with
                        // unknown revocation status.
                        return new GeneratedCertificate(
                            new Certificate
                            {
                                CertificateLocation = FileStoreUrlParser.ToRelativePath(pfxFileInfo.Url).Item2,
                                KeyLocation = null,
                                Format = CertificateFormat.PKCS12,
                                TemplateId = certificateTemplate.Id,
                                Thumbprint = certificate.Thumbprint,
                                IssuedBy = certificate.Issuer,
                                CommonName = certificate.Subject,
                                GeneratedDateTime = DateTimeOffset.UtcNow,
                                ExpirationDateTime = certificate.NotAfter.ToUniversalTime(),
                                Category = certificateTemplate.CertificateCategory,
                                RevocationStatus = RevocationStatus.Unknown,
                                SerialNumber = certificate.SerialNumber,
                                SubjectAlternativeNames = subjectAlternativeNames,
                                IsRenewed = false,
                                RenewOfCertificateId = renewFromCertificate?.Id,
                                RenewDate = autoRenewDate,
                                DeployDate = autoDeployDate,
                                ErrorMessage = null,
                                DeleteOnDeploy = certificateTemplate.CertificateFileExpirationMode == CertificateFileExpirationMode.OnDeploy    
                            },
                            pfxFileInfo,
                            null);
                    }
                    else
                    {
                        // ExportCert gives the certificate and its private key as separate
                        // strings, and each one is uploaded as its own file.
                        var (cert, privateKey) = PemHelper.ExportCert(certificate, true);

                        // The uploads run in order, certificate first. If the key upload throws,
                        // the .pem file already uploaded stays in the file store with its removal
                        // date.
                        pemFileInfo = await UploadCertificate(cancellationToken, cert, fileName + ".pem", certificateTemplate.ExpiryPeriodDays);
                        keyFileInfo = await UploadCertificate(cancellationToken, privateKey, fileName + ".key", certificateTemplate.ExpiryPeriodDays);

                        Log.Debug("Saving certificate as PEM format for device {DeviceId}", deviceId);

                        // Same record as the PKCS12 branch, but with both a certificate and a key
                        // location and Format PEM; both file infos go back to the caller.
                        return new GeneratedCertificate(
                            new Certificate
                            {
                                CertificateLocation = FileStoreUrlParser.ToRelativePath(pemFileInfo.Url).Item2,
                                KeyLocation = FileStoreUrlParser.ToRelativePath(keyFileInfo.Url).Item2,
                                Format = CertificateFormat.PEM,
                                TemplateId = certificateTemplate.Id,
                                Thumbprint = certificate.Thumbprint,
                                IssuedBy = certificate.Issuer,
                                CommonName = certificate.Subject,
                                GeneratedDateTime = DateTimeOffset.UtcNow,
                                ExpirationDateTime = certificate.NotAfter.ToUniversalTime(),
                                Category = certificateTemplate.CertificateCategory,
                                RevocationStatus = RevocationStatus.Unknown,
                                SerialNumber = certificate.SerialNumber,
                                SubjectAlternativeNames = subjectAlternativeNames,
                                IsRenewed = false,
                                RenewOfCertificateId = renewFromCertificate?.Id,
                                RenewDate = autoRenewDate,
                                DeployDate = autoDeployDate,
                                ErrorMessage = null,
                                DeleteOnDeploy = certificateTemplate.CertificateFileExpirationMode == CertificateFileExpirationMode.OnDeploy
                            },
                            pemFileInfo,
                            keyFileInfo);
                    }
                }
            }
            else
            {
                // No exception is raised here; the caller sees only the null return.
                Log.Error("Can't connect to the server with CA template '{CertificationAuthorityName}' type {CertificationAuthorityAuthorityType}", certificationAuthority.Name, certificationAuthority.AuthorityType);
            }

            // Reached when the connection test failed or every attempt ended without a
            // certificate, so callers must treat null as failure.
            return null;
        }

        /// <inheritdoc />
        public async Task UpdateDeploymentStatusAsync(ApplicationDbContext context, int deviceId, IEnumerable<int> certificateIdList, DeploymentStatus deploymentStatus, string deployErrorMessage)
        {
            await DeviceCertificateDatabaseService.UpdateDeploymentStatusAsync(context, deviceId, certificateIdList, deploymentStatus, deployErrorMessage);
        }

        /// <inheritdoc />
        public async Task<PaginatedItems<CertificateView>> GetAllDeviceCertificatesAsync(ApplicationDbContext context,
                                                                                         int? deviceId,
                                                                                         string sortProperty,
                                                                                         bool sortAsc,
                                                                                         int skip,
                                                                                         int take,
                                                                                         bool? isDeleted)
        {
            // Fetches one page of history rows. The renew permissions and latest-deployed flags
            // below are computed only from the rows on this page.
            PaginatedItems<CertificateHistoryDbView> deviceCertificateList = DeviceCertificateDatabaseService.GetAllCertificateRecords(context, deviceId, sortProperty, sortAsc, skip, take, isDeleted);

            // Ids are made distinct first because GetCertificateRenewPermissionsAsync builds a
            // dictionary keyed by id, which throws on a duplicate key.
            IReadOnlyDictionary<int, bool> renewPermissions = await GetCertificateRenewPermissionsAsync(context, deviceCertificateList.Items.Select(x => x.CertificateId).Distinct().ToList());

            // For each device and category, picks the deployed row with the newest
            // DeploymentDateTime. Example: device 7 has an earlier and a later deployed
            // certificate in one category, and only the later certificate id lands in the set.
            // Rows without a device, or not deployed, never qualify.
            var latestDeployedCerts = deviceCertificateList.Items
                                                           .Where(x => x.DeviceId != null && x.DeploymentStatus == DeploymentStatus.Deployed)
                                                           .GroupBy(x => new
                                                           {
                                                               x.DeviceId,
                                                               x.Category
                                                           })
                                                           .Select(grouping => grouping.MaxBy(c => c.DeploymentDateTime))
                                                           .Select(x => x.CertificateId)
                                                           .ToHashSet();

            // Each view takes its latest flag from the set. RenewalIsAllowed is true only when the
            // permission map holds the id with true; a missing id means false.
            var items = deviceCertificateList.Items.Select(deviceCertificateFromDb => new CertificateView(deviceCertificateFromDb, latestDeployedCerts.Contains(deviceCertificateFromDb.CertificateId))
                                             {
                                                 RenewalIsAllowed = renewPermissions.TryGetValue(deviceCertificateFromDb.CertificateId, out bool allowed) && allowed
                                             }).ToList();

            // TotalCount comes from the database query, not from items.Count, so paging reports
            // the full number of matching rows.
            return new PaginatedItems<CertificateView>
            {
                Items = items,
                TotalCount = deviceCertificateList.TotalCount
            };
        }

        /// <inheritdoc />
        public async Task<IReadOnlyDictionary<int, bool>> GetCertificateRenewPermissionsAsync(ApplicationDbContext context, IReadOnlyCollection<int> certificateIds)
        {
            // Maps each certificate id to the ids of the devices that hold it; a certificate
            // absent from this map has no device.
            var devicesByCertificate = await DeviceCertificateDatabaseService.GetDeviceIdsByCertificateIds(context, certificateIds).ConfigureAwait(false);

            var deviceIds = devicesByCertificate.SelectMany(cd => cd.Value).Distinct().ToList();

            // Permissions are fetched once for all the involved devices, restricted to
            // DeviceCertificates.
            var devicePermissions = await UserRolesFilteringHelper.GetDevicePermissions(context, deviceIds, new PermissionTypes[] { PermissionTypes.DeviceCertificates });

            // When the helper returns null, permissions are not checked at all, and a certificate
            // is renewable whenever it is attached to at least one device.
            if (devicePermissions == null)
            {
                return certificateIds.ToDictionary(cId => cId, cId => devicesByCertificate.TryGetValue(cId, out var cert) && cert?.Count > 0);
            }

            // Otherwise every device holding the certificate must grant DeviceCertificates.
            // Example: certificate 3 sits on devices 1 and 2 but only device 1 grants the
            // permission, which gives false. A certificate with no devices also gives false.
            // certificateIds must be distinct, since ToDictionary throws on a repeated key.
            return certificateIds.ToDictionary(cId => cId,
                                               cId => devicesByCertificate.TryGetValue(cId, out var devices) &&
                                                      devices.Count > 0 &&
                                                      devices.All(d => devicePermissions.TryGetValue(d, out var perms) && perms.CheckPermission(PermissionTypes.DeviceCertificates)));
        }
        
        /// <inheritdoc />
        public async Task DeleteDeviceCertificatesAsync(ApplicationDbContext context, int[] certificateIds)
        {
            // Throws CertificateNotFound when the database deleted none of the ids. Partial
            // matches pass silently, and file-store errors after a successful database delete are
            // only logged.
            var removedSafely = await DeleteDeviceCertificateSafeAsync(context, certificateIds);
            if (!removedSafely)
            {
                // No item matched the given criteria.
                throw new InvalidArgumentException(ErrorCode.CertificateNotFound, nameof(certificateIds));
            }
        }

        /// <inheritdoc />
        public async Task DeleteCertificateOnDeployAsync(ApplicationDbContext context, IEnumerable<int> certificateIds)
        {
            // Loads the records to keep only those whose DeleteOnDeploy flag was set from the
            // template when the certificate was generated.
            var certifcates = await DeviceCertificateDatabaseService.GetDeviceCertificatesByIdAsync(context, certificateIds);

            var certificateIdsToRemove = certifcates.Where(x => x.DeleteOnDeploy)
                                                    .Select(x => x.Id)
                                                    .ToArray();
            // Passing true sends the files to SetToRemoveIn1HourAsync instead of deleting them at
            // once, while the database rows are deleted now.
            var removedSafely = await DeleteDeviceCertificateSafeAsync(context, certificateIdsToRemove, true);
            
            // Unlike DeleteDeviceCertificatesAsync, deleting nothing is only logged here and not
            // thrown.
            if (!removedSafely)                                 
            {
                Log.Error("Certificate deletion on successful deploy failed. CertificateIds={ToCommaSeparated}",certificateIdsToRemove.ToCommaSeparated());
            }
        }

        /// <summary>
        /// Deletes the ids the database service lists as due for deletion. An empty list makes no
        /// delete call, and the delete result is ignored, so nothing is thrown when none were
        /// removed.
        /// </summary>
        public async Task DeleteCertificatesScheduledForRemovalAsync(ApplicationDbContext context)
        {
            var certificatesForDeletion = await DeviceCertificateDatabaseService.GetCertificateDeletionListAsync(context);

            if (certificatesForDeletion.Any())
            {
                Log.Information("Certificates for deletion {CertificateDeletionList}", string.Join(",", certificatesForDeletion));
                await DeleteDeviceCertificateSafeAsync(context, certificatesForDeletion).ConfigureAwait(false);
            }
        }

        /// <returns>Returns true if it was successful, and false if it deleted nothing.</returns>
        private async Task<bool> DeleteDeviceCertificateSafeAsync(ApplicationDbContext context, int[] certificateIds, bool scheduleForRemoval = false)
        {
            // The database delete runs first and returns the removed Certificate entities. Their
            // file tokens drive the file-store step, so files are touched only for rows that were
            // actually deleted.
            var certificatesToBeDeleted = await DeviceCertificateDatabaseService.DeleteCertificateByIdsAsync(context, certificateIds);

            if (certificatesToBeDeleted.Count > 0)
            {
                // A file-store failure is only logged inside this call, so the method still
                // reports true once database rows were removed.
                await DeleteCertificateFromFileStoreAsync(certificatesToBeDeleted, scheduleForRemoval);
            }

            return certificatesToBeDeleted.Count > 0;
        }

        private async Task DeleteCertificateFromFileStoreAsync(IReadOnlyList<Certificate> certificates, bool scheduleForRemoval = false)
        {
            // Each certificate yields up to two tokens, one for the certificate and one for the
            // key. Null or empty tokens are dropped, so a record with only a certificate file
            // contributes one token.
            var fileTokens = certificates.SelectMany(x => new List<string?>
                                         { x.CertificateFileTokenInFileStore, x.KeyFileTokenInFileStore })
                                         .Where(x => !string.IsNullOrEmpty(x))
                                         .ToArray();

            // Avoids a file-store call with an empty token list.
            if (fileTokens.Length == 0)
                return;
            
            // Nothing cancels this source, so the file-store request is never cut short from here.
            var cancellationTokenSource = new CancellationTokenSource();
                    
            // scheduleForRemoval chooses between marking the files for later removal and deleting
            // them now; both calls report success as a bool.
            if (!await (scheduleForRemoval
                            ? FileStoreClient.SetToRemoveIn1HourAsync(cancellationTokenSource.Token, fileTokens, false) 
                            : FileStoreClient.DeleteMultipleFilesAsync(cancellationTokenSource.Token, fileTokens)))
            {
                // A false result is logged with the error code and not thrown, so callers are not
                // told that files may remain.
                Log.Error("Error deleting certificate files from FileStore with error code {FailToDeleteCertificateFileAndKeyFile}", 
                          ErrorCode.FailToDeleteCertificateFileAndKeyFile);
            }
        }

        

        /// <summary>
        /// Uploads PEM text with a removal date of local now plus the template's expiry days; a
        /// 30-day period sets removal 30 days after upload. A null period uploads with no removal
        /// date. A null file info throws FailedServiceCallException, which ends GetCertificateAsync
        /// because the upload is outside the retry loop.
        /// </summary>
        private async Task<FileStoreType> UploadCertificate(CancellationToken cancellationToken, string cert, string fileName, int? expiryPeriodDays)
        {
            DateTimeOffset? expiryDate = expiryPeriodDays.HasValue
                                             ? DateTimeOffset.Now.AddDays(expiryPeriodDays.Value)
                                             : null;
            var fileInfo = await FileStoreClient.UploadStringContentAsync(cancellationToken, cert, fileName, FileStoreFilePurpose.Certificate, removalDate: expiryDate)
                                                .ConfigureAwait(false);
            if (fileInfo is null)
            {
                Log.Error("Failed to upload certificate {FileName} to FileStore", fileName);
                throw new FailedServiceCallException(ErrorCode.FailToUploadCertificate, "Failed to upload certificate to FileStore");
            }

            return fileInfo;
        }

        /// <summary>
        /// Byte-array counterpart of UploadCertificate for the .pfx export, with the same
        /// removal-date rule and the same exception on a null upload result.
        /// </summary>
        private async Task<FileStoreType> UploadPfxCertificate(CancellationToken cancellationToken, byte[] cert, string fileName, int? expiryPeriodDays)
        {
            DateTimeOffset? expiryDate = expiryPeriodDays.HasValue
                                             ? DateTimeOffset.Now.AddDays(expiryPeriodDays.Value)
                                             : null;
            var fileInfo = await FileStoreClient.UploadByteContentAsync(cancellationToken, cert, fileName, FileStoreFilePurpose.Certificate, removalDate: expiryDate)
                                                .ConfigureAwait(false);
            if (fileInfo is null)
            {
                Log.Error("Failed to upload certificate {FileName} to FileStore", fileName);
                throw new FailedServiceCallException(ErrorCode.FailToUploadCertificate, "Failed to upload certificate to FileStore");
            }

            return fileInfo;
        }

        /// <summary>
        /// Add generated certificate metadata to the database for the device, and checks whether the generated certificate is deployed to the device or not
        /// </summary>
        /// <param name="context">DB Context</param>
        /// <param name="certMetadata">Certificate to be created for the target <see cref="IDevice"/></param>
        /// <param name="device">The device which the certificate generated for it</param>
        /// <returns>
        /// It returns <see cref="Certificate"/> and <see cref="ErrorCode"/> where:
        /// Certificate: The valid Certificate which it can be retrieved using the properties of this object.
        /// ErrorCode: If not null, contains the error Code of the problem while deploying the certificate.
        /// </returns>
        public async Task<(Certificate,ErrorCode?)> AddCertificateMetadataAsync(ApplicationDbContext context, Certificate certMetadata, IDevice device)
        {
            // Writes the metadata for the device; the returned flag decides the error code below.
            var isDeployed = await DeviceCertificateDatabaseService.AddCertificateMetadataAsync(context, device, certMetadata).ConfigureAwait(false);
            // Queried after the add, with certMetadata.Id, the device id and the category, to get
            // the ids of not-deployed certificates in that category for this device.
            var notDeployedCertIds = await DeviceCertificateDatabaseService.GetNotDeployedCertificateIdsForDeviceInCategoryAsync(context, certMetadata.Id, device.Id, certMetadata.Category).ConfigureAwait(false);
            if (notDeployedCertIds.Length > 0)
            {
                // Goes through DeleteDeviceCertificatesAsync, so if none of these ids can be
                // deleted it throws CertificateNotFound after the new metadata has already been
                // added.
                await DeleteDeviceCertificatesAsync(context, notDeployedCertIds);
            }

            // A non-null error does not mean failure: the metadata is stored and returned either
            // way.
            ErrorCode? error = isDeployed
                                   ? null
                                   : ErrorCode.EC_MGMT_GENERATED_CERTIFICATE_WAS_ADDED_BUT_WILL_NOT_BE_DEPLOYED_BECAUSE_OF_LIMITATION;
            
            return (certMetadata, error);
        }
        
        /// <summary>
        /// Builds one string from the certificate extension with OID 2.5.29.17. Without that
        /// extension the list stays empty and is passed on as it is.
        /// </summary>
        private string ExtractSubjectAlternativeNames(X509Certificate2 cert)
        {
            var subjectAlternativeNames = new List<string>();

            var san = cert.Extensions["2.5.29.17"];
            if (san is not null)
            {
                // Format(true) gives the extension as multi-line text, and empty lines are
                // dropped.
                var lines = san.Format(true).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var line in lines)
                {
                    // The issue is that the string contains newline char \n with #OID. We need to split it to get the #OID.
                    var parts = line.Split('=');
                    // Example: the line "DNS Name=host1" gives type "DNS Name" and value "host1".
                    // When the type part contains a newline, only the trimmed text after the first
                    // newline is kept. Only the text between the first and second '=' becomes the
                    // value, and a line without '=' adds the type followed by '=' because a null
                    // value concatenates as empty.
                    var typeName = parts[0];
                    var subParts = typeName.Split('\n');
                    var type = subParts.Length > 1 ? subParts[1].Trim() : typeName;
                    var value = parts.Length > 1 ? parts[1] : null;

                    subjectAlternativeNames.Add(type + '=' + value);
                }
            }

            // CertificateUtilities joins the entries, and the result is stored as
            // SubjectAlternativeNames on the new record.
            return CertificateUtilities.ConcatDistinguishedNames(subjectAlternativeNames);
        }

        public List<Certificate> FetchDeviceCertificatesForDeployment(ApplicationDbContext dbContext, int deviceId, string? thumbprint = null)
        {
            return DeviceCertificateDatabaseService.FetchDeviceCertificatesForDeployment(dbContext, deviceId, thumbprint);
        }

        public async Task SetCertificateErrorMessageAsync(ApplicationDbContext dbContext, IEnumerable<int> certIds, string message, bool saveChanges = true)
        {
            await DeviceCertificateDatabaseService.SetCertificateErrorMessageAsync(dbContext, certIds, message, saveChanges);
        }

        public async Task SetCertificatesAreRenewedAsync(ApplicationDbContext dbContext, IEnumerable<CertificateRenewedInfo> renewalResults)
        {
            await DeviceCertificateDatabaseService.SetCertificatesAreRenewedAsync(dbContext, renewalResults);
        }

        /// <inheritdoc />
        public async Task<List<Certificate>> GetDeviceCertificatesByIdAsync(ApplicationDbContext context, List<int> certificateIds)
        {
            return await DeviceCertificateDatabaseService.GetDeviceCertificatesByIdAsync(context, certificateIds);
        }

        /// <inheritdoc />
        public async Task<CertificateTemplate?> GetTemplateWithUpdateLastUsedForCertificateGenerationAsync(ApplicationDbContext context, int certTemplateId)
        {
            return await CertificateTemplateDatabaseService.GetTemplateWithUpdateLastUsedForCertificateGenerationAsync(context, certTemplateId);
        }

        /// <inheritdoc />
        public async Task<CA?> GetCATemplateByIdAsync(ApplicationDbContext dbContext, int caTemplateId, bool shouldThrow = true)
        {
            return await CaTemplateDatabaseService.GetCATemplateByIdAsync(dbContext, caTemplateId, shouldThrow);
        }

        /// <returns>Returns false id it couldn't add it because the lock already existed.</returns>
        public bool LockCertificate(int certificateId)
        {
            // TryAdd is atomic, so when two threads lock the same id only one gets true. A caller
            // that got true must pair the call with UnlockCertificate, since nothing expires the
            // entry.
            return certificateLockDictionary.TryAdd(certificateId, true);
        }

        public void UnlockCertificate(int certificateId)
        {
            // Removing an id that is not locked does nothing, so a second unlock has no effect.
            certificateLockDictionary.TryRemove(certificateId, out _);
        }

        public bool IsLocked(int certificateId)
        {
            // The answer can be stale by the time the caller acts on it; LockCertificate is the
            // atomic way to claim an id.
            return certificateLockDictionary.ContainsKey(certificateId);
        }

        public async Task<IList<int>> GetCertificateIdsByDeviceIdsAsync(ApplicationDbContext context, IList<int> deviceIds)
        {
            return await DeviceCertificateDatabaseService.GetCertificateIdsByDeviceIdsAsync(context, deviceIds);
        }
        /// <inheritdoc />
        public async Task HardDeleteCertificatesAsync(ApplicationDbContext context, IList<int> certIds)
        {
            // Any exception from either step is logged and swallowed, so callers never learn of a
            // failure from this method.
            try
            {
                Log.Information("Deleting {CertIdsCount} device certificates...", certIds.Count);
                // Removes the records permanently and returns the file tokens they referenced.
                // Because the database goes first, a file-store failure leaves those files with no
                // record pointing to them.
                var certificateAndKeyFiles = await DeviceCertificateDatabaseService.HardDeleteCertificatesAsync(context, certIds);

                Log.Information("Deleting {Count} certificate and key files...", certificateAndKeyFiles.Count);
                // CancellationToken.None means no caller can cut this request short, and a false
                // result is only logged as a warning.
                var deleteRequestSuccess = await FileStoreClient.DeleteMultipleFilesAsync(CancellationToken.None, certificateAndKeyFiles);
                if (!deleteRequestSuccess)
                    Log.Warning("Request to delete certificates on FileStore failed");
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to hard delete certificate and histories for {CertIdsCount} devices", certIds.Count);
            }
        }
    }
}

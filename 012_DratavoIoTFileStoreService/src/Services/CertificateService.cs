using System.Reflection;
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Serilog;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.FileStoreService.DataAccess;
using Dratavo.IoT.FileStoreService.DataAccess.Models;
using Dratavo.IoT.FileStoreService.ErrorHandling;
using Dratavo.IoT.FileStoreService.ErrorHandling.Exceptions;
using Dratavo.IoT.FileStoreService.Options;
using Dratavo.IoT.Telemetry;
using Protocol = Dratavo.IoT.Common.Certificate.Protocol;

namespace Dratavo.IoT.FileStoreService.Services
{
    /// <summary>
    /// handles Certificate specific Queries
    /// </summary>
    public partial class CertificateService : ICertificateService
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()?.DeclaringType);
        private readonly CertificateInMemoryStorage certificateStorage;
        private readonly IDataProtector dataProtector;
        private readonly FileStoreDbContext dbContext;
        private readonly ICertificateUtilities certificateUtilities;
        private readonly IConfiguration configuration;

        public CertificateService(
            CertificateInMemoryStorage certificateStorage,
            IDataProtector dataProtector,
             FileStoreDbContext dbContext,
             ICertificateUtilities certificateUtilities,
            IConfiguration configuration
        )
        {
            this.certificateStorage = certificateStorage;
            this.dataProtector = dataProtector;
            this.dbContext = dbContext;
            this.certificateUtilities = certificateUtilities;
            this.configuration = configuration;
        }

        /// <summary>
        /// return information from the DB about what certificate is assigned to the API 
        /// </summary>
        /// <returns></returns>
        public async Task<X509Certificate2> GetApiTokenEncryptionCertificateAsync()
        {
            return await GetCertificateFromDbAsync(Protocol.ConnectServerApi, CertificateType.Client);
        }

        /// <summary>
        /// The source is chosen from freshly reloaded configuration, not from the flag in memory,
        /// and only the Http root is exported.
        /// </summary>
        public async Task<string> GetHttpRootCertificatePemGuaranteeIntegrityAsync()
        {
            var fsConfiguration = RetrieveFileStoreOptionsFromConfiguration();
            X509Certificate2 rootCert;
            if (fsConfiguration.UseCertificateFromTrustStore)
            {
                (_, rootCert) = certificateUtilities.GetHttpCertificatesFromTrustStore(fsConfiguration.HttpCertificateThumbprint, fsConfiguration.HttpRootCertificateThumbprint);
            }
            else
            {
                (_, rootCert) = await GetHttpCertificatesFromDbAsync();
            }
            
            return PemHelper.ExportCert(rootCert).pem;
        }

        /// <summary>
        /// returns the active certificate from the database with a given protocol and certificate type
        /// </summary>
        /// <param name="protocol">certificate protocol</param>
        /// <param name="certificateType">Server, Client, Root</param>
        /// <returns>certificate</returns>
        private async Task<X509Certificate2> GetCertificateFromDbAsync(Protocol protocol, CertificateType certificateType)
        {
            //certificate entity from db
            var certificateEntity = await dbContext.ConnectCertificates.AsNoTracking().FirstOrDefaultAsync(x => x.Protocol == protocol.ToString()
                                                                                                             && x.CertificateType == certificateType.ToString()
                                                                                                             && x.IsActive).ConfigureAwait(false);
            // does not exists
            if (certificateEntity == null)
            {
                return null;
            }

            // Active rows are read without tracking and loaded with an exportable key.
            return CertificateEntityToX509(certificateEntity, true);
        }

        /// <summary>
        /// Used for even the system root certificate to be found here, since in some events, i.e. when switching api_server_certificate_thumbprint, the system root certificate
        /// should be updated as well.
        /// </summary>
        /// <returns>Certificate</returns>
        public X509Certificate2 GetSystemRootCertificateFromDb()
        {
            var certificateEntity = dbContext.ConnectCertificates.FirstOrDefault(x => x.CertificateType == CertificateType.Root.ToString()
                                                                                           && x.Protocol == Protocol.System.ToString()
                                                                                           && x.IsActive);

            // does not exists
            if (certificateEntity == null)
            {
                return null;
            }

            return CertificateEntityToX509(certificateEntity, false);
        }

        /// <summary>
        /// Returns only the public portion of certificates with given thumbprints.
        /// If certificates should be obtained from trust store, only those that are currently active are returned.
        /// </summary>
        /// <param name="thumbprints">Certificate thumbprints</param>
        /// <returns>List of certificates</returns>
        public async Task<List<X509Certificate2>> GetCertificatesPublicPortionAsync(params string[] thumbprints)
        {
            // Duplicates are removed first. An empty or all-duplicate request still yields a
            // usable array, and an empty one returns an empty list without touching storage or the
            // database.
            var thumbprintsDistinct = thumbprints.Distinct().ToArray();
            if (!thumbprintsDistinct.Any())
            {
                return new();
            }

            List<X509Certificate2> result;

            // The source flag in memory decides the branch, not the configuration file, so the
            // result follows whatever ApplyCertificateSettingsFromConfigAsync last applied.
            if (certificateStorage.CertificateFromTrustStore)
            {
                result = new();
                
                var rootCert = CertificatePublicPortion(certificateStorage.HttpRootCertificate);
                // Thumbprints are compared ignoring case, so "ab12" and "AB12" match. Only the two
                // certificates held in memory can be returned from this branch, and each one at
                // most once.
                if (thumbprints.Any(x => string.Compare(rootCert.Thumbprint, x, StringComparison.CurrentCultureIgnoreCase) == 0))
                {
                    result.Add(rootCert);
                }

                var httpCert = CertificatePublicPortion(certificateStorage.HttpCertificate);
                if (thumbprints.Any(x => string.Compare(httpCert.Thumbprint, x, StringComparison.CurrentCultureIgnoreCase) == 0))
                {
                    result.Add(httpCert);
                }
            }
            else
            {
                // System root rows are excluded, so a system root thumbprint requested through
                // this path returns nothing. Matching on thumbprint here is exact, unlike the
                // case-insensitive comparison in the trust store branch.
                result = (await dbContext.ConnectCertificates.AsNoTracking()
                                                             .Where(x => thumbprintsDistinct.Contains(x.Thumbprint))
                                                             .Where(x => (x.CertificateType != CertificateType.Root.ToString() ||
                                                                         x.Protocol != Protocol.System.ToString()))
                                                             .ToListAsync().ConfigureAwait(false)).Select(x => CertificateEntityToX509(x, false)).ToList();
            }

            return result;
        }

        /// <summary>
        /// Deploys system-level certificate to FileStore.
        /// Four most common scenarios, that would normally be used, are:
        /// - Only System Root certificate provided. FS would only update that, but Http server certificate would remain as previously
        /// - System and Http Root certificates provided. Http root certificate would be updated into new one.
        /// - System Root and Server certificates provided. Server certificate would be updated into new one that must be signed with the old http root certificate
        /// - System, Http Root and Server certificates provided. Both would be updated in such case into new ones. Http Root signed the Server certificate
        /// If certificates are taken from Certificate Trust Store there is a limitation - only Server certificate can be deployed.
        /// The integrity between Http Server and Http Root certificate must be preserved
        /// System root and Http root certificates can be different without such requirement.
        /// </summary>
        /// <param name="certificates">certificates</param>
        /// <returns>OK result, otherwise throws an exception</returns>
        public async Task DeploySystemCertificatesAsync(CertificateBase64Dto[] certificates)
        {
            // A request may hold one to three certificates: the system root, plus optionally an
            // Http root and a server certificate.
            if (certificates == null || certificates.Length < 1)
            {
                throw new InvalidArgumentException(
                    ErrorCode.IncompleteSystemCertificatesCollection,
                    nameof(certificates));
            }

            // sanity check
            if (certificates.Length > 3)
            {
                throw new InvalidArgumentException(
                    ErrorCode.ExtraItemsInSystemCertificatesCollection,
                    nameof(certificates));
            }

            // Only certificates of type Root are split by protocol. The server certificate is
            // taken from the full array regardless of its protocol.
            var certificatesList = certificates.Where(x => x.CertificateType == CertificateType.Root).ToList();
            var systemRootCertificate = certificatesList.FirstOrDefault(x => x.Protocol == Protocol.System);
            var httpRootCertificate = certificatesList.FirstOrDefault(x => x.Protocol == Protocol.Http);
            var httpServerCertificate = certificates.FirstOrDefault(x => x.CertificateType == CertificateType.Server);

            // A system root is required in every scenario. Without it nothing is stored.
            if (systemRootCertificate == null)
            {
                throw new InvalidArgumentException(
                    ErrorCode.IncompleteSystemCertificatesCollection,
                    nameof(certificates));
            }

            Log.Debug("Certificate deployment to FS. Adding system root certificate");
            // The system root is stored before any Http certificate is handled, so it stays in the
            // database even if a later step throws. It is stored inactive; activation is a
            // separate call.
            await AddSystemRootCertificateAsync(systemRootCertificate).ConfigureAwait(false);

            // With no server certificate, any Http root in the request is ignored.
            if (httpServerCertificate == null)
            {
                Log.Debug("Only System Root Certificate included in FS deploy request");
                return;
            }
            
            // certificates come from trust store
            if (certificateStorage.CertificateFromTrustStore)
            {
                Log.Debug("FS uses certificates from trust store. Verifying certificates availability");

                // shouldn't be possible, but still
                var (httpServerCert, httpRootCert) = certificateUtilities.GetHttpCertificatesFromTrustStore(httpServerCertificate.Thumbprint, httpRootCertificate?.Thumbprint);

                // Both certificates must be present in the trust store. In this mode nothing is
                // written to the database apart from the system root.
                if (httpServerCert != null && httpRootCert != null)
                {
                    Log.Debug("Certificates are found in the trust store and are accessible. Continuing");
                    return;
                }

                var errorMessage = $"Certificates not found in the trust store. Http Server Thumbprint = {httpServerCertificate.Thumbprint}; Root Http Thumbprint = {httpRootCertificate?.Thumbprint}";
                Log.Error(errorMessage);
                throw new FailedOperationException(ErrorCode.ThumbprintNotFoundInCertificateTrustStore, errorMessage);
            }

            // The root is stored before the server certificate it signs, and both are stored
            // inactive.
            if (httpRootCertificate != null)
            {
                Log.Debug("System root, http root and server certificates included in FS deploy request");
                await AddCertificateAsync(httpRootCertificate);
                await AddCertificateAsync(httpServerCertificate);
            }
            else if (httpServerCertificate.RootCertificateThumbprint == systemRootCertificate.Thumbprint)
            {
                // no new HTTP ROOT included but "old" server certificate should be replaced with a new one
                // but signed with the same root. In such case - system root == http root
                Log.Debug("System root == http root and server certificates included in FS deploy request");
                // When the new server certificate is signed by the system root, that same DTO is
                // changed and stored a second time as the Http root. The changes affect only this
                // request's object, and the System row added above is not affected.
                systemRootCertificate.FileName = "http-root-cert.pfx";
                systemRootCertificate.Protocol = Protocol.Http;
                // This duplicate check matches on thumbprint and the Http protocol only, so the
                // System copy of the same certificate does not stop the Http copy from being
                // inserted.
                await AddCertificateAsync(systemRootCertificate);
                await AddCertificateAsync(httpServerCertificate);
            }
            else if (httpServerCertificate.RootCertificateThumbprint == certificateStorage.HttpRootCertificateThumbprint)
            {
                // no new HTTP ROOT included but "old" server certificate should be replaced with a new one signed with the same root
                Log.Debug("System root and server certificates included in FS deploy request. Http root didn't change");
                await AddCertificateAsync(httpServerCertificate);
            }
            else
            {
                //Root certificate was not provided for a new Http Server certificate. 
                //It is impossible to attest integrity between Http Root and Http Server certificates
                //Certificate management system (likely) erroneous case
                Log.Error("Error during FileStore certificate deployment. Certificate configuration not supported");
                throw new FailedOperationException(ErrorCode.InvalidConfigurationForCertificateDeployment);
            }
        }

        private async Task AddCertificateAsync(CertificateBase64Dto certificate)
        {
            Log.Debug("Storing FS {CertificateCertificateType} certificate to DB started", certificate.CertificateType);

            // Certificates marked as coming from the trust store carry no content, so nothing is
            // decoded or stored for them.
            if (certificate.IsFromTrustStore)
            {
                var message = $"Certificate {certificate.CertificateType} with thumbprint = {certificate.Thumbprint} comes from Trust Store. Deployment not needed";
                Log.Debug(message);

                return;
            }
            
            var certificateBytes = Convert.FromBase64String(certificate.ContentBase64);
            var x509Certificate = new X509Certificate2(certificateBytes, certificate.Password);
            var label = $"{ComponentType.Connect}  {certificate.Protocol} {certificate.CertificateType}  certificate {ComponentType.FileStore}";

            //check if certificate exists in Db from the same protocol
            ConnectCertificate connectCertificateEntityAlreadyExist =
                await dbContext.ConnectCertificates.FirstOrDefaultAsync(x => x.Thumbprint == x509Certificate.Thumbprint
                                                                             && x.Protocol == Protocol.Http.ToString())
                               .ConfigureAwait(false);

            // An existing row is never updated, even when it is inactive. Making it active happens
            // only through the activation methods.
            if (connectCertificateEntityAlreadyExist != null)
            {
                var message = connectCertificateEntityAlreadyExist.IsActive ? "HTTP Certificate already exists and is active. Deployment is not needed"
                                                          : "HTTP Certificate already exists and is not active. Can proceed to activation.";

                Log.Debug(message);

                return;
            }

            ConnectCertificate connectCertificateEntity = new()
            {
                CertificateType = certificate.CertificateType.ToString(),
                FileName = certificate.FileName,
                Password = dataProtector.Encrypt(certificate.Password ?? string.Empty),
                UploadedTimeStamp = DateTimeOffset.UtcNow,
                IsActive = false,
                ExpiryDate = new DateTimeOffset(x509Certificate.NotAfter.ToUniversalTime()),
                Thumbprint = x509Certificate.Thumbprint,
                Label = label,
                Protocol = certificate.Protocol.ToString(),
                RootCertificateThumbprint = certificate.RootCertificateThumbprint,
                Content = dataProtector.Encrypt(certificateBytes)
            };

            await dbContext.ConnectCertificates.AddAsync(connectCertificateEntity);
            await dbContext.SaveChangesAsync();

            Log.Debug("Successfully complete storing FS {CertificateCertificateType} certificate to DB", certificate.CertificateType);
        }

        private async Task AddSystemRootCertificateAsync(CertificateBase64Dto certificate)
        {
            Log.Debug("Storing System {CertificateCertificateType} certificate to DB started", certificate.CertificateType);

            var certificateBytes = Convert.FromBase64String(certificate.ContentBase64);
            var x509Certificate = new X509Certificate2(certificateBytes, certificate.Password);
            // Only the public part of the system root is persisted. For that reason the stored
            // password is empty and the row is always read back with includePrivateKey set to
            // false.
            var publicRootCert = CertificatePublicPortion(x509Certificate); //Get only public portion
            
            var label = $"{ComponentType.Connect}  {Protocol.System} {certificate.CertificateType}  certificate {ComponentType.FileStore}";

            //check if it certificate exists in Db from the same protocol
            ConnectCertificate connectCertificateEntityAlreadyExist =
                await dbContext.ConnectCertificates.FirstOrDefaultAsync(x => x.Thumbprint == x509Certificate.Thumbprint
                                                                             && x.Protocol == Protocol.System.ToString())
                               .ConfigureAwait(false);

            if (connectCertificateEntityAlreadyExist != null)
            {
                var message = connectCertificateEntityAlreadyExist.IsActive ? "System root Certificate already exists and is active. Deployment is not needed"
                                                                            : "System root already exists and is not active. Can proceed to activation.";
                Log.Debug(message);

                return;
            }

            ConnectCertificate connectCertificateEntity = new()
            {
                CertificateType = CertificateType.Root.ToString(),
                FileName = "root.pfx",
                Password = dataProtector.Encrypt(string.Empty),
                UploadedTimeStamp = DateTimeOffset.UtcNow,
                IsActive = false,
                ExpiryDate = new DateTimeOffset(x509Certificate.NotAfter.ToUniversalTime()),
                Thumbprint = x509Certificate.Thumbprint,
                Label = label,
                Protocol = Protocol.System.ToString(),
                RootCertificateThumbprint = certificate.RootCertificateThumbprint,
                Content = dataProtector.Encrypt(publicRootCert.Export(X509ContentType.Cert))
            };

            await dbContext.ConnectCertificates.AddAsync(connectCertificateEntity);
            await dbContext.SaveChangesAsync();
            
            Log.Debug("Successfully complete storing system {CertificateCertificateType} certificate to DB", certificate.CertificateType);
        }

        /// <summary>
        /// Activates a single or multiple certificates.
        /// If root, server certificates are given and the root served by Tcp - certificate for Tls is switched
        /// </summary>
        /// <param name="systemRootCertificateThumbprint">root certificate for the Tls</param>
        /// <param name="httpRootCertificateThumbprint">root certificate for Http</param>
        /// <param name="httpServerCertificateThumbprint">file store server certificate for https communication</param>
        public async Task ActivateSystemCertificatesAsync(string systemRootCertificateThumbprint, string httpRootCertificateThumbprint, string httpServerCertificateThumbprint)
        {
            // The system root is always activated first, and a missing one throws. In that case no
            // Http certificate is touched.
            await ActivateSystemRootFromDbAsync(systemRootCertificateThumbprint);
            
            // An empty server thumbprint means only the system root is switched, and the Http root
            // thumbprint is then ignored.
            if (string.IsNullOrEmpty(httpServerCertificateThumbprint))
            {
                Log.Debug("Certificate activation request does not contain http certificates. Skipping");
                return;
            }

            if (certificateStorage.CertificateFromTrustStore)
            {
                await ActivateHttpCertificatesFromTrustStoreAsync(httpRootCertificateThumbprint, httpServerCertificateThumbprint);
            }
            else
            {
                await ActivateHttpCertificatesFromDbAsync(httpRootCertificateThumbprint, httpServerCertificateThumbprint);
            }
        }

        /// <summary>
        /// Changes current HTTP certificates with the ones with the thumbprints specified.
        /// Thumbprints must be present in FileStore DB, and both, root and server must be provided in the request.
        /// Certificates are marked as active in DB and configured in in-memory storage for use by Kestrel.
        /// </summary>
        /// <param name="httpRootCertificateThumbprint">Http root certificate thumbprint</param>
        /// <param name="httpServerCertificateThumbprint">Http server certificate thumbprint</param>
        /// <returns></returns>
        private async Task ActivateHttpCertificatesFromDbAsync(string httpRootCertificateThumbprint, string httpServerCertificateThumbprint)
        {
            //db: switching store activation

            ConnectCertificate httpServerCertificateToActivate = await dbContext.ConnectCertificates.FirstOrDefaultAsync(x => x.Thumbprint == httpServerCertificateThumbprint
                                                                                                                          && x.CertificateType == CertificateType.Server.ToString()
                                                                                                                          && x.Protocol == Protocol.Http.ToString()).ConfigureAwait(false);
            ConnectCertificate httpRootCertificateToActivate = await dbContext.ConnectCertificates.FirstOrDefaultAsync(x => x.Thumbprint == httpRootCertificateThumbprint
                                                                                                                        && x.CertificateType == CertificateType.Root.ToString()
                                                                                                                        && x.Protocol == Protocol.Http.ToString()).ConfigureAwait(false);

            // Both the root and the server certificate must exist as Http rows. If either is
            // missing, nothing is switched.
            if (httpRootCertificateToActivate == null || httpServerCertificateToActivate == null)
            {
                Log.Debug("Did not find system certificates with thumbprints specified");
                throw new FailedOperationException(ErrorCode.CouldNotFindCertificatesByRootThumbprint, nameof(httpRootCertificateThumbprint));
            }

            // SWITCH PRIVATE IN DB
            await SwitchCertificateInDbAsync(Protocol.Http, CertificateType.Root, httpRootCertificateToActivate);
            // The private key is loaded as exportable, and this is the instance the in-memory
            // storage keeps for the web server.
            var httpRootCertificatePrivate = CertificateEntityToX509(httpRootCertificateToActivate, true);
            SaveCertificateInStorage(CertificateType.Root, httpRootCertificatePrivate);
            Log.Debug("Switched / activated certificate of type {CertificateType}, protocol {Protocol}", CertificateType.Root, Protocol.Http);

            await SwitchCertificateInDbAsync(Protocol.Http, CertificateType.Server, httpServerCertificateToActivate);
            var httpServerCertPrivate = CertificateEntityToX509(httpServerCertificateToActivate, true);
            SaveCertificateInStorage(CertificateType.Server, httpServerCertPrivate);
            Log.Debug("Switched / activated certificate of type {CertificateType}, protocol {Protocol}", CertificateType.Server, Protocol.Http);
        }

        private async Task ActivateHttpCertificatesFromTrustStoreAsync(string httpRootCertificateThumbprint, string httpServerCertificateThumbprint)
        {
            Log.Debug("Switching to different trust store referenced certificates");
            
            // Nothing happens only when both thumbprints already match. A change to just one of
            // them still rewrites the settings and reloads both certificates.
            if (CertificateUtilities.AreEqualThumbprints(certificateStorage.HttpRootCertificateThumbprint, httpRootCertificateThumbprint)
                && CertificateUtilities.AreEqualThumbprints(certificateStorage.HttpServerCertificateThumbprint, httpServerCertificateThumbprint))
            {
                Log.Debug("Http certificates are already active. No switching needed");
                return;
            }
            
            // The new thumbprints are persisted before the certificates are read from the store. A
            // restart or a later reload then picks up the same pair.
            await UpdateAppSettingsWithTrustStoreThumbprintsAsync(httpServerCertificateThumbprint, httpRootCertificateThumbprint);
            
            var (httpServCert, httpRootCert) = certificateUtilities.GetHttpCertificatesFromTrustStore(httpServerCertificateThumbprint, httpRootCertificateThumbprint);

            SaveCertificateInStorage(CertificateType.Server, httpServCert);
            Log.Debug("Switched / activated certificate of type {CertificateType}, protocol {Protocol}, thumbprint {HttpServerCertificateThumbprint}", CertificateType.Server, Protocol.Http, httpServerCertificateThumbprint);

            SaveCertificateInStorage(CertificateType.Root, httpRootCert);
            Log.Debug("Switched / activated certificate of type {CertificateType}, protocol {Protocol}, thumbprint {HttpRootCertificateThumbprint}", CertificateType.Root, Protocol.Http, httpRootCertificateThumbprint);
        }

        private async Task ActivateSystemRootFromDbAsync(string systemRootCertificateThumbprint)
        {
            // The row is tracked, with no AsNoTracking, so SwitchCertificateInDbAsync can set
            // IsActive on it and save.
            ConnectCertificate systemRootCertificateToActivate = await dbContext.ConnectCertificates.FirstOrDefaultAsync(x => x.Thumbprint == systemRootCertificateThumbprint
                                                                   && x.CertificateType == CertificateType.Root.ToString()
                                                                   && x.Protocol == Protocol.System.ToString()).ConfigureAwait(false);

            if (systemRootCertificateToActivate == null)
            {
                Log.Debug("Did not find system certificates with thumbprints specified");
                throw new FailedOperationException(ErrorCode.CouldNotFindCertificatesByRootThumbprint, nameof(systemRootCertificateThumbprint));
            }

            await SwitchCertificateInDbAsync(Protocol.System, CertificateType.Root, systemRootCertificateToActivate);
            var systemRootCert = CertificateEntityToX509(systemRootCertificateToActivate, false);

            // This certificate is handed to the logging and telemetry clients only. It is not
            // placed in the in-memory storage.
            SwitchSystemToDifferentSystemRootCertificate(systemRootCert);
        }

        /// <summary>
        /// Updates certificate in DB by setting new one as Is-Active
        /// </summary>
        /// <param name="protocol">Http, Tcp, System</param>
        /// <param name="certificateType">Server or Root</param>
        /// <param name="newCertificate">Certificate to replace active in the DB</param>
        /// <returns>Updates the actual content in the database</returns>
        private async Task SwitchCertificateInDbAsync(Protocol protocol, CertificateType certificateType, ConnectCertificate newCertificate)
        {
            // An already active row returns before the type and protocol check, so a mismatch on
            // an active row is never reported.
            if (newCertificate.IsActive)
            {
                Log.Debug("Certificate of type {CertificateType}, protocol {Protocol} is already active. No action required", certificateType, protocol);
                return; // already active
            }

            Log.Debug("Switching certificate of type {CertificateType}, protocol {Protocol}", certificateType, protocol);
            if (newCertificate.Protocol != protocol.ToString() || newCertificate.CertificateType != certificateType.ToString())
            {
                throw new ArgumentException("Cant switch certificate due to type or protocol mismatch");
            }

            // Both flags are changed on tracked entities and written by the single
            // SaveChangesAsync below. The previous active row and the new one are therefore saved
            // together. The new row must be tracked by this same context.
            var existingCertificate = await dbContext.ConnectCertificates.FirstOrDefaultAsync(x => x.Protocol == protocol.ToString()
                                                                                                                   && x.CertificateType == certificateType.ToString()
                                                                                                                   && x.IsActive).ConfigureAwait(false);
            if (existingCertificate != null)
            {
                existingCertificate.IsActive = false;
            }

            newCertificate.IsActive = true;

            await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Switches usage of new system's root certificate for the operations beyond Kestrel's scope.
        /// Values are not saved into InMemory storage
        /// </summary>
        /// <param name="certificate">System Root Certificate with public portion only</param>
        private void SwitchSystemToDifferentSystemRootCertificate(X509Certificate2 certificate)
        {
            // configured for LS, for sending logs to LS 
            GlobalLogManager.SetLsClientRootCertificate(certificate);

            // configured for OT, for sending telemetry and metrics to OT
            TelemetryStaticHelper.SetOtelClientRootCertificate(certificate);
        }
        
        /// <summary>
        /// When no options are passed, settings are read from the "AppSettings" section after a
        /// configuration reload.
        /// </summary>
        public async Task ApplyCertificateSettingsFromConfigAsync(FileStoreOptions dbConfig = null)
        {
            try
            {
                dbConfig ??= RetrieveFileStoreOptionsFromConfiguration();

                X509Certificate2 httpServerCert;
                X509Certificate2 httpRootCert;

                // In trust store mode the certificates come from the thumbprints in configuration.
                // Otherwise the currently active Http rows in the database are used.
                if (dbConfig.UseCertificateFromTrustStore)
                {
                    (httpServerCert, httpRootCert) = certificateUtilities.GetHttpCertificatesFromTrustStore(dbConfig.HttpCertificateThumbprint, dbConfig.HttpRootCertificateThumbprint);
                }
                else
                {
                    (httpServerCert, httpRootCert) = await GetHttpCertificatesFromDbAsync();
                }

                SaveCertificateInStorage(CertificateType.Server, httpServerCert);
                SaveCertificateInStorage(CertificateType.Root, httpRootCert);

                // The system root is always read from the database, whichever source the Http
                // certificates come from.
                var databaseSystemRootCertificate = GetSystemRootCertificateFromDb();
                if (databaseSystemRootCertificate != null)
                {
                    SwitchSystemToDifferentSystemRootCertificate(databaseSystemRootCertificate);
                }
                // The source flag is switched only after every certificate has loaded and been
                // stored. If a lookup throws earlier, the storage keeps reporting the previous
                // source even though some certificates may already have been replaced.
                certificateStorage.UpdateCertificatesSource(dbConfig.UseCertificateFromTrustStore); // It is last step, because there is a chance of crash
            }
            catch (Exception e)
            {
                // The error is logged as fatal and then rethrown, so callers still see the
                // failure.
                Log.Fatal(e, "Failed to update certificates inside in memory storage");
                throw;
            }
        }

        private FileStoreOptions RetrieveFileStoreOptionsFromConfiguration()
        {
            ((IConfigurationRoot)configuration).Reload();
            var fsConfiguration = configuration
                .GetSection("AppSettings")
                .Get<FileStoreOptions>();
            
            return fsConfiguration;
        }

        private async Task<(X509Certificate2, X509Certificate2)> GetHttpCertificatesFromDbAsync()
        {
            // Either item of the pair is null when no active row exists for it.
            X509Certificate2 httpServerCertificate = await GetCertificateFromDbAsync(Protocol.Http, CertificateType.Server);
            X509Certificate2 httpRootCertificate = await GetCertificateFromDbAsync(Protocol.Http, CertificateType.Root);
            return (httpServerCertificate, httpRootCertificate);
        }
        
        /// <summary>
        /// Only Server and Root update storage. Any other type is ignored without an error.
        /// </summary>
        private void SaveCertificateInStorage(CertificateType certificateType, X509Certificate2 certificate)
        {
            if (certificateType == CertificateType.Server)
            {
                certificateStorage.UpdateHttpServerCertificate(certificate);
            }

            if (certificateType == CertificateType.Root)
            {
                certificateStorage.UpdateHttpRootCertificate(certificate);
            }
        }

        /// <summary>
        /// Returns an X509 certificate based on the encrypted data on the database
        /// </summary>
        /// <param name="certificateEntity">certificate entity in database</param>
        /// <param name="includePrivateKey">flag to make the private key exportable</param>
        /// <returns>X509Certificate2 constructed certificate</returns>
        private X509Certificate2 CertificateEntityToX509(ConnectCertificate certificateEntity, bool includePrivateKey)
        {
            var password = dataProtector.Decrypt(certificateEntity.Password);
            var content = dataProtector.Decrypt(certificateEntity.Content);
            // Exportable keeps the private key exportable. DefaultKeySet loads the certificate
            // without that option.
            var keyStorageFlags = includePrivateKey ? X509KeyStorageFlags.Exportable : X509KeyStorageFlags.DefaultKeySet;
            return new X509Certificate2(content, password, keyStorageFlags);
        }

        private static X509Certificate2 CertificatePublicPortion(X509Certificate2 certificate)
        {
            //cert with only public portion
            return new X509Certificate2(certificate.Export(X509ContentType.Cert));
        }
    }
}

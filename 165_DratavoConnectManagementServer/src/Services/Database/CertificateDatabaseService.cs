using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Encryption;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.Protocols.Stacks.Base;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using DratavoProtocol = Dratavo.Connect.Common.Certificate.Protocol;

namespace Dratavo.Connect.ManagementServer.Services.Database
{
    /// <summary>
    /// Service class for handling all certificate related database operations
    /// </summary>
    /// <remarks>
    /// Initializes a new instance of the <see cref="CertificateDatabaseService"/> class.
    /// </remarks>
    public class CertificateDatabaseService(IEncryptionService encryptionService) : ICertificateDatabaseService
    {
        /// <summary>
        /// Encryption Service
        /// </summary>
        private IEncryptionService EncryptionService { get; } = encryptionService;

        /// <summary>
        /// Retrieves fingerprint and certificate name for active certificate from the database.
        /// </summary>
        /// <param name="dbContext">DB Context for database call</param>
        /// <param name="certificateType">Type of the certificate.</param>
        /// <param name="componentType">Type of the component for which certificate is requested</param>
        /// <param name="protocol">Protocol for which certificate file is to be fetched</param>
        /// <returns> Certificate corresponding to provided certificate name</returns>
        public async Task<ConnectCertificate?> GetCertificateRawData(
            ApplicationDbContext dbContext,
            CertificateType certificateType,
            ComponentType componentType,
            Dratavo.Connect.Common.Certificate.Protocol protocol)
        {
            // The enums are stored as their names, so the query compares against the name strings.
            string certificateTypeString = Enum.GetName(typeof(CertificateType), certificateType);
            string componentTypeString = Enum.GetName(typeof(ComponentType), componentType);
            string protocolString = Enum.GetName(typeof(Dratavo.Connect.Common.Certificate.Protocol), protocol);

            Log.Information("GetCertificateRawData certificateName::{CertificateType}", certificateType);
            // If several rows are active for the same type, component and protocol, whichever the
            // database returns first is used.
            return await dbContext.ConnectCertificates
                .FirstOrDefaultAsync(x => x.CertificateType == certificateTypeString &&
                                          x.Component == componentTypeString && x.Protocol == protocolString && x.IsActive)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Adds Certificate Data
        /// </summary>
        /// <param name="dbContext">DB Context for database call</param>
        /// <param name="connectCertificate">Certificate object to be added to the database</param> 
        public async Task<ConnectCertificate?> AddCertificateDataAsync(ApplicationDbContext dbContext, ConnectCertificate connectCertificate)
        {
            // Duplicates are detected by thumbprint, not file name; a duplicate is logged and null
            // is returned instead of throwing.
            var certificate = await dbContext.ConnectCertificates.FirstOrDefaultAsync(x => x.Thumbprint == connectCertificate.Thumbprint).ConfigureAwait(false);

            if (certificate is { })
            {
                Log.Error("Certificate already exists in database. Duplicate certificate name {FileName}", certificate.FileName);
                return null;
            }

            dbContext.ConnectCertificates.Add(connectCertificate);
            // Saved at once so the returned certificate carries its database-generated values.
            await dbContext.SaveChangesAsync();

            Log.Information("AddCertificateData successful {ConnectCertificateFileName}", connectCertificate.FileName);

            return connectCertificate;
        }

        /// <summary>
        /// Checks if there is already a file with the same name
        /// </summary>
        /// <param name="dbContext">DbContext to make database queries</param>
        /// <param name="fileName">Name of the file</param>
        /// <returns><see cref="bool" /> representing whether certificate with same name already exists.</returns>
        public async Task<bool> IsDuplicateFileNameAsync(ApplicationDbContext dbContext, string fileName)
        {
            return await dbContext.ConnectCertificates.AnyAsync(x =>
                x.FileName == fileName);
        }

        /// <summary>
        /// Links all the independent http certificates with new web socket root certificate
        /// </summary>
        /// <param name="context">DbContext to make database queries</param>
        /// <param name="newRootCertThumbprint">Thumbprint of new root certificate</param>
        public async Task LinkIndependentHttpCertificateWithNewRootAsync(ApplicationDbContext context, string newRootCertThumbprint)
        {
            // A null or empty thumbprint leaves all links unchanged rather than writing an empty
            // link.
            if (string.IsNullOrEmpty(newRootCertThumbprint))
            {
                return;
            }

            // Every active Http certificate already linked to some root is moved to the new root;
            // unlinked ones (null link) are left alone.
            await context.ConnectCertificates
                .Where(x => x.IsActive && x.LinkedRootCertificateThumbprint != null &&
                            x.Protocol == Dratavo.Connect.Common.Certificate.Protocol.Http.ToString())
                .ExecuteUpdateAsync(setters => setters
                    .SetProperty(x => x.LinkedRootCertificateThumbprint, newRootCertThumbprint));
        }

        /// <summary>
        /// Removes all the linked secondary certificates from the Trust Store of root.
        /// </summary>
        /// <param name="context">DbContext to make database queries</param>
        /// <param name="rootCertificateThumbprint">Thumbprint of the root certificate</param>
        /// <param name="componentTypes">List of components for which certificates are to be removed</param>
        public async Task RemoveLinkedTrustStoreCertificatesAsync(ApplicationDbContext context, string rootCertificateThumbprint, string[] componentTypes)
        {
            // An empty list deletes nothing and skips the database round trip.
            if (componentTypes.Length == 0)
            {
                return;
            }

            // Runs as a direct SQL delete, bypassing the change tracker, so entities already
            // loaded in this context are not updated.
            await context.ConnectCertificates
                .Where(x => (x.LinkedRootCertificateThumbprint == rootCertificateThumbprint ||
                             x.RootCertificateThumbprint == rootCertificateThumbprint) &&
                            x.Thumbprint != rootCertificateThumbprint &&
                            componentTypes.AsEnumerable().Contains(x.Component) && x.IsFromTrustStore)
                .ExecuteDeleteAsync();
        }

        /// <inheritdoc/>
        public void PopulateCertificateKeyLength(ApplicationDbContext context, int itemId, int keyLengthBits, CertificateKeyAlgorithm keyAlgorithm)
        {
            // Writes straight to the database without SaveChanges; a missing id updates zero rows
            // without error.
            context.ConnectCertificates
                .Where(x => x.Id == itemId)
                .ExecuteUpdate(setters => setters
                    .SetProperty(x => x.KeyLengthBits, keyLengthBits)
                    .SetProperty(x => x.KeyAlgorithm, keyAlgorithm));
        }

        /// <summary>
        /// Get certificates by cert type
        /// </summary>
        /// <param name="dbContext">DB Context for database call</param>       
        /// <param name="certificateType">type of cert : root/intermediate/ApplicationHost/ApplicationDestination</param>
        /// <param name="excludeLinked">indicates whether the linked certificates should be excluded or not</param>
        /// <param name="sortProperty">property for sorting the result</param>
        /// <param name="sortAsc">ascending or descending order</param>
        /// <param name="skip">skip Count</param> 
        /// <param name="take">take count</param>
        /// <returns>all certificates in <see cref="PaginatedItems{ConnectCertificate}" /> returned by the function.</returns>
        public PaginatedItems<ConnectCertificate> GetCertificatesInfo(ApplicationDbContext dbContext, string certificateType, bool excludeLinked, string sortProperty, bool sortAsc, int skip, int take)
        {
            var query = dbContext.ConnectCertificates
                .Where(x => x.CertificateType == certificateType)
                .ConditionalWhere(excludeLinked, x => x.LinkedRootCertificateThumbprint == null);

            // Sorting and paging are applied by Paginate after the type and optional link filters.
            return query.Paginate(skip, take,
                sortProperty: sortProperty, sortAsc: sortAsc);
        }

        /// <summary>
        /// Gets earliest system certificate
        /// </summary>
        /// <param name="dbContext">DB Context for database call</param>
        /// <param name="rootCertificateThumbprint">Thumbprint of root certificate</param>
        /// <returns>The earliest expiring system certificate</returns>
        public ConnectCertificate? GetEarliestSystemCertificate(ApplicationDbContext dbContext, string? rootCertificateThumbprint)
        {
            // Sorted by expiry ascending so the first non-root match is the one that expires
            // soonest; null if none exist.
            return dbContext.ConnectCertificates
                    .OrderBy(p => p.ExpiryDate)
                    .FirstOrDefault(x => x.RootCertificateThumbprint == rootCertificateThumbprint
                                    && x.CertificateType != Dratavo.Connect.Common.Certificate.CertificateType.root.ToString());
        }

        /// <summary>
        /// Gets the system root certificate (AppServices) based on Thumbprint
        /// </summary>
        /// <param name="dbContext">DB Context for database call</param>
        /// <param name="thumbprint">Thumbprint of root certificate</param>
        /// <returns>connectCertificate</returns>
        public async Task<ConnectCertificate?> GetSystemRootCertificateByThumbprintAsync(ApplicationDbContext dbContext, string thumbprint)
        {
            // When several rows share this thumbprint, the most recently uploaded one is returned.
            return await dbContext.ConnectCertificates
                        .OrderByDescending(x => x.UploadedTimeStamp)
                        .FirstOrDefaultAsync(x => x.Thumbprint == thumbprint
                            && x.CertificateType == "root"
                            && x.Component == "ManagementServer");
        }

        /// <summary>
        /// Gets all certificates in the store based on Certificate Ids
        /// </summary>
        /// <param name="dbContext">DB Context for database call</param>
        /// <param name="certificateIds">Certificate's Ids</param>
        /// <param name="certificateType">Certificate Type</param>
        /// <returns>all certificates returned by the function.</returns>
        public async Task<List<ConnectCertificate>> GetCertificatesInfoAsync(ApplicationDbContext dbContext, IEnumerable<int> certificateIds, string certificateType)
        {
            return await dbContext.ConnectCertificates
               .Where(x => certificateIds.Contains(x.Id) && x.CertificateType == certificateType).ToListAsync();
        }

        /// <summary>
        /// Saves the generated certificates of all component types accessed from root certificate
        /// </summary>
        /// <param name="dbContext">DB Context for database call</param>
        /// <param name="componentConnectCertificates">certificates belongs to component types accessed from root certificate</param>
        /// <param name="rootCertificateThumbprint">Thumbprint of root certificate</param>
        public async Task SaveComponentCertificatesAsync(ApplicationDbContext dbContext, List<ConnectCertificate> componentConnectCertificates, string rootCertificateThumbprint)
        {
            foreach (var newComponentCertificate in componentConnectCertificates)
            {
                // Only an inactive row from the same root with the same component, peer, protocol,
                // type and component id is reused, so an active certificate is never overwritten
                // by a newly generated one.
                var oldComponentCertificate = await dbContext.ConnectCertificates.FirstOrDefaultAsync(x =>
                        (x.LinkedRootCertificateThumbprint == rootCertificateThumbprint ||
                         x.RootCertificateThumbprint == rootCertificateThumbprint) &&
                        !x.IsActive &&
                        x.Thumbprint != rootCertificateThumbprint &&
                        x.Component == newComponentCertificate.Component &&
                        x.ComponentConnectedTo == newComponentCertificate.ComponentConnectedTo &&
                        x.Protocol == newComponentCertificate.Protocol &&
                        x.CertificateType == newComponentCertificate.CertificateType &&
                        x.ComponentId == newComponentCertificate.ComponentId)
                    .ConfigureAwait(false);

                if (oldComponentCertificate is null)
                {
                    dbContext.ConnectCertificates.Add(newComponentCertificate);
                }
                else
                {
                    // Only the Id is copied onto the new object; the new object itself is never
                    // attached here, so the tracked old row is what gets saved with the new
                    // values.
                    newComponentCertificate.Id = oldComponentCertificate.Id;
                    // The reused row restarts the rollout cycle: not deployed, not ready, not
                    // active and with no failure flag, exactly as a freshly added row would be.
                    oldComponentCertificate.IsDeployed = false;
                    oldComponentCertificate.ReadyToSwitch = false;
                    oldComponentCertificate.IsActive = false;
                    oldComponentCertificate.Thumbprint = newComponentCertificate.Thumbprint;
                    oldComponentCertificate.ExpiryDate = newComponentCertificate.ExpiryDate;
                    oldComponentCertificate.Password = newComponentCertificate.Password;
                    oldComponentCertificate.UploadedTimeStamp = newComponentCertificate.UploadedTimeStamp;
                    oldComponentCertificate.CertificateActionFailed = false;
                    oldComponentCertificate.Content = newComponentCertificate.Content;
                    oldComponentCertificate.ComponentId = newComponentCertificate.ComponentId;
                    oldComponentCertificate.RootCertificateThumbprint = newComponentCertificate.RootCertificateThumbprint;
                    oldComponentCertificate.LinkedRootCertificateThumbprint = newComponentCertificate.LinkedRootCertificateThumbprint;
                    oldComponentCertificate.IsFromTrustStore = newComponentCertificate.IsFromTrustStore;
                    oldComponentCertificate.KeyLengthBits = newComponentCertificate.KeyLengthBits;
                    oldComponentCertificate.KeyAlgorithm = newComponentCertificate.KeyAlgorithm;
                }
            }

            // One save covers every add and overwrite in the loop; a failure here persists none of
            // them.
            await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Get component certificates for the corresponding root certificate from the store
        /// </summary>
        /// <param name="dbContext">DB Context for database call</param>
        /// <param name="thumbprint">Thumbprint of the root being queried</param>
        /// <param name="deploymentStatus">Deployment status shows if the certificate has been sent to the component</param>
        /// <returns>A list containing all the component certificates for the given thumbprint</returns>
        public async Task<List<ConnectCertificate>> GetAllComponentCertificatesFromRootCertificateAsync(
            ApplicationDbContext dbContext,
            string thumbprint,
            bool deploymentStatus)
        {
            return await dbContext.ConnectCertificates
                .Where(x => x.RootCertificateThumbprint == thumbprint && x.IsDeployed == deploymentStatus || x.Thumbprint == thumbprint)
                .ToListAsync()
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Retrieves an instance of the active root certificate.
        /// </summary>
        /// <param name="dbContext">DbContext to make database queries</param>
        /// <returns><see cref="ConnectCertificate"/> representing the active root certificate.</returns>
        public ConnectCertificate GetActiveRootCertificate(ApplicationDbContext dbContext)
        {
            // Throws InvalidOperationException when no active root exists; callers that need a
            // fallback must catch it.
            return dbContext.ConnectCertificates.First(x =>
                x.CertificateType == CertificateType.root.ToString() && x.IsActive == true);
        }

        /// <summary>
        /// Returns the public part of the root certificate in PEM format
        /// </summary>
        /// <param name="context">Database context being used for accessing database</param>
        /// <returns>string</returns>
        public string GetPublicPortionOfConnectRootCertificate(ApplicationDbContext context)
        {
            // Any failure, including no active root or a failed decryption, is logged and turned
            // into an empty string.
            try
            {
                var rootCertificate = GetActiveRootCertificate(context);
                var certAndPasswordFromDbObject = ExtractCertificateAndPasswordFromDbObject(rootCertificate);

                // ExportCert(false) is given false so only the public part is exported, never the
                // private key.
                return PemHelper.ExportCert(new X509Certificate2(certAndPasswordFromDbObject.certificateFile, certAndPasswordFromDbObject.certificatePassword),
                    false).certificate;
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to get active connect root certificate as PEM format");
            }

            return "";
        }

        /// <summary>
        /// Takes a connect certificate object and extracts back the certificate bytes and the decrypted password
        /// </summary>
        /// <param name="connectCertificate">ConnectCertificate</param>
        /// <returns>Tuple containing the certificate bytes and the decrypted password in plain text</returns>
        public (byte[] certificateFile, string certificatePassword) ExtractCertificateAndPasswordFromDbObject(
            ConnectCertificate connectCertificate)
        {
            Log.Debug(
              "Certificate extraction for bytes and password done for certificate with thumbprint {ConnectCertificateThumbprint}" +
               " and component {ConnectCertificateComponent} and protocol {ConnectCertificateProtocol} and certificate type" +
               " {ConnectCertificateCertificateType}",
               connectCertificate.Thumbprint,
               connectCertificate.Component,
               connectCertificate.Protocol,
               connectCertificate.CertificateType);
            var certificateData = connectCertificate.Content;

            Log.Information("Decrypting certificate data and password for component {ConnectCertificateComponent}",
                connectCertificate.Component);
            var certDataWasDecrypted = EncryptionService.TryDecrypt(certificateData, out byte[]? decryptedData);
            var passwordWasDecrypted = EncryptionService.TryDecrypt(connectCertificate.Password, out string? password);

            // Both the content and the password must decrypt; if either fails, neither value is
            // returned.
            if (!certDataWasDecrypted || !passwordWasDecrypted)
            {
                Log.Error(
                    "Could not decrypt certificate or password." +
                    "Certificate decryption status {IsCertificateDecrypted}. Password decryption status {IsPasswordDecrypted}",
                    certDataWasDecrypted,
                    passwordWasDecrypted);
                return (null,null);
            }

            Log.Information("Successfully decrypted certificate data and password for component {ConnectCertificateComponent}",
                connectCertificate.Component);
            return (decryptedData, password);
        }

        /// <summary>
        /// Updates per component certificate in the database with deployment status
        /// </summary>
        /// <param name="dbContext">Db Context for database call</param>
        /// <param name="thumbprint">Thumbprint of the root certificate</param>
        /// <param name="componentType">ComponentType optional, null for http scenario</param>
        /// <param name="deploymentStatus">Deployment status</param>
        /// <param name="readyToSwitchStatus">If the certificate is ready to be switched to new certificate</param>
        /// <param name="linkedRootCertificateThumbprint">Thumbprint of the linked web socket root certificate</param>
        public async Task UpdateCertificateDeploymentActionResponse(
            ApplicationDbContext dbContext,
            string thumbprint,
            ComponentType? componentType,
            bool deploymentStatus,
            bool readyToSwitchStatus,
            string? linkedRootCertificateThumbprint = null)
        {
            Log.Debug("Deployment status updated for certificate with thumbprint {Thumbprint} and deploymentStatus {DeploymentStatus}",
                thumbprint,
                deploymentStatus);

            // Only inactive rows are updated, so a deployment response for an already active
            // certificate is ignored.
            var certificateObject = await dbContext.ConnectCertificates
                .Where(x => x.Thumbprint == thumbprint && !x.IsActive)
                .ConditionalWhere(linkedRootCertificateThumbprint != null, x =>
                    x.LinkedRootCertificateThumbprint == linkedRootCertificateThumbprint)
                .ConditionalWhere(componentType.HasValue, x => x.Component == componentType.ToString())
                .FirstOrDefaultAsync();

            if (certificateObject is not null)
            {
                // For Http only one inactive candidate per component and type may be ready to
                // switch, so earlier candidates are cleared before this one is marked.
                if (certificateObject.Protocol == Dratavo.Connect.Common.Certificate.Protocol.Http.ToString())
                {
                    foreach (var ciCertificate in await dbContext.ConnectCertificates
                                 .Where(x => x.Component == certificateObject.Component
                                             && x.CertificateType == certificateObject.CertificateType
                                             && x.Protocol == Dratavo.Connect.Common.Certificate.Protocol.Http.ToString()
                                             && x.ReadyToSwitch
                                             && !x.IsActive)
                                 .ToListAsync())
                    {
                        ciCertificate.ReadyToSwitch = false;
                    }
                }

                certificateObject.IsDeployed = deploymentStatus;
                // Http certificates become ready to switch whenever deployment succeeded,
                // regardless of readyToSwitchStatus; other protocols need both flags.
                certificateObject.ReadyToSwitch = deploymentStatus
                                                  && (readyToSwitchStatus
                                                      || certificateObject.Protocol == Dratavo.Connect.Common.Certificate.Protocol.Http.ToString());
                // A failed deployment is recorded as both not deployed and failed, and can never
                // be left ready to switch.
                certificateObject.CertificateActionFailed = !deploymentStatus;
            }

            // Saves even when no matching row was found; that save then has nothing to write.
            await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Fetch the status of component certificates from a given root certificate.
        /// </summary>
        /// <param name="context">Database context from where the info needs to be fetched</param>
        /// <param name="rootCertificateThumbprint">Thumbprint of the root certificate</param>
        /// <param name="isActive">Active status of the root certificate</param>
        /// <returns>IQueryable ConnectCertificate list</returns>
        public IEnumerable<ConnectCertificate> FetchComponentCertificatesStatusFromRoot(ApplicationDbContext context, string rootCertificateThumbprint, bool? isActive)
        {
            return context.ConnectCertificates
                .ConditionalWhere(isActive.HasValue, x => x.IsActive == isActive)
                .Where(x => x.Thumbprint != rootCertificateThumbprint &&
                            (x.RootCertificateThumbprint == rootCertificateThumbprint ||
                                x.LinkedRootCertificateThumbprint == rootCertificateThumbprint));
        }

        /// <summary>
        /// Fetch the component certificates to be activated from a given root certificate.
        /// </summary>
        /// <param name="dbContext">Database context from where the info needs to be fetched</param>
        /// <param name="thumbprint">Thumbprint of the root certificate</param>
        /// <returns>SystemCertificate List</returns>
        public async Task<List<ConnectCertificate>> GetCertificatesForActivationFromRootAsync(ApplicationDbContext dbContext, string thumbprint)
        {
            return await dbContext.ConnectCertificates
                .Where(x => x.IsDeployed && !x.IsActive && x.ReadyToSwitch && (x.RootCertificateThumbprint == thumbprint || x.LinkedRootCertificateThumbprint == thumbprint)
                    || x.Thumbprint == thumbprint).ToListAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Validates whether all the component certificates of the given root certificate are not deployed
        /// </summary>
        /// <param name="context">Database context from where the info needs to be fetched</param>
        /// <param name="rootCertificateThumbprint">Thumbprint of the root </param>
        /// <returns><see cref="bool" /> represents whether all the component certificates are not deployed</returns>
        public async Task<bool> ValidateComponentCertificatesNotDeployed(ApplicationDbContext context, string rootCertificateThumbprint)
        {
            var rootType = CertificateType.root.ToString();
            // Despite the name, this is true when at least one non-root certificate of the root is
            // still not deployed.
            return (await context.ConnectCertificates
                .Where(x => x.RootCertificateThumbprint == rootCertificateThumbprint && x.CertificateType != rootType && !x.IsDeployed)
                .ToListAsync()
                .ConfigureAwait(false)).Any();
        }

        /// <summary>
        /// Updates per component certificate in the database with activation status
        /// </summary>
        /// <param name="dbContext">Data Base Context with access to database connect certificates set</param>
        /// <param name="thumbprint">Thumbprint of the certificate</param>
        /// <param name="componentType">ComponentType optional, null for http scenario</param>
        /// <param name="readyToSwitchStatus">Ready to switch status</param>
        /// <param name="actionFailedStatus">Indicates whether the corresponding certificate action failed or not</param>
        /// <param name="linkedRootCertificateThumbprint">Thumbprint of the linked web socket root certificate</param>
        public async Task UpdateCertificateActivationActionResponse(
            ApplicationDbContext dbContext,
            string thumbprint,
            ComponentType? componentType, bool readyToSwitchStatus, bool actionFailedStatus,
            string? linkedRootCertificateThumbprint = null)
        {
            // Unlike the deployment update, this matches active rows too; if none matches, nothing
            // is saved.
            var certificateObject = await dbContext.ConnectCertificates
                .Where(x => x.Thumbprint == thumbprint)
                .ConditionalWhere(componentType.HasValue, x => x.Component == componentType.ToString())
                .ConditionalWhere(linkedRootCertificateThumbprint != null, x =>
                    x.LinkedRootCertificateThumbprint == linkedRootCertificateThumbprint)
                .FirstOrDefaultAsync().ConfigureAwait(false);

            if (certificateObject is null)
            {
                return;
            }

            certificateObject.ReadyToSwitch = readyToSwitchStatus;
            certificateObject.CertificateActionFailed = actionFailedStatus;
            await dbContext.SaveChangesAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Updates the component certificate isActive status on successful activation.
        /// </summary>
        /// <param name="dbContext">db context for the database updation</param>
        /// <param name="component">the corresponding component type</param>
        /// <param name="certificateType">The certificate type: ApplicationHost or ApplicationDestination</param>
        /// <param name="certificateThumbprint">Thumbprint of the corresponding root</param>
        /// <param name="linkedRootCertificateThumbprint">Thumbprint of the linked web socket root certificate</param>
        public async Task UpdateComponentCertificateOnActivationSuccessAsync(ApplicationDbContext dbContext,
            ComponentType component, string certificateType, string certificateThumbprint, string? linkedRootCertificateThumbprint = null)
        {
            var newCertificate = await dbContext.ConnectCertificates
                .ConditionalWhere(linkedRootCertificateThumbprint != null,
                    x => x.LinkedRootCertificateThumbprint == linkedRootCertificateThumbprint)
                .Where(x => x.Thumbprint == certificateThumbprint
                            && x.Component == component.ToString() && !x.IsActive).FirstOrDefaultAsync();

            // Only an inactive Http certificate can be switched by this method; anything else,
            // including no match, throws ArgumentException before any change is made.
            if (newCertificate == null ||
                newCertificate.Protocol != Dratavo.Connect.Common.Certificate.Protocol.Http.ToString())
            {
                throw new ArgumentException($"Can't switch to {component} certificate with thumbprint = {certificateThumbprint}");
            }

            // Every active Http certificate of this component and type is turned off first, so at
            // most the new one remains active after the save.
            foreach (var componentCertificate in await dbContext.ConnectCertificates
                         .Where(x => x.Component == component.ToString() &&
                                     x.CertificateType == certificateType.ToString() &&
                                     x.Protocol == DratavoProtocol.Http.ToString() &&
                                     x.IsActive)
                         .ToListAsync())
            {
                componentCertificate.IsActive = false;
                componentCertificate.ReadyToSwitch = false;
            }

            // Deactivation and activation are saved together in one call, so the component never
            // has zero or two active Http certificates persisted on success.
            newCertificate.IsActive = true;
            await dbContext.SaveChangesAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Activates the certificates of ManagementServer part
        /// </summary>
        /// <param name="dbContext">DbContext to make database queries</param>
        /// <param name="rootCertificateThumbprint">Thumbprint of the remote registration root certificate</param>
        /// <param name="wsCertificateThumbprint">Thumbprint of the remote registration web socket certificate</param>
        /// <param name="jwtTokenThumbprint">Thumbprint of the remote registration JWT token</param>
        public async Task ActivateMsNonClusterCertificates(ApplicationDbContext dbContext, string rootCertificateThumbprint,
            string wsCertificateThumbprint, string jwtTokenThumbprint)
        {
            // The current root, WebSocket and token certificates are all deactivated before the
            // new ones are looked up; if a new thumbprint has no row, that slot is left with no
            // active certificate.
            var existingActiveSystemRoot =
                await this.GetActiveSystemRootAsync(dbContext);

            var existingActiveWebSocketCertificate = dbContext.ConnectCertificates.FirstOrDefault(x =>
                x.IsActive && x.Component == ComponentType.ManagementServer.ToString() &&
                x.Protocol == DratavoProtocol.Websocket.ToString());

            var existingActiveJwtCertificate = dbContext.ConnectCertificates.FirstOrDefault(x =>
                x.IsActive && x.Component == ComponentType.ManagementServer.ToString() &&
                x.Protocol == DratavoProtocol.MsApiToken.ToString());

            foreach (var certificate in new[]
                     {
                         existingActiveSystemRoot, existingActiveWebSocketCertificate, existingActiveJwtCertificate
                     })
            {
                if (certificate is not null)
                {
                    certificate.IsActive = false;
                    certificate.ReadyToSwitch = false;
                }
            }

            var newWsCertificate =
                await dbContext.ConnectCertificates.FirstOrDefaultAsync(x => x.Thumbprint == wsCertificateThumbprint);

            if (newWsCertificate is not null)
            {
                newWsCertificate.IsActive = true;
                newWsCertificate.ReadyToSwitch = false;

                if (existingActiveWebSocketCertificate is not null)
                {
                    // The old certificate's inactive sibling from its own root is deleted only
                    // when the new certificate comes from a different root, so the previous
                    // generation is removed once replaced.
                    this.DeleteSiblingsOfExistingInActiveCertificate(dbContext, existingActiveWebSocketCertificate,
                        newWsCertificate);
                }
            }

            var newJwtCertificate =
                await dbContext.ConnectCertificates.FirstOrDefaultAsync(x => x.Thumbprint == jwtTokenThumbprint);

            if (newJwtCertificate is not null)
            {
                newJwtCertificate.IsActive = true;
                newJwtCertificate.ReadyToSwitch = false;

                if (existingActiveJwtCertificate is not null)
                {
                    this.DeleteSiblingsOfExistingInActiveCertificate(dbContext, existingActiveJwtCertificate,
                        newJwtCertificate);
                }
            }

            // The root is matched on type, TLS protocol and ManagementServer component too, so a
            // thumbprint that names some other certificate never becomes the active root.
            var rootCertificate =
                await dbContext.ConnectCertificates.FirstOrDefaultAsync(x =>
                    x.Thumbprint == rootCertificateThumbprint && x.CertificateType == CertificateType.root.ToString() && x.Protocol == DratavoProtocol.Ssl.ToString() && x.Component == ComponentType.ManagementServer.ToString());

            if (rootCertificate is not null)
            {
                rootCertificate.IsActive = true;
                rootCertificate.ReadyToSwitch = false;
            }

            // All deactivations, activations and sibling deletions are written in a single save.
            await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Update the isActive status of applied certificates.
        /// </summary>
        /// <param name="context">Data Base Context with access to database connect certificates set</param>
        /// <param name="thumbprintList">List of the active certificates' thumbprints</param>
        /// <param name="activationStatus">Activation status</param>
        public async Task<List<ConnectCertificate>> UpdateIsActiveForAllConnectedCertificates(ApplicationDbContext context, List<(string thumbprint, ComponentType? componentType)> thumbprintList, bool activationStatus)
        {
            Log.Information("Updating isActive status for certificates to {ActivationStatus}", activationStatus);

            var updatedCertificates = new List<ConnectCertificate>();

            // Each entry may name a component; without one, the first row with that thumbprint is
            // used.
            foreach (var (thumbprint, componentType) in thumbprintList)
            {
                var wsCertificate = await context.ConnectCertificates
                     .ConditionalWhere(componentType.HasValue, x => x.Component == componentType.ToString())
                     .Where(x => x.Thumbprint == thumbprint)
                     .FirstOrDefaultAsync();

                if (wsCertificate is not null)
                {
                    // The active sibling is read before this certificate's IsActive is changed, so
                    // it can be the same row; the thumbprint check below excludes that case.
                    var activeSiblingCertificate = await context.ConnectCertificates
                        .Where(x => x.Component == wsCertificate.Component
                                    && x.IsActive
                                    && x.Protocol == wsCertificate.Protocol
                                    && x.CertificateType == wsCertificate.CertificateType
                                    && x.ComponentConnectedTo == wsCertificate.ComponentConnectedTo
                                    && x.ComponentId == wsCertificate.ComponentId)
                        .FirstOrDefaultAsync().ConfigureAwait(false);

                    Log.Information(
                        "Certificate to be activated thumbprint {Thumbprint} and root thumbprint {RootCertificateThumbprint}" +
                        " and component {Component} and protocol {Protocol} and componentConnectedTo {ComponentConnectedTo}" +
                        " and componentId {ComponentId}",
                        wsCertificate.Thumbprint,
                        wsCertificate.RootCertificateThumbprint,
                        wsCertificate.Component,
                        wsCertificate.Protocol,
                        wsCertificate.ComponentConnectedTo,
                        wsCertificate.ComponentId);

                    wsCertificate.IsActive = activationStatus;
                    if (activationStatus)
                    {
                        wsCertificate.ReadyToSwitch = false;
                    }

                    updatedCertificates.Add(wsCertificate);

                    if (activeSiblingCertificate is not null && activeSiblingCertificate.Thumbprint != wsCertificate.Thumbprint)
                    {
                        Log.Information(
                        "Certificate to be deactivated thumbprint {Thumbprint} and root thumbprint {RootCertificateThumbprint}" +
                        " and component {Component} and protocol {Protocol} and componentConnectedTo {ComponentConnectedTo}" +
                        " and componentId {ComponentId}",
                        activeSiblingCertificate.Thumbprint,
                        activeSiblingCertificate.RootCertificateThumbprint,
                        activeSiblingCertificate.Component,
                        activeSiblingCertificate.Protocol,
                        activeSiblingCertificate.ComponentConnectedTo,
                        wsCertificate.ComponentId);

                        // Sibling deletion runs before this row's flags change; it compares roots
                        // only, so the order does not alter which row is removed.
                        this.DeleteSiblingsOfExistingInActiveCertificate(context, activeSiblingCertificate, wsCertificate);
                        // The sibling gets the opposite of the requested status: activating one
                        // turns the other off, deactivating one turns the other back on.
                        activeSiblingCertificate.IsActive = !activationStatus;
                        activeSiblingCertificate.ReadyToSwitch = false;
                    }
                }
            }

            // Nothing is persisted until every entry in the list has been processed; a thumbprint
            // with no row is skipped silently.
            await context.SaveChangesAsync().ConfigureAwait(false);

            return updatedCertificates;
        }

        /// <summary>
        /// Fetch the component certificates to be activated from a given root certificate.
        /// </summary>
        /// <param name="dbContext">Database context from where the info needs to be fetched</param>
        /// <param name="protocolName">protocol name of the certificate</param>
        /// <param name="rootCertificateThumbprint">Root certificate thumbprint</param>
        /// <returns>An instance of IQueryable of ConnectCertificates</returns>
        public IEnumerable<ConnectCertificate> GetReadyToSwitchCertificateByProtocol(ApplicationDbContext dbContext, string protocolName, string rootCertificateThumbprint)
        {
            return dbContext.ConnectCertificates
               .Where(x => x.RootCertificateThumbprint == rootCertificateThumbprint &&
               x.Protocol == protocolName && x.ReadyToSwitch && !x.IsActive);
        }

        /// <summary>
        /// Gets all the ready to switch certificate for a given protocol and component
        /// </summary>
        /// <param name="dbContext">The db to interact with the database</param>
        /// <param name="protocolName">Protocol for which the certificate is targeted for</param>
        /// <param name="rootCertificateThumbprint">Root certificate thumbprint</param>
        /// <param name="components">Collection of components which the certificates are targeted for</param>
        /// <returns>An <see cref="IEnumerable{ConnectCertificate}"/> object</returns>
        public async Task<IEnumerable<ConnectCertificate>> GetAllReadyToSwitchCertificateByProtocolAndComponentAsync(
            ApplicationDbContext dbContext,
            string protocolName,
            string rootCertificateThumbprint,
            string[] components)
        {
            return await dbContext.ConnectCertificates
               .Where(x => x.RootCertificateThumbprint == rootCertificateThumbprint
                           && x.Protocol == protocolName
                           && x.ReadyToSwitch
                           && components.AsEnumerable().Contains(x.Component))
               .ToListAsync()
               .ConfigureAwait(false);
        }

        /// <summary>
        /// Check if exists any websocket certificate which hasn't to be switch
        /// </summary>
        /// <param name="dbContext">DbContext to make database queries</param>
        /// <param name="rootCertificateThumbprint">Thumprint of the root certificate</param>
        /// <returns>Boolean whether exists or not</returns>
        public bool IfExistsWebSocketCertificatesNotReadyToSwitch(ApplicationDbContext dbContext, string rootCertificateThumbprint)
        {
            // True if any WebSocket certificate of the root, active or not, is still not ready to
            // switch.
            return dbContext.ConnectCertificates.Where(x => x.RootCertificateThumbprint == rootCertificateThumbprint &&
                x.Protocol == DratavoProtocol.Websocket.ToString() && !x.ReadyToSwitch).Any();
        }

        /// <summary>
        /// Deletes Certificate from database where certificate belongs to List <thumbprints></thumbprints>
        /// </summary>
        /// <param name="dbContext">Database context from where the info needs to be fetched</param>
        /// <param name="thumbprints">List of thumbprints to delete the certificates</param>
        public async Task DeleteCertificateWithThumbprintsAsync(ApplicationDbContext dbContext, IEnumerable<string> thumbprints)
        {
            // An empty list deletes nothing; rows are removed on the following save.
            dbContext.DeleteWhere<ConnectCertificate>(x => thumbprints.Contains(x.Thumbprint));

            await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Deletes all the component certificates from the provided root certificate thumbprints 
        /// </summary>
        /// <param name="dbContext">Database context from where the info needs to be fetched</param>
        /// <param name="rootCertificateThumbprints">Thumbprints of the root certificate</param>
        public async Task DeleteAllComponentCertificatesFromRootThumbprintsAsync(ApplicationDbContext dbContext, IEnumerable<string> rootCertificateThumbprints)
        {
            // Root rows are kept; a certificate is removed if it was issued by or linked to any
            // listed root.
            dbContext.DeleteWhere<ConnectCertificate>(x =>
                x.CertificateType != CertificateType.root.ToString() &&
                rootCertificateThumbprints.Any(rootCertificateThumbprint => x.RootCertificateThumbprint == rootCertificateThumbprint || x.LinkedRootCertificateThumbprint == rootCertificateThumbprint));

            await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Validates whether there is a complementary Active-Inactive set of certificates
        /// </summary>
        /// <param name="dbContext">Database context from where the info needs to be fetched</param>
        /// <param name="rootCertificateThumbprint">Thumbprint of the root certificate</param>
        /// <returns><see cref="bool" /> whether there is a complementary set of certificates</returns>
        public bool CheckActiveInactiveSetExists(ApplicationDbContext dbContext, string rootCertificateThumbprint)
        {
            // True when some component, peer, protocol and type group under this root has exactly
            // two rows, the expected active and inactive pair; groups of one or three do not
            // count.
            var result = dbContext.ConnectCertificates
               .Where(x => x.RootCertificateThumbprint == rootCertificateThumbprint && x.Thumbprint != rootCertificateThumbprint)
               .GroupBy(c => new
               {
                   c.Component,
                   c.ComponentConnectedTo,
                   c.Protocol,
                   c.CertificateType
               })
               .Where(grp => grp.Count() == 2)
               .Any();
            return result;
        }

        /// <summary>
        /// Logger tagged with this class so its entries can be filtered by source.
        /// </summary>
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType!);

        private void DeleteSiblingsOfExistingInActiveCertificate(ApplicationDbContext dbContext, ConnectCertificate existingActiveCertificate, ConnectCertificate toBeUpdatedActiveCertificate)
        {
            // Certificates under the same root are the current generation, so nothing is deleted
            // for them.
            if (existingActiveCertificate.RootCertificateThumbprint == toBeUpdatedActiveCertificate.RootCertificateThumbprint)
            {
                return;
            }

            // Matches any other row of the old certificate's root with the same component, peer,
            // protocol and component id, active or not; only the first match is removed.
            var existingInactiveSibling = dbContext.ConnectCertificates.FirstOrDefault(
                x => x.Thumbprint != existingActiveCertificate.Thumbprint
                     && x.Component == existingActiveCertificate.Component
                     && x.ComponentConnectedTo == existingActiveCertificate.ComponentConnectedTo
                     && x.Protocol == existingActiveCertificate.Protocol
                     && x.RootCertificateThumbprint == existingActiveCertificate.RootCertificateThumbprint
                     && x.ComponentId == existingActiveCertificate.ComponentId);

            if (existingInactiveSibling is not null)
            {
                Log.Information("Deleting existing inactive certificates with thumbprint {Thumbprint} and label {Label}",
                    existingInactiveSibling.Thumbprint, existingInactiveSibling.Label);
                dbContext.ConnectCertificates.Remove(existingInactiveSibling);
            }
        }

        /// <summary>
        /// Gets the system root certificate (AppServices) active
        /// </summary>
        /// <param name="dbContext">DB Context for database call</param>
        /// <returns>connectCertificate</returns>
        public async Task<ConnectCertificate?> GetActiveSystemRootAsync(ApplicationDbContext dbContext)
        {
            return await dbContext.ConnectCertificates
                        .FirstOrDefaultAsync(x => x.CertificateType == CertificateType.root.ToString()
                            && x.IsActive && x.Protocol == Dratavo.Connect.Common.Certificate.Protocol.Ssl.ToString()
                            && x.Component == ComponentType.ManagementServer.ToString())
                        .ConfigureAwait(false);
        }

        /// <summary>
		/// Gets the HTTP certificate active
		/// </summary>
		/// <param name="dbContext">DB Context for database call</param>
		/// <returns>connectCertificate</returns>
		public async Task<ConnectCertificate?> FetchActiveHttpsCertificateAsync(ApplicationDbContext dbContext)
        {
            return await dbContext.ConnectCertificates
                .FirstOrDefaultAsync(x => x.CertificateType == CertificateType.server.ToString() && x.Component == ComponentType.ManagementServer.ToString() && x.Protocol == Dratavo.Connect.Common.Certificate.Protocol.Http.ToString() && x.IsActive)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the active certificate for a given rootCertificate, Component and certificateType
        /// </summary>
        /// <param name="dbContext">DB Context for database call</param>
        /// <param name="rootCertificateThumbprint">Thumbprint of the root certificate</param>
        /// <param name="component">Component corresponding to the certificate</param>
        /// <param name="type">Certificate type</param>
        /// <param name="protocol">Protocol  for which certificate is targeted for</param>
        /// <param name="componentId">Id of the component for which certificate belongs to</param>
        /// <returns>Active certificate belonging to the given parameters</returns>
        public async Task<ConnectCertificate?> FetchActiveCertificateAsync(
            ApplicationDbContext dbContext,
            string rootCertificateThumbprint,
            ComponentType component,
            CertificateType type,
            Dratavo.Connect.Common.Certificate.Protocol protocol,
            string? componentId = null)
        {
            // componentId defaults to null, which matches only rows whose ComponentId is null.
            return await dbContext.ConnectCertificates.FirstOrDefaultAsync(c =>
                c.RootCertificateThumbprint == rootCertificateThumbprint && c.IsActive &&
                c.Component == component.ToString() && c.CertificateType == type.ToString() &&
                c.Protocol == protocol.ToString() && c.ComponentId == componentId).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the active certificate for a given Component and certificateType
        /// </summary>
        /// <param name="dbContext">DB Context for database call</param>
        /// <param name="type">Certificate type</param>
        /// <param name="protocol">Protocol  for which certificate is targeted for</param>
        /// <param name="componentId">ID of the component</param>
        /// <returns>Active certificate</returns>
        public async Task<ConnectCertificate?> FetchActiveCertificateAsync(
            ApplicationDbContext dbContext,
            CertificateType type,
            Dratavo.Connect.Common.Certificate.Protocol protocol,
            string? componentId = null)
        {
            var query = dbContext.ConnectCertificates.Where(c =>
                c.IsActive && c.CertificateType == type.ToString() &&
                c.Protocol == protocol.ToString());

            // A null or empty component id applies no filter, so the first active match of any
            // component is returned; the overload above instead requires an exact id match, null
            // included.
            if (!string.IsNullOrEmpty(componentId))
            {
                query = query.Where(c => c.ComponentId == componentId);
            }

            return await query.FirstOrDefaultAsync().ConfigureAwait(false);
        }
    }
}

using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Rules.Engine2;
using Dratavo.Connect.ManagementServer.Services.Database.Licensing;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.RalroFen.Licensing;
using Dratavo.Connect.RalroFen.Location;
using System;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.Licensing
{
    /// <summary>
    /// License service
    /// </summary>
    internal class LicenseService : ILicenseService
    {
        public LicenseService(IDratavoActivationServiceClient dratavoActivationServiceClient,
            IDratavoLocationServiceClient dratavoLocationServiceClient,
            ILicenseDatabaseService licenseDatabaseService,
            ISettingsService settingsService,
            ICacheManager cacheManager,
            RuleEngine ruleEngine,
            IIdentityService identityService)
        {
            DratavoActivationServiceClient = dratavoActivationServiceClient;
            DratavoLocationServiceClient = dratavoLocationServiceClient;
            LicenseDatabaseService = licenseDatabaseService;
            SettingsService = settingsService;
            CacheManager = cacheManager;
            RuleEngine = ruleEngine;
            IdentityService = identityService;
        }

        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// DRATAVO Connect product version
        /// </summary>
        private const int DratavoConnectProductVersion = 14;

        /// <summary>
        /// Gets the DRATAVO activation service client.
        /// </summary>
        /// <value>
        /// The DRATAVO activation service client.
        /// </value>
        private IDratavoActivationServiceClient DratavoActivationServiceClient { get; }

        /// <summary>
        /// Gets the DRATAVO location service client.
        /// </summary>
        /// <value>
        /// The DRATAVO location service client.
        /// </value>
        private IDratavoLocationServiceClient DratavoLocationServiceClient { get; }

        /// <summary>
        /// Gets the settings service.
        /// </summary>
        /// <value>
        /// The settings service.
        /// </value>
        private ISettingsService SettingsService { get; }

        /// <summary>
        /// Gets the license database service.
        /// </summary>
        /// <value>
        /// The license database service.
        /// </value>
        private ILicenseDatabaseService LicenseDatabaseService { get; }

        /// <summary>
        /// Gets the cache manager.
        /// </summary>
        /// <value>
        /// The cache manager.
        /// </value>
        private ICacheManager CacheManager { get; }

        /// <summary>
        /// Gets the rule engine.
        /// </summary>
        /// <value>
        /// The rule engine.
        /// </value>
        private RuleEngine RuleEngine { get; }

        /// <summary>
        /// Gets the identity service.
        /// </summary>
        private IIdentityService IdentityService { get; }

        /// <inheritdoc />
        public async Task<LicenseView> RegisterLicenseAsync(ApplicationDbContext applicationDbContext,
            string registrationCode)
        {
            var productInformation = LicenseDatabaseService.GetProductInformation(applicationDbContext);

            var registeredLicenseInformation =
                await RegisterLicenseAsync(
                    registrationCode,
                    productInformation.InstallationId,
                    productInformation.ProductVersion);

            // The expiry and product checks run after the remote registration call. A rejected
            // code has therefore already been sent to the activation service, but nothing is
            // stored locally.
            if (CalculateIsExpired(registeredLicenseInformation.ServiceExpDate))
            {
                Log.Error("Trying to register an expired license");

                throw new InvalidArgumentException(ErrorCode.LicenseExpired, nameof(registrationCode));
            }

            // ProductId is compared with the constant 14. A license issued for any other product
            // id is rejected.
            if (registeredLicenseInformation.ProductId != DratavoConnectProductVersion)
            {
                Log.Error("License being registered is for different product ({LicenseInformationProductId})", registeredLicenseInformation.ProductId);

                throw new InvalidArgumentException(ErrorCode.InvalidLicense, nameof(LicenseInformation.ProductId));
            }

            var license = LicenseDatabaseService.GetLicenseByRegistrationCode(applicationDbContext, registrationCode);

            // A known registration code reuses the stored row as it is. The fresh data from the
            // activation service is not written to it here.
            if (license is null)
            {
                license = LicenseDatabaseService.CreateLicense(applicationDbContext,
                    registrationCode,
                    GetLicenseType(registeredLicenseInformation),
                    LicenseStatus.Ok,
                    registeredLicenseInformation.ActivationId,
                    registeredLicenseInformation.DeliveryDate,
                    registeredLicenseInformation.ServiceExpDate,
                    DateTimeOffset.UtcNow,
                    true,
                    registeredLicenseInformation.DeviceLicenses,
                    registeredLicenseInformation.ServiceExpDate,
                    registeredLicenseInformation.UniqueId,
                    registeredLicenseInformation.SFAssetReferenceId
                );
            }

            // EnableLicense leaves this as the only enabled license. This also runs when the
            // registration code was already stored, so re-registering a known code switches back
            // to that license.
            LicenseDatabaseService.EnableLicense(applicationDbContext, license.Id); // Will disable the current one

            var approvedDeviceCount = CacheManager.GetCacheManagerDevice().GetApprovedAndNotDeletedDevicesCount();

            SettingsService.UpdateLicenseNotificationConfig(applicationDbContext, license);

            await IdentityService.SetSalesForceAssetIdExtensionAsync(applicationDbContext, registeredLicenseInformation.SFAssetReferenceId);

            // The rule engine is started only after the license has been enabled and the
            // notification settings updated.
            RuleEngine.EnableRuleEngine();

            return new LicenseView(license, approvedDeviceCount);
        }

        /// <summary>
        /// Calculate if license is expired based on expiration date
        /// </summary>
        /// <param name="expirationDate">The expiration date to check.</param>
        /// <returns>True if the expiration date is before the current UTC date. False otherwise</returns>
        private static bool CalculateIsExpired(DateTime expirationDate)
        {
            // An expiry equal to the current time already counts as expired. The comparison uses
            // DateTime.UtcNow and the date's ticks as they are, without converting the date's
            // Kind. Example: an expiry of exactly UtcNow returns true.
            return expirationDate.CompareTo(DateTime.UtcNow) <= 0;
        }

        /// <summary>
        /// Calculate if license is expired based on expiration date
        /// </summary>
        /// <returns>True if license is expired. False otherwise</returns>
        private static bool CalculateIsExpired(License license)
        {
            // A license with no end date is treated as expired. Such a license can never be
            // enabled through EnableLicenseById.
            if (license.EndDate is not null)
            {
                return license.EndDate.Value.CompareTo(DateTime.UtcNow) <= 0;
            }

            // The null end date is logged at Error level because the license is then shown as
            // expired rather than valid.
            Log.Error("License doesn't have an expiration date, assuming its expired");

            return true;
        }

        /// <summary>
        /// Enables the license by id.
        /// </summary>
        /// <param name="databaseContext">The manually created database context.</param>
        /// <param name="licenseId">The license identifier.</param>
        public void EnableLicenseById(ApplicationDbContext databaseContext, int licenseId)
        {
            var license = LicenseDatabaseService.GetLicenseById(databaseContext, licenseId);

            // The expiry check comes before the blocked check, so a license that is both expired
            // and blocked reports InvalidLicenceDataExpired.
            if (CalculateIsExpired(license))
            {
                Log.Warning("Trying to enable a license that is expired");
                throw new InvalidLicenseException(ErrorCode.LicenseExpired, licenseId.ToString(), "License expired");
            }

            if (license.Status is LicenseStatus.Blocked)
            {
                Log.Warning("Trying to enable a license that is blocked");
                throw new InvalidLicenseException(ErrorCode.LicenseBlocked, licenseId.ToString(), "License blocked");
            }

            // The license is enabled only after both checks pass. A failed check leaves the
            // currently enabled license untouched.
            LicenseDatabaseService.EnableLicense(databaseContext, licenseId);

            SettingsService.UpdateLicenseNotificationConfig(databaseContext, license);

            RuleEngine.EnableRuleEngine();
        }

        /// <summary>
        /// Gets all licenses.
        /// </summary>
        /// <param name="databaseContext">The manually created database context.</param>
        /// <param name="sortProperty">The sort property.</param>
        /// <param name="sortAsc">if set to <c>true</c> [sort asc].</param>
        /// <param name="skip">The skip.</param>
        /// <param name="take">The take.</param>
        /// <returns></returns>
        public PaginatedItems<LicenseView> GetLicenses(ApplicationDbContext databaseContext,
            string sortProperty,
            bool sortAsc,
            int skip,
            int take)
        {
            var licensePaginatedItems = LicenseDatabaseService.GetLicenses(databaseContext, sortProperty, sortAsc, skip, take);

            // The approved device count is read once and shared by every license on the page,
            // because it does not depend on the license.
            var approvedDeviceCount = CacheManager.GetCacheManagerDevice().GetApprovedAndNotDeletedDevicesCount();

            var licenses = licensePaginatedItems.Items.Select((license) =>
                new LicenseView(license, approvedDeviceCount)).ToList();

            return new PaginatedItems<LicenseView>
            {
                Items = licenses,
                TotalCount = licensePaginatedItems.TotalCount,
            };
        }

        /// <summary>
        /// Gets the enabled license.
        /// </summary>
        /// <param name="databaseContext">The manually created database context.</param>
        /// <returns></returns>
        public LicenseView GetEnabledLicense(ApplicationDbContext databaseContext)
        {
            var license = LicenseDatabaseService.GetEnabledLicenseInfo(databaseContext);

            if (license is null)
            {
                throw new EntityNotFoundException(ErrorCode.NoEnabledLicense);
            }

            var approvedDeviceCount = CacheManager.GetCacheManagerDevice().GetApprovedAndNotDeletedDevicesCount();

            return new LicenseView(license, approvedDeviceCount);
        }

        /// <summary>
        /// Deletes the license by id.
        /// </summary>
        /// <param name="databaseContext">The manually created database context.</param>
        /// <param name="id">The identifier.</param>
        public void DeleteLicenseById(ApplicationDbContext databaseContext, int id)
        {
            // The enabled flag is read before the delete. After DeleteById the row can no longer
            // be looked up to learn whether a replacement license must be enabled.
            var isEnabled = LicenseDatabaseService.GetLicenseById(databaseContext, id).Enabled;

            LicenseDatabaseService.DeleteById(databaseContext, id);

            if (isEnabled)
            {
                EnableMostRecentValidLicense(databaseContext);
            }
        }

        /// <summary>
        /// Sync the license
        /// </summary>
        /// <param name="databaseContext">The manually created database context.</param>
        /// <param name="id">The license identifier.</param>
        /// <returns>Create not found exception if license doesn't exist, otherwise does nothing.</returns>
        public async Task SyncLicenseByIdAsync(ApplicationDbContext databaseContext, int id)
        {
            var license = LicenseDatabaseService.GetLicenseById(databaseContext, id);

            var productInfo = LicenseDatabaseService.GetProductInformation(databaseContext);

            try
            {
                await ProcessLicenseSyncInformation(databaseContext, license, productInfo);
            }
            catch (LicenseBlockedException)
            {
                Log.Warning("License has been blocked by DRATAVO");

                license.Status = LicenseStatus.Blocked;

                LicenseDatabaseService.UpdateLicense(databaseContext, license);
            }
            catch (LicenseExpiredException)
            {
                Log.Warning("License has been expired");

                license.Status = LicenseStatus.Expired;

                LicenseDatabaseService.UpdateLicense(databaseContext, license);
            }
            finally
            {
                await IdentityService.SetSalesForceAssetIdExtensionAsync(databaseContext, license.SFAssetReferenceId);
            }
        }

        /// <summary>
        /// Update Expired License Status eagerly
        /// </summary>
        /// <param name="databaseContext">The manually created database context.</param>
        /// <param name="id">The license identifier.</param>
        /// <returns>Create not found exception if license doesn't exist, otherwise does nothing.</returns>
        public void UpdateLicenseStatusIfExpiredAsync(ApplicationDbContext databaseContext, int id)
        {
            var license = LicenseDatabaseService.GetLicenseById(databaseContext, id);

            // Only a move to Expired is written. A license that is not expired is not changed or
            // saved.
            if (CalculateIsExpired(license))
            {
                license.Status = LicenseStatus.Expired;

                LicenseDatabaseService.UpdateLicense(databaseContext, license);
            }
        }

        /// <summary>
        /// Processes the information received from the license sync call and determines what action needs to be taken.
        /// </summary>
        /// <param name="databaseContext">The manually created database context.</param>
        /// <param name="license">The license.</param>
        /// <param name="productInfo">The product information.</param>
        private async Task ProcessLicenseSyncInformation(ApplicationDbContext databaseContext, License license, ProductInformation productInfo)
        {
            var licenseInformation = await GetLicenseInformationAsync(license.Key, productInfo.InstallationId, productInfo.ProductVersion);

            // A null response is treated as a missing license. The resulting
            // InvalidLicenseException is not caught in SyncLicenseByIdAsync.
            if (licenseInformation is null)
            {
                throw new InvalidLicenseException(ErrorCode.NoEnabledLicense, license.Id.ToString(), "License does not exist");
            }

            SyncLicenseInformation(databaseContext, license, licenseInformation);
        }

        /// <summary>
        /// Synchronizes the license information.
        /// </summary>
        /// <param name="databaseContext">The manually created database context.</param>
        /// <param name="license">The license.</param>
        /// <param name="licenseInformation">The license information.</param>
        private void SyncLicenseInformation(ApplicationDbContext databaseContext, License license, LicenseInformation licenseInformation)
        {
            // The remote data always overwrites the local fields, and NextCheck is set to the
            // service expiry date.
            license.LicenseId = licenseInformation.UniqueId;
            license.Type = GetLicenseType(licenseInformation);
            license.ActivationId = licenseInformation.ActivationId;
            license.StartDate = licenseInformation.DeliveryDate;
            license.EndDate = licenseInformation.ServiceExpDate;
            license.UpdateDate = DateTimeOffset.UtcNow;
            license.DeviceLimit = licenseInformation.DeviceLicenses;
            license.NextCheck = licenseInformation.ServiceExpDate;
            license.SFAssetReferenceId = licenseInformation.SFAssetReferenceId;

            // Status is moved to Expired only. A license that is valid again after renewal keeps
            // whatever status it had before, including Expired or Blocked.
            if (CalculateIsExpired(license))
            {
                license.Status = LicenseStatus.Expired;
            }

            LicenseDatabaseService.UpdateLicense(databaseContext, license);
        }

        /// <inheritdoc />
        public async ValueTask<License> AddOfflineLicense(ApplicationDbContext databaseContext, FileView licenseFile)
        {
            try
            {
                licenseFile.Validate();

                var licenseData = licenseFile.ContentFromBase64ToBytes();

                var licenseDataParsed = Encoding.UTF8.GetString(licenseData);

                // TryParseLicenseFile decides whether the signature is valid. A false result is
                // logged as an invalid signature and rejected.
                if (!DratavoActivationServiceClient.TryParseLicenseFile(licenseDataParsed, out var licenseInformation))
                {
                    Log.Error("License file with invalid signature uploaded");

                    throw new InvalidLicenseException(ErrorCode.InvalidLicenseFile);
                }

                if (licenseInformation.ProductId != DratavoConnectProductVersion)
                {
                    Log.Error("License file uploaded is for different product ({LicenseInformationProductId})", licenseInformation.ProductId);

                    throw new InvalidLicenseException(ErrorCode.InvalidLicenseFile);
                }

                var productInfo = LicenseDatabaseService.GetProductInformation(databaseContext);

                // The installation id check ignores case, so a license file made for another
                // installation is refused even when its signature is valid.
                if (!string.Equals(licenseInformation.InstallationId.ToString(), productInfo.InstallationId, StringComparison.CurrentCultureIgnoreCase))
                {
                    Log.Error("License file uploaded does not match local installation id: {LicenseInformationInstallationId}", licenseInformation.InstallationId);

                    throw new InvalidLicenseException(ErrorCode.InvalidLicenseFile);
                }

                // This check runs after the product and installation checks, so those errors are
                // reported first.
                if (CalculateIsExpired(licenseInformation.ServiceExpDate))
                {
                    Log.Error("License which you provided is expired");

                    throw new InvalidLicenseException(ErrorCode.LicenseExpired);
                }

                // Unlike RegisterLicenseAsync, no lookup for an existing registration code is
                // done. Uploading the same file twice creates a second row.
                var license = LicenseDatabaseService.CreateLicense(databaseContext,
                    licenseInformation.RegistrationCode,
                    GetLicenseType(licenseInformation),
                    LicenseStatus.Ok,
                    licenseInformation.ActivationId,
                    licenseInformation.DeliveryDate,
                    licenseInformation.ServiceExpDate,
                    DateTimeOffset.UtcNow,
                    true,
                    licenseInformation.DeviceLicenses,
                    licenseInformation.ServiceExpDate,
                    licenseInformation.UniqueId,
                    licenseInformation.SFAssetReferenceId
                );

                LicenseDatabaseService.EnableLicense(databaseContext, license.Id); //Will disable other licenses

                await IdentityService.SetSalesForceAssetIdExtensionAsync(databaseContext, licenseInformation.SFAssetReferenceId);

                SettingsService.UpdateLicenseNotificationConfig(databaseContext, license);

                RuleEngine.EnableRuleEngine();

                return license;
            }
            catch (SerializationException e)
            {
                Log.Error(e, "Failed to parse license file");

                throw new InvalidArgumentException(ErrorCode.InvalidLicenseFile, "licenseData");
            }
            catch (FormatException f)
            {
                Log.Error(f, "Content is not in base64 format");

                throw new InvalidArgumentException(ErrorCode.InvalidLicenseFile, "content");
            }
            catch (ArgumentException a)
            {
                Log.Error(a, "Argument exception occured when adding license");

                throw new InvalidArgumentException(ErrorCode.InvalidLicenseFile, "fileView", a.Message);
            }
        }

        /// <summary>
        /// Accepts the EULA.
        /// </summary>
        /// <param name="databaseContext">The manually created database context.</param>
        public void AcceptEndUserLicenseAgreement(ApplicationDbContext databaseContext)
        {
            LicenseDatabaseService.AcceptEndUserLicenseAgreement(databaseContext);
        }

        /// <summary>
        /// Gets the Eula from the license.
        /// </summary>
        /// <param name="databaseContext">The manually created database context.</param>
        /// <returns>
        /// End User license agreement
        /// </returns>
        /// <exception cref="InvalidLicenseException">Could not get end user license agreement</exception>
        public string GetEndUserLicenseAgreement(ApplicationDbContext databaseContext)
        {
            var license = LicenseDatabaseService.GetEnabledLicenseInfo(databaseContext);

            if (license is null)
            {
                throw new InvalidLicenseException(ErrorCode.NoEnabledLicense, "license", "No enabled license found");
            }

            // Every license type other than Subscription, including Standard, is given the trial
            // agreement.
            var eulaFileName = "EULAtrial.txt";

            if (license.Type == LicenseType.Subscription)
            {
                eulaFileName = "EULAsubscription.txt";
            }

            // Encoding.Default is only the fallback shown in the log if the lookup below fails.
            var encoding = Encoding.Default;

            try
            {
                // ASCII is set before the Windows-1252 lookup so that, if GetEncoding throws, the
                // file is still read as ASCII.
                encoding = Encoding.ASCII;

                // Windows-1252 must be available from the encoding providers. If it is not, the
                // file is read as ASCII and characters outside ASCII are lost.
                encoding = Encoding.GetEncoding("Windows-1252"); // The end user license agreement is encoded in Windows-1252

                Log.Information("Will use encoding {EncodingEncodingName}", encoding.EncodingName);
            }
            catch (Exception exception)
            {
                Log.Warning("Failed to get preferred encoding. {EMessage} Will use encoding {EncodingEncodingName}", exception.Message, encoding.EncodingName);
            }

            try
            {
                var endUserLicenseAgreementFilePath = System.IO.Path.Combine(Paths.GetPathEndUserLicenseAgreement(), eulaFileName);

                Log.Debug("Reading license file {EndUserLicenseAgreementFilePath}", endUserLicenseAgreementFilePath);

                return System.IO.File.ReadAllText(endUserLicenseAgreementFilePath, encoding);
            }
            catch (Exception exception)
            {
                Log.Error("Could not read license file. {EMessage}", exception.Message);

                throw new EntityNotFoundException(ErrorCode.LicenseNoEndUserAgreementFileFound, "Could not get end user license agreement file.");
            }
        }

        /// <summary>
        /// End user agreement accepted by product
        /// </summary>
        /// <param name="databaseContext">The manually created database context.</param>
        /// <returns>
        /// True if it is accepted
        /// </returns>
        public bool EndUserLicenseAgreementHasBeenAccepted(ApplicationDbContext databaseContext)
        {
            return LicenseDatabaseService.GetProductInformation(databaseContext).EulaAccepted;
        }

        /// <summary>
        /// Gets the product information view.
        /// </summary>
        /// <param name="context">The configuration context.</param>
        /// <returns></returns>
        public ProductInformationView GetProductInformationView(ApplicationDbContext context)
        {
            return new ProductInformationView(LicenseDatabaseService.GetProductInformation(context));
        }

        /// <summary>
        /// Gets the location services key.
        /// </summary>
        /// <param name="context">The configuration context.</param>
        /// <param name="remoteEndpoint">The remote endpoint.</param>
        /// <param name="isLocalRequest">if set to <c>true</c> [is local request].</param>
        /// <returns></returns>
        /// <exception cref="InvalidLicenseException">ErrorCode.LicenceDataCouldNotBeFound</exception>
        /// <exception cref="FailedServiceCallException">
        /// ErrorCode.DratavoBingMapCommunicationFailure, "Failed to get Bing Maps API Key from DRATAVO Services",
        /// e
        /// </exception>
        public async Task<string> GetLocationServicesKeyAsync(ApplicationDbContext context, IPAddress remoteEndpoint, bool isLocalRequest)
        {
            var license = LicenseDatabaseService.GetEnabledLicenseInfo(context);

            if (license is null)
            {
                throw new InvalidLicenseException(ErrorCode.NoEnabledLicense);
            }

            // The enabled license's registration code and the installation id identify this server
            // to the location service.
            var registrationCode = license.Key;

            var installationId = LicenseDatabaseService.GetProductInformation(context).InstallationId;

            Log.Debug("Fetching Bing maps API key from DRATAVO Services");

            try
            {
                var apiKey = await DratavoLocationServiceClient.GetBingMapKeyAsync(installationId, registrationCode, remoteEndpoint, isLocalRequest).ConfigureAwait(false);

                Log.Information("Successfully got Bing Maps API Key from DRATAVO Services");

                return apiKey;
            }
            catch (Exception exception)
            {
                var message = "Failed to get Bing Maps API Key from DRATAVO Services";

                Log.Error(exception, message);

                throw new FailedServiceCallException(ErrorCode.FailedToGetBingMapsApiKey, message, exception);
            }
        }

        /// <summary>
        /// Gets the dratavo product view.
        /// </summary>
        /// <param name="databaseContext">The manually created database context.</param>
        /// <returns>view of product information</returns>
        public DratavoProductInformationView GetDratavoProductInformation(ApplicationDbContext databaseContext)
        {
            var productInformation = LicenseDatabaseService.GetProductInformation(databaseContext);

            // This may be null when no license is enabled. The end date and device limit then stay
            // null while the device count is still reported.
            var license = LicenseDatabaseService.GetEnabledLicenseInfo(databaseContext);

            var approvedDeviceCount = CacheManager.GetCacheManagerDevice().GetApprovedAndNotDeletedDevicesCount();

            return new DratavoProductInformationView
            {
                ProductVersion = productInformation.ProductVersion,
                LicenseEndDate = license?.EndDate,
                DeviceLimit = license?.DeviceLimit,
                ApprovedDeviceCount = approvedDeviceCount
            };
        }

        /// <summary>
        /// Gets the type of the license.
        /// </summary>
        /// <param name="licenseInformation">The license information.</param>
        /// <returns></returns>
        private static LicenseType GetLicenseType(LicenseInformation licenseInformation)
        {
            // Subscription is checked before trial, so a license flagged as both is treated as
            // Subscription. A license with neither flag becomes Standard.
            if (licenseInformation.IsSubscription)
            {
                return LicenseType.Subscription;
            }

            if (licenseInformation.IsTrial)
            {
                return LicenseType.Trial;
            }

            return LicenseType.None;
        }

        /// <summary>
        /// Gets the license information.
        /// </summary>
        /// <param name="registrationCode">The license key.</param>
        /// <param name="installationId">The installation identifier.</param>
        /// <param name="productVersion">The product version.</param>
        /// <returns></returns>
        /// <exception cref="FailedServiceCallException">ErrorCode.ActivationCommunicationFailed, "Could not retrieve license data from activation service"</exception>
        /// <exception cref="FailedServiceCallException">ErrorCode.InvalidResponseFromActivationService, "Could not retrieve license data from activation service"</exception>
        /// <exception cref="LicenseBlockedException">License has been decommissioned</exception>
        /// <exception cref="LicenseExpiredException">License has expired</exception>
        private async Task<LicenseInformation> GetLicenseInformationAsync(string registrationCode, string installationId, string productVersion)
        {
            try
            {
                Log.Debug("Calling activation service to get license information");

                return await DratavoActivationServiceClient.GetLicenseInformationAsync(registrationCode, installationId, productVersion);
            }
            catch (FaultException<Connect.RalroFen.ActivationService.ServerError> e)
            {
                var detailLogText = e.Detail == null ? "" : e.Detail.LogText;

                Log.Error(e, "Activation service encountered an internal server error: {DetailLogText}", detailLogText);

                // Blocked and expired states are detected only by matching text in the fault
                // message. If the service words them differently, the fault falls through to
                // ActivationCommunicationFailed, and SyncLicenseByIdAsync no longer updates the
                // status.
                if (e.Message.Contains("Registration code has been decommissioned"))
                {
                    throw new LicenseBlockedException();
                }

                if (e.Message.Contains("The key you are attempting to activate has expired"))
                {
                    throw new LicenseExpiredException();
                }

                throw new FailedServiceCallException(ErrorCode.ActivationServiceCallFailed, "Could not retrieve license data from activation service");
            }
            catch (SerializationException e)
            {
                Log.Error(e, "Deserialization failed for activation service response");

                throw new FailedServiceCallException(ErrorCode.ActivationServiceCallFailed, "Could not retrieve license data from activation service");
            }
            catch (Exception)
            {
                throw new FailedServiceCallException(ErrorCode.ActivationServiceCallFailed, "Could not retrieve license data from activation service");
            }
        }

        /// <summary>
        /// Enables the most recent license.
        /// </summary>
        /// <param name="databaseContext">The manually created database context.</param>
        private void EnableMostRecentValidLicense(ApplicationDbContext databaseContext)
        {
            // The deleted license is already gone, so it cannot be picked again. Only the first
            // 1000 rows, sorted by "id" descending, are tried. The first one that passes the
            // expiry and blocked checks is enabled, and the loop stops there. If none pass, or the
            // list is empty, no license is left enabled.
            var licenses = LicenseDatabaseService.GetLicenses(databaseContext, "id", false, 0, 1000).Items;

            if (licenses.Count == 0)
            {
                Log.Debug("No other licenses to enable after deleting enabled license");

                return;
            }

            foreach (var license in licenses)
            {
                // An expired or blocked license throws InvalidLicenseException, which is caught
                // here so the next license can be tried. Any other exception leaves the method.
                try
                {
                    EnableLicenseById(databaseContext, license.Id);

                    Log.Information("Found license {Id} to enable", license.Id);

                    return;
                }
                catch (InvalidLicenseException invalidLicenseException)
                {
                    Log.Debug("Tried to enable {Id} but couldn't: {ExceptionMessage}", license.Id, invalidLicenseException.Message);
                }
            }
        }

        /// <summary>
        /// Registers the license using DRATAVO services.
        /// </summary>
        /// <param name="registrationCode">The registration code.</param>
        /// <param name="installationId">The installation identifier.</param>
        /// <param name="productVersion">The product version.</param>
        /// <returns></returns>
        /// <exception cref="FailedServiceCallException">ErrorCode.ActivationCommunicationFailed, "Could not register license with activation service"</exception>
        /// <exception cref="FailedServiceCallException">ErrorCode.InvalidResponseFromActivationService, "Could not register license with activation service"</exception>
        private async Task<LicenseInformation> RegisterLicenseAsync(string registrationCode, string installationId, string productVersion)
        {
            try
            {
                Log.Debug("Calling activation service to register license");

                return await DratavoActivationServiceClient.RegisterLicenseAsync(registrationCode, installationId, productVersion);
            }
            catch (FaultException<Connect.RalroFen.ActivationService.ServerError> e)
            {
                var detailLogText = e.Detail == null ? "" : e.Detail.LogText;

                Log.Error(e, "Activation service encountered an internal server error: {DetailLogText}", detailLogText);

                // During registration, blocked and expired faults are not told apart. Every
                // service fault becomes ActivationCommunicationFailed.
                throw new FailedServiceCallException(ErrorCode.ActivationServiceCallFailed, "Could not register license with activation service");
            }
            catch (SerializationException e)
            {
                Log.Error(e, "Deserialization failed for activation service response");

                throw new FailedServiceCallException(ErrorCode.ActivationServiceCallFailed, "Could not register license with activation service");
            }
            catch (Exception)
            {
                throw new FailedServiceCallException(ErrorCode.ActivationServiceCallFailed, "Could not register license with activation service");
            }
        }
    }
}

using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Database.Licensing;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using System;
using System.Reflection;
using ILog = Serilog.ILogger;

namespace Dratavo.Connect.ManagementServer.Services.Database.Licensing
{
    /// <summary>
    /// DisabledLicenseDatabaseService is a class that manages the disabled license database for the DRATAVO.Connect ManagementServer.
    /// </summary>
    public class DisabledLicenseDatabaseService : ILicenseDatabaseService
    {
        /// <summary>
        /// The license database service delegate.
        /// </summary>
        private readonly LicenseDatabaseServiceDelegate licenseDatabaseServiceDelegate;

        /// <summary>
        /// The enabled license.
        /// </summary>
        private readonly License enabledLicense = new License()
        {
            ActivationId = 1,
            DeviceLimit = 1000000,
            Enabled = true,
            EndDate = new DateTimeOffset(2050, 1, 1, 1, 0, 0, DateTimeOffset.UtcNow.Offset),
            Id = 1,
            Key = "FAKESUBSCRIPTIONLICENSE",
            LicenseId = 1,
            NextCheck = DateTimeOffset.UtcNow.AddDays(1),
            StartDate = new DateTimeOffset(2019, 5, 1, 1, 0, 0, DateTimeOffset.UtcNow.Offset),
            Status = LicenseStatus.Active,
            Type = LicenseType.Subscription,
            UpdateDate = DateTimeOffset.UtcNow
        };

        /// <summary>
        /// The log.
        /// </summary>
        private static readonly ILog Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType);

        /// <summary>
        /// DisabledLicenseDatabaseService constructor.
        /// </summary>
        public DisabledLicenseDatabaseService()
        {
            this.licenseDatabaseServiceDelegate = new LicenseDatabaseServiceDelegate();
        }

        /// <summary>
        /// Creates a new instance of the <see cref="License"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="key">The key.</param>
        /// <param name="type">The type.</param>
        /// <param name="status">The status.</param>
        /// <param name="activationId">The activation identifier.</param>
        /// <param name="startDate">The start date.</param>
        /// <param name="endDate">The end date.</param>
        /// <param name="updateDate">The update date.</param>
        /// <param name="enabled">if set to <c>true</c> [enabled].</param>
        /// <param name="deviceLimit">The device limit.</param>
        /// <param name="nextCheck">The next check.</param>
        /// <param name="licenseId">The license identifier.</param>
        /// <param name="sfAssetReferenceId">The salesforce asset reference identifier.</param>
        /// <returns>
        /// A new instance of the <see cref="License"/> class.
        /// </returns>
        public License CreateLicense(ApplicationDbContext context, string key, LicenseType type, LicenseStatus status, int activationId, System.DateTimeOffset? startDate, System.DateTimeOffset? endDate, System.DateTimeOffset? updateDate, bool enabled, int deviceLimit, System.DateTimeOffset nextCheck, int licenseId, string sfAssetReferenceId)
        {
            return this.licenseDatabaseServiceDelegate.CreateLicense(context, key, type, status, activationId, startDate, endDate, updateDate, enabled, deviceLimit, nextCheck, licenseId, sfAssetReferenceId);
        }

        /// <summary>
        /// Updates the license.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="license">The license.</param>
        public void UpdateLicense(ApplicationDbContext context, License license)
        {
            // The built-in license exists only in memory, so changes aimed at its id are ignored
            // instead of reaching the database.
            if (license.Id == this.enabledLicense.Id) return;

            this.licenseDatabaseServiceDelegate.UpdateLicense(context, license);
        }

        /// <summary>
        /// Deletes the by identifier.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="id">The identifier.</param>
        public void DeleteById(ApplicationDbContext context, int id)
        {
            // The built-in license cannot be deleted; ids other than 1 still go to the database.
            if (id == this.enabledLicense.Id) return;

            this.licenseDatabaseServiceDelegate.DeleteById(context, id);
        }

        /// <summary>
        /// Gets the license of the enabled activation from the database.
        /// </summary>
        /// <param name="context">The ApplicationDbContext.</param>
        /// <returns>
        /// The enabled license.
        /// </returns>
        public License GetEnabledLicenseInfo(ApplicationDbContext context)
        {
            // Always returns the in-memory license whatever the database holds, so every check
            // sees an active Base license with a limit of 1,000,000 devices.
            return enabledLicense;
        }

        /// <summary>
        /// Enables the license for the specified license id and disables all other licenses.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="id">The license id to enable.</param>
        public void EnableLicense(ApplicationDbContext context, int id)
        {
            // Enabling id 1 does nothing, since the in-memory license is already reported as
            // enabled.
            if (id == this.enabledLicense.Id) return;

            this.licenseDatabaseServiceDelegate.EnableLicense(context, id);
        }

        /// <summary>
        /// Gets the licenses.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="sortProperty">The sort property.</param>
        /// <param name="sortAsc">The sort asc.</param>
        /// <param name="skip">The skip.</param>
        /// <param name="take">The take.</param>
        /// <returns>
        /// The paginated items.
        /// </returns>
        public PaginatedItems<License> GetLicenses(
            ApplicationDbContext context,
            string sortProperty,
            bool sortAsc,
            int skip,
            int take)
        {
            // Lists only database rows; the in-memory license is not part of these results.
            return this.licenseDatabaseServiceDelegate.GetLicenses(context, sortProperty, sortAsc, skip, take);
        }

        /// <summary>
        /// Gets the license by identifier.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="id">The identifier.</param>
        /// <returns>
        /// The license.
        /// </returns>
        public License GetLicenseById(ApplicationDbContext context, int id)
        {
            // Id 1 is answered from memory, so any database row with id 1 is never read through
            // this service.
            if (id != this.enabledLicense.Id)
                return this.licenseDatabaseServiceDelegate.GetLicenseById(context, id);

            return this.enabledLicense;
        }

        /// <summary>
        /// Gets the by registration code.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="registrationCode">The registration code.</param>
        /// <returns>
        /// The license.
        /// </returns>
        public License GetLicenseByRegistrationCode(ApplicationDbContext context, string registrationCode)
        {
            return this.licenseDatabaseServiceDelegate.GetLicenseByRegistrationCode(context, registrationCode);
        }

        /// <summary>
        /// Gets the product information.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns>
        /// The product information.
        /// </returns>
        public ProductInformation GetProductInformation(ApplicationDbContext context)
        {
            return this.licenseDatabaseServiceDelegate.GetProductInformation(context);
        }

        /// <summary>
        /// Accepts the end user license agreement.
        /// </summary>
        /// <param name="context">The context.</param>
        public void AcceptEndUserLicenseAgreement(ApplicationDbContext context)
        {
            this.licenseDatabaseServiceDelegate.AcceptEndUserLicenseAgreement(context);
        }

        /// <summary>
        /// Gets the Salesforce Asset Reference Id of the active license.
        /// </summary>
        /// <param name="databaseContext">A helper to access the database.</param>
        public string? GetActiveLicenseSFAssetReferenceId(ApplicationDbContext databaseContext)
        {
            // This comes from the in-memory license, which sets no SFAssetReferenceId, so callers
            // must cope with it being absent.
            return GetEnabledLicenseInfo(databaseContext)?.SFAssetReferenceId;
        }
    }
}

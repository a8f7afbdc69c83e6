using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using System;
using System.Linq;
using System.Reflection;
using ILog = Serilog.ILogger;

namespace Dratavo.Connect.ManagementServer.Services.Database.Licensing
{
    /// <summary>
    /// LicenseDatabaseService is a class that manages the database for the DRATAVO.Connect ManagementServer.
    /// </summary>
    public class LicenseDatabaseService : ILicenseDatabaseService
    {
        /// <summary>
        /// The license database service delegate.
        /// </summary>
        private readonly LicenseDatabaseServiceDelegate licenseDatabaseServiceDelegate;

        /// <summary>
        /// The log.
        /// </summary>
        private static readonly ILog Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType);

        /// <summary>
        /// LicenseDatabaseService constructor.
        /// </summary>
        public LicenseDatabaseService()
        {
            this.licenseDatabaseServiceDelegate = new LicenseDatabaseServiceDelegate();
        }

        /// <summary>
        /// Creates a new instance of the <see cref="License" /> class.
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
            // Every write and most reads go to the shared delegate; only the enabled-license
            // lookup is done here, directly on the context.
            return this.licenseDatabaseServiceDelegate.CreateLicense(context, key, type, status, activationId, startDate, endDate, updateDate, enabled, deviceLimit, nextCheck, licenseId, sfAssetReferenceId);
        }

        /// <summary>
        /// Updates the license.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="license">The license.</param>
        public void UpdateLicense(ApplicationDbContext context, License license)
        {
            this.licenseDatabaseServiceDelegate.UpdateLicense(context, license);
        }

        /// <summary>
        /// Deletes the by identifier.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="id">The identifier.</param>
        public void DeleteById(ApplicationDbContext context, int id)
        {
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
            // Returns null when no license is enabled. If several are marked enabled, which one is
            // returned depends on database order, because no ordering is applied.
            return context.Licenses.FirstOrDefault(l => l.Enabled);
        }

        /// <summary>
        /// Enables the license for the specified license id and disables all other licenses.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="id">The license id to enable.</param>
        public void EnableLicense(ApplicationDbContext context, int id)
        {
            // The delegate enables this id and disables all others, which keeps "only one enabled"
            // true for the lookup above.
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
        /// <returns>The paginated items.</returns>
        public PaginatedItems<License> GetLicenses(
            ApplicationDbContext context,
            string sortProperty,
            bool sortAsc,
            int skip,
            int take)
        {
            return this.licenseDatabaseServiceDelegate.GetLicenses(context, sortProperty, sortAsc, skip, take);
        }

        /// <summary>
        /// Gets the license by identifier.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="id">The identifier.</param>
        /// <returns>The license.</returns>
        public License GetLicenseById(ApplicationDbContext context, int id)
        {
            return this.licenseDatabaseServiceDelegate.GetLicenseById(context, id);
        }

        /// <summary>
        /// Gets the by registration code.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="registrationCode">The registration code.</param>
        /// <returns>The license.</returns>
        public License GetLicenseByRegistrationCode(ApplicationDbContext context, string registrationCode)
        {
            return this.licenseDatabaseServiceDelegate.GetLicenseByRegistrationCode(context, registrationCode);
        }

        /// <summary>
        /// Gets the product information.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns>The product information.</returns>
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
            // Null when no license is enabled, as well as when the enabled license has no asset
            // reference.
            return GetEnabledLicenseInfo(databaseContext)?.SFAssetReferenceId;
        }
    }
}

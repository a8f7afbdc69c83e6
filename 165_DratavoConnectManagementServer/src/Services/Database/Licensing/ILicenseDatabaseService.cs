using System;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;

namespace Dratavo.Connect.ManagementServer.Services.Database.Licensing
{
    /// <summary>
    /// Provides operations for queries and modifications.
    /// </summary>
    public interface ILicenseDatabaseService
    {
        /// <summary>
        /// Creates a new License in the database.
        /// </summary>
        /// <param name="context">Database context</param>
        /// <param name="sfAssetReferenceId">Salesforce asset reference Id</param>
        License CreateLicense(ApplicationDbContext context, string key, LicenseType type, LicenseStatus status,
                              int activationId, DateTimeOffset? startDate, DateTimeOffset? endDate, DateTimeOffset? updateDate,
                              bool enabled, int deviceLimit, DateTimeOffset nextCheck, int licenseId, string sfAssetReferenceId);

        /// <summary>
        /// Updates the license information.
        /// </summary>
        /// <param name="context">Database context</param>
        void UpdateLicense(ApplicationDbContext context, License license);

        /// <summary>
        /// Deletes a license from the database with a specified Id,
        /// if there isn't found it just return.
        /// </summary>
        void DeleteById(ApplicationDbContext context, int id);

        /// <summary>
        /// Checks if the DRATAVO Connect has only one enabled license, otherwise logs a critical error.
        /// If the database doesn't have any enabled license, `null` is returned
        /// </summary>
        License? GetEnabledLicenseInfo(ApplicationDbContext context);

        /// <summary>
        /// Toggles a license with a input Id as enabled and the rest as disabled,
        /// and unplugs all the protocol adapters - see 'DisableProtocolAdapterIfEnabled' and 'EnableProtocolAdapterIfDisabled'
        /// </summary>
        /// <param name="context">Database context</param>
        /// <param name="id">License Id</param>
        void EnableLicense(ApplicationDbContext context, int id);

        /// <summary>
        /// Gets a paginated list of licenses.
        /// </summary>
        /// <param name="context">Database context</param>
        /// <param name="sortProperty">Sorting property to sort the found licenses</param>
        /// <param name="sortAsc">Order ascending or descending</param>
        /// <param name="skip">Number of records to skip</param>
        /// <param name="take">Number of records to take</param>
        /// <returns>A list of Licenses</returns>
        PaginatedItems<License> GetLicenses(ApplicationDbContext context, string sortProperty, bool sortAsc, int skip, int take);

        /// <summary>
        /// Gets a License by an input Id
        /// </summary>
        /// <param name="context">Database context</param>
        /// <returns>License found if the input Id is valid</returns>
        License GetLicenseById(ApplicationDbContext context, int id);

        /// <summary>
        /// Gets a License by a registration code
        /// </summary>
        /// <param name="context">Database context</param>
        /// <returns>License found by a specific Id or null if there isn't any</returns>
        License? GetLicenseByRegistrationCode(ApplicationDbContext context, string registrationCode);

        /// <summary>
        /// Gets a ProductInformation instance from the database.
        /// </summary>
        /// <param name="context">Database context</param>
        ProductInformation? GetProductInformation(ApplicationDbContext context);

        /// <summary>
        /// Records acceptance of the end user licence agreement through the caller's database
        /// context. It returns nothing, so callers cannot tell from the call itself whether
        /// anything was written.
        /// </summary>
        void AcceptEndUserLicenseAgreement(ApplicationDbContext databaseContext);
        /// <summary>
        /// Returns the asset reference id of the active licence. The result is nullable, so callers
        /// must handle null rather than assume an active licence always carries a reference id.
        /// </summary>
        string? GetActiveLicenseSFAssetReferenceId(ApplicationDbContext databaseContext);
    }
}

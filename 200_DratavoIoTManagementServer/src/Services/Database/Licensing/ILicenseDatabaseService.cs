/*
 * Declares database operations on License records: creating, updating, deleting, enabling, looking
 * up and paging them, plus reading product information, accepting the end user license agreement
 * and reading the active license's asset reference. Every method takes an ApplicationDbContext
 * from the caller, so the caller chooses that context and its lifetime.
 */
using System;

using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;

namespace Dratavo.IoT.ManagementServer.Services.Database.Licensing
{
    public interface ILicenseDatabaseService
    {
        /// <summary>
        /// Each license column is passed as its own argument; the start, end and update dates are
        /// nullable, but nextCheck must always be supplied.
        /// </summary>
        License CreateLicense(ApplicationDbContext context, string key, LicenseType type, LicenseStatus status,
            int activationId, DateTimeOffset? startDate, DateTimeOffset? endDate, DateTimeOffset? updateDate,
            bool enabled, int deviceLimit, DateTimeOffset nextCheck, int licenseId, string sfAssetReferenceId);
        void UpdateLicense(ApplicationDbContext context, License license);

        void DeleteById(ApplicationDbContext context, int id);

        /// <summary>
        /// Gets the currently enabled license. Active or inactive, there is always at most one enabled license.
        /// To filter on active licenses, should call <see cref="License.IsActive"/> on the returned object.
        /// </summary>
        License GetEnabledLicenseInfo(ApplicationDbContext context);
        /// <summary>
        /// Takes only the id of the license to enable; the outcome is read back through
        /// GetEnabledLicenseInfo, which its remark limits to at most one enabled license.
        /// </summary>
        void EnableLicense(ApplicationDbContext context, int id);

        /// <summary>
        /// Sorting is given as a property name string and a direction, and paging is done with skip
        /// and take, returning one PaginatedItems page.
        /// </summary>
        PaginatedItems<License> GetLicenses(ApplicationDbContext context,string sortProperty, bool sortAsc, int skip, int take);
        License GetLicenseById(ApplicationDbContext context, int id);

        License GetLicenseByRegistrationCode(ApplicationDbContext context, string registrationCode);

        ProductInformation GetProductInformation(ApplicationDbContext context);

        void AcceptEndUserLicenseAgreement(ApplicationDbContext databaseContext);

        string GetActiveLicenseSFAssetReferenceId(ApplicationDbContext databaseContext);
    }
}

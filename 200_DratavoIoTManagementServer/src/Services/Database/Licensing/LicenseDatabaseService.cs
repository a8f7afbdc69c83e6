/*
 * Implements the license service against the database. Nearly every call is forwarded unchanged to
 * a LicenseDatabaseServiceDelegate created in the constructor. Only the enabled-license lookup is
 * answered here, by querying the Licenses set directly. The active asset reference id is derived
 * from that lookup, so it is null when no stored license is enabled.
 */
using Serilog;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using System;
using System.Linq;
using System.Reflection;

namespace Dratavo.IoT.ManagementServer.Services.Database.Licensing
{
	/// <summary>
	/// Provides database operations related to <see cref="License"/>
	/// </summary>
	public class LicenseDatabaseService : ILicenseDatabaseService
	{
		private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

        private readonly LicenseDatabaseServiceDelegate licenseDatabaseServiceDelegate;

        public LicenseDatabaseService()
        {
            // Each service instance owns its own delegate, and the delegate receives the context
            // on every call, so this class holds no database state between calls.
            licenseDatabaseServiceDelegate = new LicenseDatabaseServiceDelegate();
        }
        public License? CreateLicense(ApplicationDbContext context, string key, LicenseType type, LicenseStatus status, int activationId, DateTimeOffset? startDate, DateTimeOffset? endDate, DateTimeOffset? updateDate,
            bool enabled, int deviceLimit, DateTimeOffset nextCheck, int licenseId, string sfAssetReferenceId)
        {
            return licenseDatabaseServiceDelegate.CreateLicense(context, key, type, status, activationId, startDate, endDate, updateDate, enabled, deviceLimit, nextCheck, licenseId, sfAssetReferenceId);
        }
        public void UpdateLicense(ApplicationDbContext context, License license)
		{
			licenseDatabaseServiceDelegate.UpdateLicense(context, license);
		}
		public void DeleteById(ApplicationDbContext context, int id)
		{
			licenseDatabaseServiceDelegate.DeleteById(context, id);
		}
		public License? GetEnabledLicenseInfo(ApplicationDbContext context)
		{
			// Takes the first row with Enabled set and returns null when none is. The query has no
			// ordering, so if several rows are enabled, the database decides which one comes back.
			var license = context.Licenses
				.FirstOrDefault(l => l.Enabled);
			return license;
		}
		public void EnableLicense(ApplicationDbContext context, int id)
		{
			licenseDatabaseServiceDelegate.EnableLicense(context, id);
		}

		public PaginatedItems<License> GetLicenses(ApplicationDbContext context, string sortProperty, bool sortAsc, int skip, int take)
		{
			return licenseDatabaseServiceDelegate.GetLicenses(context, sortProperty, sortAsc, skip, take);
		}

		public License? GetLicenseById(ApplicationDbContext context, int id)
		{
			return licenseDatabaseServiceDelegate.GetLicenseById(context, id);
		}

		public License? GetLicenseByRegistrationCode(ApplicationDbContext context, string registrationCode)
		{
			return licenseDatabaseServiceDelegate.GetLicenseByRegistrationCode(context, registrationCode);
		}

		public ProductInformation GetProductInformation(ApplicationDbContext context) => licenseDatabaseServiceDelegate.GetProductInformation(context);

        public void AcceptEndUserLicenseAgreement(ApplicationDbContext context) => licenseDatabaseServiceDelegate.AcceptEndUserLicenseAgreement(context);

        /// <summary>
        /// The null-conditional turns a missing enabled license into a null result instead of an
        /// exception.
        /// </summary>
        public string? GetActiveLicenseSFAssetReferenceId(ApplicationDbContext databaseContext) => GetEnabledLicenseInfo(databaseContext)?.SFAssetReferenceId;
    }
}

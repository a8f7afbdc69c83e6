/*
 * Implements the license service for running with licensing disabled. It keeps one in-memory,
 * always-enabled subscription license with Id 1 and answers enabled-license lookups with it,
 * without querying the database. Other calls are forwarded to a LicenseDatabaseServiceDelegate
 * created in the constructor. Update, delete and enable requests for Id 1 return early, so the
 * in-memory record is never written to or removed from the database. Listing and registration-code
 * lookups come only from stored rows, so their results never include this in-memory license.
 */
using Serilog;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using System;
using System.Reflection;

namespace Dratavo.IoT.ManagementServer.Services.Database.Licensing
{
	/// <summary>
	/// Provides database operations related to <see cref="License"/> which is used for operation with disabled license
	/// Only returns a fake license entity that is always enabled
	/// </summary>
	public class DisabledLicenseDatabaseService : ILicenseDatabaseService
	{
		private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

        private readonly LicenseDatabaseServiceDelegate licenseDatabaseServiceDelegate;
        /// <summary>
        /// Built once per service instance, so NextCheck (one day ahead) and UpdateDate hold the
        /// moment of construction, not of each call. The start and end dates take the offset of
        /// UtcNow, which is zero.
        /// </summary>
        private readonly License enabledLicense = new()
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

        public DisabledLicenseDatabaseService()
        {
            licenseDatabaseServiceDelegate = new LicenseDatabaseServiceDelegate();
        }

        public License? CreateLicense(ApplicationDbContext context, string key, LicenseType type, LicenseStatus status, int activationId, DateTimeOffset? startDate, DateTimeOffset? endDate, DateTimeOffset? updateDate,
            bool enabled, int deviceLimit, DateTimeOffset nextCheck, int licenseId, string sfAssetReferenceId)
        {
            return licenseDatabaseServiceDelegate.CreateLicense(context, key, type, status, activationId, startDate, endDate, updateDate, enabled, deviceLimit, nextCheck, licenseId, sfAssetReferenceId);
        }

		public void UpdateLicense(ApplicationDbContext context, License license)
		{
            // Id 1 is claimed by the in-memory license, so an update carrying that Id is dropped
            // before it can reach the database.
            if (license.Id == enabledLicense.Id)
            {
                return;
            }
            licenseDatabaseServiceDelegate.UpdateLicense(context, license);
        }

		public void DeleteById(ApplicationDbContext context, int id)
		{
            // A delete for Id 1 is ignored, so the in-memory license can never be removed and
            // lookups by that Id keep succeeding.
            if (id == enabledLicense.Id)
            {
                return;
            }
            licenseDatabaseServiceDelegate.DeleteById(context, id);
			
		}
		/// <summary>
		/// Hands back the same object on every call, so any change a caller makes to it persists
		/// for this service's lifetime.
		/// </summary>
		public License GetEnabledLicenseInfo(ApplicationDbContext context)
		{
			return enabledLicense;
		}
		public void EnableLicense(ApplicationDbContext context, int id)
		{
            // Enabling Id 1 is a no-op because the in-memory license is already enabled.
            if (id == enabledLicense.Id)
            {
                return;
            }
            licenseDatabaseServiceDelegate.EnableLicense(context, id);
		}

		public PaginatedItems<License> GetLicenses(ApplicationDbContext context, string sortProperty, bool sortAsc, int skip, int take)
		{
			return licenseDatabaseServiceDelegate.GetLicenses(context, sortProperty, sortAsc, skip, take);
		}

		public License? GetLicenseById(ApplicationDbContext context, int id)
		{
            // Id 1 resolves to the in-memory license without a query; any other id, for example 5,
            // goes to the delegate and may come back null.
            return id == enabledLicense.Id ? enabledLicense : licenseDatabaseServiceDelegate.GetLicenseById(context, id);
		}

		public License? GetLicenseByRegistrationCode(ApplicationDbContext context, string registrationCode)
		{
			return licenseDatabaseServiceDelegate.GetLicenseByRegistrationCode(context, registrationCode);
		}

		public ProductInformation GetProductInformation(ApplicationDbContext context) => licenseDatabaseServiceDelegate.GetProductInformation(context);

        public void AcceptEndUserLicenseAgreement(ApplicationDbContext context) => licenseDatabaseServiceDelegate.AcceptEndUserLicenseAgreement(context);

        /// <summary>
        /// Reads from the in-memory license, so no database query is made.
        /// </summary>
        public string? GetActiveLicenseSFAssetReferenceId(ApplicationDbContext databaseContext) => GetEnabledLicenseInfo(databaseContext)?.SFAssetReferenceId;
    }
}

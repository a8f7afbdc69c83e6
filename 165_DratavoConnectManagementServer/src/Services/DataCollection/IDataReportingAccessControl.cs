using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.WebEntities.ReportEntities;

namespace Dratavo.Connect.ManagementServer.Services.DataCollection
{
    /// <summary>
    /// Decides which saved reports the current user may see, from the devices, groups and device
    /// types each report names.
    /// </summary>
    public interface IDataReportingAccessControl
    {
        Task<RestrictedReports> GetRestrictedSavedReportQueryIdsAsync(ApplicationDbContext context, CancellationToken cancellationToken);

        bool CheckReportPermissions(ApplicationDbContext context, SavedReportQueryView report);

        bool CheckReportPermissions(ApplicationDbContext context, IReadOnlyList<int> deviceIds, IReadOnlyList<int> groupIds, IReadOnlyList<int> deviceTypeIds);

        /// <summary>
        /// Reports the user may not see at all, and reports the user may see only in part.
        /// </summary>
        public record RestrictedReports(IReadOnlySet<int> FullyRestrictedIds, IReadOnlySet<int> PartiallyRestrictedIds);
    }
}

/*
 * Declares service-level action profile operations that exchange ActionProfileView objects with
 * callers rather than the ActionProfile entities returned by the database service.
 */
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services
{
    public interface IActionProfileService
    {
        ActionProfileView AddActionProfile(ApplicationDbContext context, ActionProfileView actionProfileView);
        /// <summary>
        /// Takes the same query, sort and skip/take arguments as
        /// IActionProfileDatabaseService.GetActionProfiles but returns a page of views.
        /// </summary>
        PaginatedItems<ActionProfileView> GetActionProfiles(ApplicationDbContext context, string query, string sortProperty, bool sortAsc, int skip, int take);
        void DeleteActionProfile(ApplicationDbContext context, int actionProfileId);
    }
}

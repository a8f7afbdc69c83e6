/*
 * Declares the storage-level operations on action profiles. Each method takes the caller's
 * ApplicationDbContext, so every call works against whatever context the caller already holds.
 */
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    public interface IActionProfileDatabaseService
    {
        /// <summary>
        /// Takes the web-side ActionProfileView and returns the stored ActionProfile entity, while
        /// IActionProfileService's AddActionProfile returns a view.
        /// </summary>
        ActionProfile AddActionProfile(ApplicationDbContext context, ActionProfileView actionProfile);
        ActionProfile FindByName(ApplicationDbContext context, string name);
        /// <summary>
        /// Paging comes from skip and take counts, and sorting from a property name plus direction.
        /// </summary>
        PaginatedItems<ActionProfile> GetActionProfiles(ApplicationDbContext context, string query, string sortProperty, bool sortAsc, int skip, int take);
        void Delete(ApplicationDbContext context, int actionProfileId);
    }
}

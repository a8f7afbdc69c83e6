/*
 * Declares data access for notes on devices and on groups, with matching add, update, delete and
 * paged-query methods for each kind. Every method takes the caller's ApplicationDbContext, so the
 * caller controls the context's lifetime and when changes are saved.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database;

public interface INotesDatabaseService
{
    DeviceNote DeleteDeviceNote(ApplicationDbContext context, int deviceNoteId);
    GroupNote DeleteGroupNote(ApplicationDbContext context, int groupNoteId);
    DeviceNote AddDeviceNote(ApplicationDbContext context, int userId, int deviceId, DeviceNoteView deviceNoteView);
    GroupNote AddGroupNote(ApplicationDbContext context, int userId, int groupId, GroupNoteView groupNoteView);
    (DeviceNote oldDeviceNote, DeviceNote updatedDeviceNote) UpdateDeviceNote(ApplicationDbContext context, int userId, int deviceId, DeviceNoteView deviceNoteView);
    (GroupNote oldGroupNote, GroupNote updatedGroupNote) UpdateGroupNote(ApplicationDbContext context, int userId, int deviceId, GroupNoteView groupNoteView);
    /// <summary>
    /// Device notes are queried by an array of device ids, but group notes by a single nullable
    /// group id. Both queries page with skip and take and sort by a named property and direction.
    /// </summary>
    PaginatedItems<DeviceNote> GetNotesByDeviceId(ApplicationDbContext context, int[] deviceIds, string query, string sortProperty, bool sortAsc, int skip, int take);
    PaginatedItems<GroupNote> GetNotesByGroupId(ApplicationDbContext context, int? groupId, string query, string sortProperty, bool sortAsc, int skip, int take);
}

/*
 * Declares note handling for devices and groups. Notes are added, updated and deleted by id, and
 * each add or update carries the acting user's id and name. Reads return paginated note views,
 * filtered by a query and sorted by a named property.
 */
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services;

public interface INotesService
{
    void DeleteDeviceNote(ApplicationDbContext context, int deviceNoteId);
    void DeleteGroupNote(ApplicationDbContext context, int groupNoteId);
    DeviceNoteView AddDeviceNote(ApplicationDbContext context, int userId, string userName, int deviceId, DeviceNoteView deviceNoteView);
    GroupNoteView AddGroupNote(ApplicationDbContext context, int userId, string userName, int groupId, GroupNoteView groupNote);
    DeviceNoteView UpdateDeviceNote(ApplicationDbContext context, int userId, string userName, int deviceId, DeviceNoteView deviceNoteView);
    GroupNoteView UpdateGroupNote(ApplicationDbContext context, int userId, string userName, int groupId, GroupNoteView groupNoteView);
    PaginatedItems<DeviceNoteView> GetDeviceNotes(ApplicationDbContext context, int deviceId, string query, string sortProperty, bool sortAsc, int skip, int take);
    PaginatedItems<GroupNoteView> GetGroupNotes(ApplicationDbContext context, int groupId, string query, string sortProperty, bool sortAsc, int skip, int take);
    /// <summary>
    /// Unlike GetGroupNotes, returns device notes, for the member devices of the group rather than
    /// notes on the group itself; query, sorting and skip/take act as in the other paged reads.
    /// </summary>
    PaginatedItems<DeviceNoteView> GetGroupMemberNotes(ApplicationDbContext context, int groupId, string query, string sortProperty, bool sortAsc, int skip, int take);
}

using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    /// <summary>
    /// Device notes and group notes with add, update, delete and paged search, all synchronous on
    /// the caller's ApplicationDbContext. Update methods return the note before and after the
    /// change as a tuple, and delete methods return the removed note.
    /// </summary>
    public interface INotesDatabaseService
    {
        /// <summary>
        /// Deletes deviceNote
        /// </summary>
        /// <param name="context">Database context</param>
        /// <param name="deviceNoteId">A devicenoteid that is to be removed as a note</param>
        DeviceNote DeleteDeviceNote(ApplicationDbContext context, int deviceNoteId);

        /// <summary>
        /// Deletes groupNote
        /// </summary>
        /// <param name="context">Database context</param>
        /// <param name="groupNoteId">A groupnoteid that is to be removed as a note</param>
        GroupNote DeleteGroupNote(ApplicationDbContext context, int groupNoteId);

        /// <summary>
        /// Adds deviceNote
        /// </summary>
        /// <param name="context">Database context</param>
        /// <param name="userId">The user adding the note</param>
        /// <param name="deviceId">Id of the device that should get a note</param>
        /// <param name="deviceNoteView">The actual note data</param>
        DeviceNote AddDeviceNote(ApplicationDbContext context, int userId, int deviceId, DeviceNoteView deviceNoteView);

        /// <summary>
        /// Adds groupNote
        /// </summary>
        /// <param name="context">Database context</param>
        /// <param name="userId">The user adding the note</param>
        /// <param name="groupId">Id of the group that should get a note</param>
        /// <param name="groupNoteView">The actual note data</param>
        GroupNote AddGroupNote(ApplicationDbContext context, int userId, int groupId, GroupNoteView groupNoteView);

        /// <summary>
        /// Updates deviceNote
        /// </summary>
        /// <param name="context">Database context</param>
        /// <param name="userId">The user adding the note</param>
        /// <param name="deviceId">Id of the device that should get a note</param>
        /// <param name="deviceNoteView">The actual note data</param>
        (DeviceNote oldDeviceNote, DeviceNote deviceNote) UpdateDeviceNote(ApplicationDbContext context, int userId, int deviceId, DeviceNoteView deviceNoteView);

        /// <summary>
        /// Updates groupNote
        /// </summary>
        /// <param name="context">Database context</param>
        /// <param name="userId">The user adding the note</param>
        /// <param name="deviceId">Id of the group that should get a note</param>
        /// <param name="groupNoteView">The actual note data</param>
        (GroupNote oldGroupNote, GroupNote groupNote) UpdateGroupNote(ApplicationDbContext context, int userId, int deviceId, GroupNoteView groupNoteView);

        /// <summary>
        /// Gets deviceNotes for specified device ids
        /// </summary>
        /// <param name="context">Database context</param>
        /// <param name="deviceIds">List of ids of devices for which the notes should be fetched</param>
        /// <param name="query">Search query</param>
        /// <param name="sortProperty">Name of property to sort</param>
        /// <param name="sortAsc">Is order to sort is ascending</param>
        /// <param name="skip">Number of device notes that should be skipped</param>
        /// <param name="take">Number of device notes that should be taken</param>
        PaginatedItems<DeviceNote> GetNotesByDeviceId(ApplicationDbContext context, int[] deviceIds, string query, string sortProperty, bool sortAsc, int skip, int take);

        /// <summary>
        /// Gets groupNotes for specified group id
        /// </summary>
        /// <param name="context">Database context</param>
        /// <param name="groupId">Id of group for which the notes should be fetched</param>
        /// <param name="query">Search query</param>
        /// <param name="sortProperty">Name of property to sort</param>
        /// <param name="sortAsc">Is order to sort is ascending</param>
        /// <param name="skip">Number of device notes that should be skipped</param>
        /// <param name="take">Number of device notes that should be taken</param>
        PaginatedItems<GroupNote> GetNotesByGroupId(ApplicationDbContext context, int? groupId, string query, string sortProperty, bool sortAsc, int skip, int take);
    }
}

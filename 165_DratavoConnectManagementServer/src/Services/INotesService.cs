using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Contract for creating, editing, deleting and searching notes on single devices and on device
/// groups.
/// </summary>
public interface INotesService
{
    /// <summary>
    /// Deletes a device note by its identifier.
    /// </summary>
    /// <param name="context">Database context.</param>
    /// <param name="deviceNoteId">The unique identifier of the device note to delete.</param>
    void DeleteDeviceNote(ApplicationDbContext context, int deviceNoteId);

    /// <summary>
    /// Deletes a group note by its identifier.
    /// </summary>
    /// <param name="context">Database context.</param>
    /// <param name="groupNoteId">The unique identifier of the group note to delete.</param>
    void DeleteGroupNote(ApplicationDbContext context, int groupNoteId);

    /// <summary>
    /// Creates a device note and returns its view.
    /// </summary>
    /// <param name="context">Database context.</param>
    /// <param name="userId">Identifier of the user authoring the note.</param>
    /// <param name="userName">Display name of the user authoring the note.</param>
    /// <param name="deviceId">Identifier of the device receiving the note.</param>
    /// <param name="deviceNoteView">View containing the note title and description.</param>
    /// <returns>The created device note view with generated identifier.</returns>
    DeviceNoteView AddDeviceNote(ApplicationDbContext context, int userId, string userName, int deviceId, DeviceNoteView deviceNoteView);

    /// <summary>
    /// Creates a group note on a device group and returns its view.
    /// </summary>
    /// <param name="context">Database context.</param>
    /// <param name="userId">Identifier of the user authoring the note.</param>
    /// <param name="userName">Display name of the user authoring the note.</param>
    /// <param name="groupId">Identifier of the group receiving the note.</param>
    /// <param name="groupNote">View containing the note title and description.</param>
    /// <returns>The created group note view with generated identifier.</returns>
    GroupNoteView AddGroupNote(ApplicationDbContext context, int userId, string userName, int groupId, GroupNoteView groupNote);

    /// <summary>
    /// Applies updates to a device note and returns the updated view.
    /// </summary>
    /// <param name="context">Database context.</param>
    /// <param name="userId">Identifier of the user editing the note.</param>
    /// <param name="userName">Display name of the user editing the note.</param>
    /// <param name="deviceId">Identifier of the device owning the note.</param>
    /// <param name="deviceNoteView">View containing the note identifier and fields to update.</param>
    /// <returns>The updated device note view as reflected in the database context.</returns>
    DeviceNoteView UpdateDeviceNote(ApplicationDbContext context, int userId, string userName, int deviceId, DeviceNoteView deviceNoteView);

    /// <summary>
    /// Applies updates to a group note and returns the updated view.
    /// </summary>
    /// <param name="context">Database context.</param>
    /// <param name="userId">Identifier of the user editing the note.</param>
    /// <param name="userName">Display name of the user editing the note.</param>
    /// <param name="groupId">Identifier of the group owning the note.</param>
    /// <param name="groupNoteView">View containing the note identifier and fields to update.</param>
    /// <returns>The updated group note view as reflected in the database context.</returns>
    GroupNoteView UpdateGroupNote(ApplicationDbContext context, int userId, string userName, int groupId, GroupNoteView groupNoteView);

    /// <summary>
    /// Searches device notes for a device with optional filtering, sorting, and pagination, returning a page of note summaries and counts.
    /// </summary>
    /// <param name="context">Database context.</param>
    /// <param name="deviceId">Identifier of the device whose notes are retrieved.</param>
    /// <param name="query">Search string; single-word queries match the note title, multi-word queries are split into tokens matched as case-insensitive substrings and combined with OR.</param>
    /// <param name="sortProperty">Optional note property name returned by SortHelpers.GetDeviceNoteProperties used to order results; ignored if null or invalid.</param>
    /// <param name="sortAsc">True to sort ascending, false to sort descending.</param>
    /// <param name="skip">Number of matched records to skip before taking the page.</param>
    /// <param name="take">Maximum number of records to include in the returned page.</param>
    /// <returns>A PaginatedItems containing the requested page of DeviceNoteView and the counts TotalItemCount, QueryItemCount, and RemainingItemCount.</returns>
    PaginatedItems<DeviceNoteView> GetDeviceNotes(ApplicationDbContext context, int deviceId, string? query, string? sortProperty, bool sortAsc, int skip, int take);

    /// <summary>
    /// Searches notes for a group, applies optional filtering, sorting, and pagination, and returns a page of group note summaries with counts.
    /// </summary>
    /// <param name="context">Database context.</param>
    /// <param name="groupId">Identifier of the device group whose notes are requested.</param>
    /// <param name="query">Search string; single-word queries match the note title, multi-word queries are split into tokens matched as OR substring matches in titles.</param>
    /// <param name="sortProperty">Optional property name to sort by (property names from SortHelpers.GetGroupNoteProperties); when null, no sorting is applied.</param>
    /// <param name="sortAsc">True to sort in ascending order, false for descending.</param>
    /// <param name="skip">Number of matched records to skip before taking the page.</param>
    /// <param name="take">Maximum number of records to include in the returned page.</param>
    /// <returns>A paginated set of group note summaries with total item count, the count matching the query, and the remaining item count after the current page.</returns>
    PaginatedItems<GroupNoteView> GetGroupNotes(ApplicationDbContext context, int groupId, string? query, string? sortProperty, bool sortAsc, int skip, int take);

    /// <summary>
    /// Searches notes for the members of a group and returns a page of their note views plus pagination counts.
    /// </summary>
    /// <param name="context">Database context.</param>
    /// <param name="groupId">Identifier of the device group to inspect for member notes.</param>
    /// <param name="query">Search text applied to note titles (single-word queries match exactly; multi-word queries are split into OR-matched tokens).</param>
    /// <param name="sortProperty">Note property name to sort by (e.g., "deviceName"); when null, no explicit sorting is applied.</param>
    /// <param name="sortAsc">True to sort ascending; false to sort descending.</param>
    /// <param name="skip">Number of matched records to skip before taking the page.</param>
    /// <param name="take">Maximum number of records to include in the page.</param>
    /// <returns>A paginated collection containing DeviceNoteView items for the requested page and the total, queried, and remaining item counts.</returns>
    PaginatedItems<DeviceNoteView> GetGroupMemberNotes(ApplicationDbContext context, int groupId, string? query, string? sortProperty, bool sortAsc, int skip, int take);
}

/*
 * Reads, creates, updates and deletes notes attached to devices and to groups. Each public method
 * works on the ApplicationDbContext the caller passes in, rather than one it holds. The two
 * listing methods narrow a note set by owner and turn optional search text into a filter
 * expression. They hand that filter, with the sort and paging settings, to the Paginate extension.
 * The write methods fill entities from a view object, stamp EditDate with the current UTC time and
 * call SaveChanges; updates keep a Clone of the stored values so callers get both old and new.
 */
using System.Linq.Expressions;

using Microsoft.EntityFrameworkCore;

using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;

using static Dratavo.Connect.ManagementServer.WebEntities.ErrorCode;

namespace Dratavo.Connect.ManagementServer.Services.Database;

#region Types

public class NotesDatabaseService : INotesDatabaseService {
    #region Main methods
    /// <summary>
    /// A null deviceIds skips the device filter and lists notes of every device, while an empty
    /// array matches no note because Contains finds nothing in it.
    /// </summary>
    public PaginatedItems<DeviceNote> GetNotesByDeviceId(ApplicationDbContext context, int[] deviceIds, string? query, string? sortProperty, bool sortAsc, int skip, int take) {
        IQueryable<DeviceNote> notesQuery = context.DeviceNotes.AsQueryable();
        if (deviceIds != null) {
            notesQuery = notesQuery.Where(x => deviceIds.AsEnumerable().Contains(x.DeviceId));
        }

        var isSortByUser = false;
        var sortByUserKeySelector = "";
        Expression<Func<DeviceNote, bool>>? notesExpressionQuery = GetDeviceNotesQueryExpression(query);
        // Only the exact, case-sensitive value "userName" switches to sorting by user. Substring
        // cuts at the index of "Name" (4), so "userName" becomes "user", and the flag and the
        // "UserName" key selector go to Paginate with it. Any other sortProperty is passed through
        // unchanged.
        if (sortProperty != null && sortProperty.Equals("userName")) {
            sortProperty = sortProperty.Substring(0, sortProperty.IndexOf("Name"));
            isSortByUser = true;
            sortByUserKeySelector = "UserName";
        }

        return notesQuery.Paginate(skip, take, notesExpressionQuery, sortProperty, sortAsc, isSortByUser, sortByUserKeySelector);
    }

    /// <summary>
    /// Takes one optional group id; when it has no value, notes of every group are listed.
    /// </summary>
    public PaginatedItems<GroupNote> GetNotesByGroupId(ApplicationDbContext context, int? groupId, string? query, string? sortProperty, bool sortAsc, int skip, int take) {
        IQueryable<GroupNote> notesQuery = context.GroupNotes.AsQueryable();
        if (groupId.HasValue) {
            notesQuery = notesQuery.Where(x => x.GroupId == groupId);
        }
        Expression<Func<GroupNote, bool>>? notesExpressionQuery = GetGroupNotesQueryExpression(query);
        var isSortByUser = false;
        var sortByUserKeySelector = "";
        // Same user-sort rewrite as in GetNotesByDeviceId: "userName" becomes "user", with the
        // "UserName" key selector.
        if (sortProperty != null && sortProperty.Equals("userName")) {
            sortProperty = sortProperty.Substring(0, sortProperty.IndexOf("Name"));
            isSortByUser = true;
            sortByUserKeySelector = "UserName";
        }

        return notesQuery.Paginate(skip, take, notesExpressionQuery, sortProperty, sortAsc, isSortByUser, sortByUserKeySelector);
    }

    /// <summary>
    /// Returns null when no note has the id; SaveChanges is still called in that case but has no
    /// deletion from this method to store.
    /// </summary>
    public DeviceNote? DeleteDeviceNote(ApplicationDbContext context, int deviceNoteId) {
        DeviceNote? deviceNote = context.DeviceNotes.Find(deviceNoteId);
        if (deviceNote != null) {
            // Remove marks the tracked note Deleted, and its Entity is that same object, so the
            // caller gets the note's values as they were before deletion.
            deviceNote = context.DeviceNotes.Remove(deviceNote).Entity;
        }

        context.SaveChanges();
        return deviceNote;
    }

    /// <summary>
    /// Works like DeleteDeviceNote for group notes, returning null for an unknown id.
    /// </summary>
    public GroupNote? DeleteGroupNote(ApplicationDbContext context, int groupNoteId) {
        GroupNote? groupNote = context.GroupNotes.Find(groupNoteId);
        if (groupNote != null) {
            groupNote = context.GroupNotes.Remove(groupNote).Entity;
        }

        context.SaveChanges();
        return groupNote;
    }

    public DeviceNote AddDeviceNote(ApplicationDbContext context, int userId, int deviceId, DeviceNoteView deviceNoteView) {
        if (deviceNoteView == null) {
            throw new InvalidArgumentException(NotesNullDeviceNoteView, nameof(deviceNoteView));
        }

        // The entity is made through the set's CreateProxy instead of new and then filled field by
        // field; Id is left unset here.
        DeviceNote deviceNote = context.DeviceNotes.CreateProxy();
        deviceNote.Description = deviceNoteView.Description;
        deviceNote.DeviceId = deviceId;
        deviceNote.EditDate = DateTimeOffset.UtcNow;
        deviceNote.Icon = deviceNoteView.Icon;
        deviceNote.Subject = deviceNoteView.Subject;
        deviceNote.UserId = userId;
        context.DeviceNotes.Add(deviceNote);
        context.SaveChanges();
        return deviceNote;
    }

    public GroupNote AddGroupNote(ApplicationDbContext context, int userId, int groupId, GroupNoteView groupNoteView) {
        if (groupNoteView == null) {
            throw new InvalidArgumentException(NotesNullGroupNoteView, nameof(groupNoteView));
        }

        // Mirrors AddDeviceNote, with GroupId taken from the argument rather than the view.
        GroupNote groupNote = context.GroupNotes.CreateProxy();
        groupNote.Description = groupNoteView.Description;
        groupNote.GroupId = groupId;
        groupNote.EditDate = DateTimeOffset.UtcNow;
        groupNote.Icon = groupNoteView.Icon;
        groupNote.Subject = groupNoteView.Subject;
        groupNote.UserId = userId;
        context.GroupNotes.Add(groupNote);
        context.SaveChanges();
        return groupNote;
    }

    /// <summary>
    /// Throws InvalidArgumentException on a null view and EntityNotFoundException for an unknown
    /// id, both before anything changes. DeviceId is kept, while UserId is replaced by the editing
    /// user.
    /// </summary>
    public (DeviceNote, DeviceNote) UpdateDeviceNote(ApplicationDbContext context, int userId, int deviceNoteId, DeviceNoteView deviceNoteView) {
        if (deviceNoteView == null) {
            throw new InvalidArgumentException(NotesNullDeviceNoteView, nameof(deviceNoteView));
        }

        DeviceNote? dbDeviceNote = context.DeviceNotes.Find(deviceNoteId);
        if (dbDeviceNote == null) {
            throw new EntityNotFoundException(NotFoundDeviceNote, deviceNoteId, $"Invalid device note id '{deviceNoteId}'");
        }
        // The copy must be taken before the assignments below, because dbDeviceNote is the tracked
        // instance and is changed in place. The result tuple is (updated note, prior values).
        var oldDeviceNote = Clone(dbDeviceNote);
        dbDeviceNote.Description = deviceNoteView.Description;
        dbDeviceNote.EditDate = DateTimeOffset.UtcNow;
        dbDeviceNote.Icon = deviceNoteView.Icon;
        dbDeviceNote.Subject = deviceNoteView.Subject;
        dbDeviceNote.UserId = userId;
        context.SaveChanges();
        return (dbDeviceNote, oldDeviceNote);
    }

    /// <summary>
    /// Same flow as UpdateDeviceNote for group notes; GroupId is left unchanged.
    /// </summary>
    public (GroupNote, GroupNote) UpdateGroupNote(ApplicationDbContext context, int userId, int groupNoteId, GroupNoteView? groupNoteView) {
        if (groupNoteView == null) {
            throw new InvalidArgumentException(NotesNullGroupNoteView, nameof(groupNoteView));
        }

        GroupNote? dbGroupNote = context.GroupNotes.Find(groupNoteId);
        if (dbGroupNote == null) {
            throw new EntityNotFoundException(NotFoundDeviceGroupNote, groupNoteId, $"Invalid group note id '{groupNoteId}'");
        }
        var oldGroupNote = Clone(dbGroupNote);
        dbGroupNote.Description = groupNoteView.Description;
        dbGroupNote.EditDate = DateTimeOffset.UtcNow;
        dbGroupNote.Icon = groupNoteView.Icon;
        dbGroupNote.Subject = groupNoteView.Subject;
        dbGroupNote.UserId = userId;
        context.SaveChanges();
        return (dbGroupNote, oldGroupNote);
    }
    #endregion

    #region Support methods
    /// <summary>
    /// A null or empty query gives no filter. Otherwise a note matches when the text occurs in its
    /// Subject or its Description; for example, "disk" matches a note titled "disk full".
    /// </summary>
    private Expression<Func<DeviceNote, bool>>? GetDeviceNotesQueryExpression(string? query) => !string.IsNullOrEmpty(query) ? note => note.Subject.Contains(query) || note.Description.Contains(query) : null;

    private Expression<Func<GroupNote, bool>>? GetGroupNotesQueryExpression(string? query) => !string.IsNullOrEmpty(query) ? note => note.Subject.Contains(query) || note.Description.Contains(query) : null;

    /// <summary>
    /// Builds a plain instance with new() rather than CreateProxy and copies only the scalar
    /// fields; it is never added to the context, so SaveChanges does not store it.
    /// </summary>
    private static DeviceNote Clone(DeviceNote x) => new() {
        Id = x.Id,
        Description = x.Description,
        DeviceId = x.DeviceId,
        EditDate = x.EditDate,
        Icon = x.Icon,
        Subject = x.Subject,
        UserId = x.UserId
    };

    private static GroupNote Clone(GroupNote x) => new() {
        Id = x.Id,
        Description = x.Description,
        GroupId = x.GroupId,
        EditDate = x.EditDate,
        Icon = x.Icon,
        Subject = x.Subject,
        UserId = x.UserId
    };
    #endregion
}
#endregion

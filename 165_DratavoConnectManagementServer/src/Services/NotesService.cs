/*
 * Turns note requests for devices and device groups into calls on the notes database service, and
 * builds DeviceNoteView or GroupNoteView results and audit entries from them. Read methods return
 * one page of views, with the total count copied from the database result. Group views also carry
 * the group's full path, which is fetched one group at a time through the device group service.
 * Add and update check Subject and Description first, then write, then record an audit entry with
 * the device or group name. Delete and update look up that name after the database call, using the
 * DeviceId or GroupId of the returned note.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Serilog;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Database;
using Microsoft.EntityFrameworkCore;

namespace Dratavo.Connect.ManagementServer.Services
{
    public class NotesService : INotesService
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        public NotesService(INotesDatabaseService notesDatabaseService, IDevicesDatabaseService devicesDatabaseService,
            IAuditLoggingService auditLoggingService, IDeviceGroupService deviceGroupService)
        {
            NotesDatabaseService = notesDatabaseService;
            DevicesDatabaseService = devicesDatabaseService;
            AuditLoggingService = auditLoggingService;
            DeviceGroupService = deviceGroupService;
        }

        private INotesDatabaseService NotesDatabaseService { get; }
        private IDevicesDatabaseService DevicesDatabaseService { get; }
        private IDeviceGroupService DeviceGroupService { get; }
        private IAuditLoggingService AuditLoggingService { get; }

        /// <summary>
        /// Pages the notes of one device by wrapping its id in a one-element array for
        /// GetNotesByDeviceId, the same call GetGroupMemberNotes makes with many ids; query, sort
        /// and skip/take are passed through unchanged.
        /// </summary>
        public PaginatedItems<DeviceNoteView> GetDeviceNotes(ApplicationDbContext context, int deviceId, string query,
            string sortProperty, bool sortAsc, int skip, int take)
        {
            var paginatedNotes = NotesDatabaseService.GetNotesByDeviceId(context, new [] { deviceId }, query, sortProperty, sortAsc, skip, take);
            // Only the page's items are converted, while TotalCount comes from the database
            // result, so the caller can page past the items it holds.
            var deviceNotes = paginatedNotes.Items.Select(x => new DeviceNoteView(x)).ToList();
            return new PaginatedItems<DeviceNoteView>
            {
                Items = deviceNotes,
                TotalCount = paginatedNotes.TotalCount
            };
        }

        public PaginatedItems<GroupNoteView> GetGroupNotes(ApplicationDbContext context, int groupId, string query,
            string sortProperty, bool sortAsc, int skip, int take)
        {
            var paginatedNotes = NotesDatabaseService.GetNotesByGroupId(context, groupId, query, sortProperty, sortAsc, skip, take);
            // Each note on the page costs one path lookup, so a page of 20 notes makes 20
            // GetDeviceGroupFullPaths calls, and one note whose group has no path makes the whole
            // call throw InvalidOperationException.
            var groupNoteViews = ConvertGroupNotesToGroupNoteViews(context, paginatedNotes.Items);

            return new PaginatedItems<GroupNoteView>
            {
                Items = groupNoteViews,
                TotalCount = paginatedNotes.TotalCount
            };
        }

        /// <summary>
        /// Lists the notes of the group's member devices, not notes on the group itself, and
        /// returns them as device note views.
        /// </summary>
        public PaginatedItems<DeviceNoteView> GetGroupMemberNotes(ApplicationDbContext context, int groupId,
            string query, string sortProperty, bool sortAsc, int skip, int take)
        {
            // Only devices returned by FindActiveDevicesByGroupId contribute ids, so notes of
            // other devices are not listed; paging and the total count cover the combined notes of
            // all these devices.
            var deviceIds = DevicesDatabaseService.FindActiveDevicesByGroupId(context, groupId)
                .Select(x => x.Id)
                .ToArray();

            var paginatedNotes = NotesDatabaseService.GetNotesByDeviceId(context, deviceIds, query, sortProperty, sortAsc, skip, take);
            var deviceNotes = paginatedNotes.Items.Select(x => new DeviceNoteView(x)).ToList();

            return new PaginatedItems<DeviceNoteView>
            {
                Items = deviceNotes,
                TotalCount = paginatedNotes.TotalCount
            };
        }

        /// <summary>
        /// The deleted note returned by the database call supplies the DeviceId for the name
        /// lookup.
        /// </summary>
        public void DeleteDeviceNote(ApplicationDbContext context, int deviceNoteId)
        {
            var deletedDeviceNote = NotesDatabaseService.DeleteDeviceNote(context, deviceNoteId);
            var device = DevicesDatabaseService.FindActiveDeviceById(context, deletedDeviceNote.DeviceId);
            // device?.Name passes a null name to the audit log when no active device with that id
            // is found, so deleting a note of a device that is no longer active is still audited
            // instead of failing here.
            AuditLoggingService.DeviceNoteDeleted(deviceNoteId, deletedDeviceNote, device?.Name);
        }

        /// <summary>
        /// Same sequence as DeleteDeviceNote, with the group name taken from
        /// DeviceGroupService.FindById and null if no group is found.
        /// </summary>
        public void DeleteGroupNote(ApplicationDbContext context, int groupNoteId)
        {
            var deletedGroupNote = NotesDatabaseService.DeleteGroupNote(context, groupNoteId);
            var deviceGroup = DeviceGroupService.FindById(context, deletedGroupNote.GroupId);
            AuditLoggingService.GroupNoteDeleted(groupNoteId, deletedGroupNote, deviceGroup?.GroupName);
        }

        /// <summary>
        /// Creates a note on an active device and returns a view built from the stored note
        /// returned by the database service, not from the input view.
        /// </summary>
        public DeviceNoteView AddDeviceNote(ApplicationDbContext context, int userId, string userName, int deviceId,
            DeviceNoteView deviceNoteView)
        {
            // Subject must contain a non-whitespace character, so null, "" and "   " are all
            // rejected; Description is only checked for null, so an empty description "" is
            // accepted.
            if (string.IsNullOrWhiteSpace(deviceNoteView.Subject))
            {
                throw new InvalidArgumentException(ErrorCode.NotesNullOrEmptyDeviceNoteSubject, "Subject", $"Empty or Null device note subject '{deviceId}'");
            }
            
            if (deviceNoteView.Description == null)
            {
                throw new InvalidArgumentException(ErrorCode.NotesNullDeviceNoteDescription, "Description");
            }

            // The device is checked after input validation and before writing, so an unknown or
            // inactive device id raises EntityNotFoundException before AddDeviceNote is called.
            var device = DevicesDatabaseService.FindActiveDeviceById(context, deviceId);
            if (device is null)
            {
                throw new EntityNotFoundException(ErrorCode.NotFoundDevice, deviceId, $"Invalid device id '{deviceId}'");
            }

            var note = NotesDatabaseService.AddDeviceNote(context, userId, deviceId, deviceNoteView);
            // The audit entry uses the id of the stored note returned by AddDeviceNote.
            AuditLoggingService.DeviceNoteCreated(note.Id, note, device.Name);
            return new DeviceNoteView(note);
        }

        /// <summary>
        /// Mirrors AddDeviceNote for groups, with the same Subject and Description rules; the
        /// returned view also needs the group's full path.
        /// </summary>
        public GroupNoteView AddGroupNote(ApplicationDbContext context, int userId, string userName, int groupId,
            GroupNoteView groupNoteView)
        {
            if (string.IsNullOrWhiteSpace(groupNoteView.Subject))
            {
                throw new InvalidArgumentException(ErrorCode.NotesNullOrEmptyGroupNoteSubject, "Subject", $"Empty or Null group note subject '{groupId}'");
            }
            
            if (groupNoteView.Description == null)
            {
                throw new InvalidArgumentException(ErrorCode.NotesNullDeviceNoteDescription, "Description");
            }

            var group = DeviceGroupService.FindById(context, groupId);
            if (group is null)
            {
                throw new EntityNotFoundException(ErrorCode.GroupNotFound, groupId, $"Invalid device group id '{groupId}'");
            }

            var note = NotesDatabaseService.AddGroupNote(context, userId, groupId, groupNoteView);
            // Throws InvalidOperationException if the device group service returns no path for
            // this id.
            var groupFullPath = GetGroupPathByGroupId(groupId);
            AuditLoggingService.GroupNoteCreated(note.Id, note, group.GroupName);
            return new GroupNoteView(note, groupFullPath);
        }

        /// <summary>
        /// Unlike the add methods, the device is not checked before the write; the database call
        /// returns a pair, the updated note and originalDeviceNote, and both go to the audit entry.
        /// </summary>
        public DeviceNoteView UpdateDeviceNote(ApplicationDbContext context, int userId, string userName,
            int deviceNoteId, DeviceNoteView deviceNoteView)
        {
            if (string.IsNullOrWhiteSpace(deviceNoteView.Subject))
            {
                throw new InvalidArgumentException(ErrorCode.NotesNullOrEmptyDeviceNoteSubject, "Subject", $"Empty or Null device note subject '{deviceNoteId}'");
            }

            if (deviceNoteView.Description == null)
            {
                throw new InvalidArgumentException(ErrorCode.NotesNullDeviceNoteDescription, "Description");
            }

            var (deviceNote, originalDeviceNote) = NotesDatabaseService.UpdateDeviceNote(context, userId, deviceNoteId, deviceNoteView);
            // The device is found by the note's own DeviceId; a missing or inactive device gives a
            // null name in the audit entry rather than an error.
            var device = DevicesDatabaseService.FindActiveDeviceById(context, deviceNote.DeviceId);
            AuditLoggingService.DeviceNoteUpdated(deviceNoteId, deviceNote, originalDeviceNote, device?.Name);
            return new DeviceNoteView(deviceNote);
        }

        /// <summary>
        /// Same order as UpdateDeviceNote, after which the group's full path is fetched for the
        /// returned view.
        /// </summary>
        public GroupNoteView UpdateGroupNote(ApplicationDbContext context, int userId, string userName,
            int groupNoteId, GroupNoteView groupNoteView)
        {
            if (string.IsNullOrWhiteSpace(groupNoteView.Subject))
            {
                throw new InvalidArgumentException(ErrorCode.NotesNullOrEmptyGroupNoteSubject, "Subject", $"Empty or Null group note subject '{groupNoteId}'");
            }

            if (groupNoteView.Description == null)
            {
                throw new InvalidArgumentException(ErrorCode.NotesNullDeviceNoteDescription, "Description");
            }

            var (groupNote, originalGroupNote) = NotesDatabaseService.UpdateGroupNote(context, userId, groupNoteId, groupNoteView);
            var group = DeviceGroupService.FindById(context, groupNote.GroupId);
            AuditLoggingService.GroupNoteUpdated(groupNoteId, groupNote, originalGroupNote, group?.GroupName);

            // The path comes from the stored note's GroupId, and this lookup runs only after the
            // audit entry is written.
            var groupFullPath = GetGroupPathByGroupId(groupNote.GroupId);

            return new GroupNoteView(groupNote, groupFullPath);
        }

        /// <summary>
        /// Builds views one note at a time in page order, so the sort order from the database is
        /// kept.
        /// </summary>
        private IList<GroupNoteView> ConvertGroupNotesToGroupNoteViews(ApplicationDbContext context,
            IList<GroupNote> groupNotes)
        {
            var groupNoteViews = new List<GroupNoteView>();

            foreach (var groupNote in groupNotes)
            {
                var groupFullPath = GetGroupPathByGroupId(groupNote.GroupId);
                groupNoteViews.Add(new GroupNoteView(groupNote, groupFullPath));
            }

            return groupNoteViews;
        }

        /// <summary>
        /// Asks the device group service for the full paths of a one-element id set and picks this
        /// id out of the returned map.
        /// </summary>
        private string GetGroupPathByGroupId(int groupId)
        {
            if (DeviceGroupService.GetDeviceGroupFullPaths(new[] { groupId })
                .TryGetValue(groupId, out var groupFullPath))
            {
                return groupFullPath;
            }

            // Thrown when the returned map has no entry for the id, so no group view is ever built
            // without a path.
            throw new InvalidOperationException($"Cannot get group path for {groupId}");
        }
    }
}

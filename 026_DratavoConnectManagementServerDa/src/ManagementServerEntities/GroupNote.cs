/*
 * Holds a note on a device group, keyed by GroupId, with subject, description, icon, edit time and
 * the editing user's ID plus that user's object.
 */
using System;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;

namespace Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities
{
    public class GroupNote : IDatabaseEntity

    {
        public int Id { get; set; }

        public string? Description { get; set; }

        public int GroupId { get; set; }

        public DateTimeOffset EditDate { get; set; }

        public string? Icon { get; set; }

        public string? Subject { get; set; }

        public int UserId { get; set; }
        public virtual SecurityUser User { get; set; } = null!;
    }
}

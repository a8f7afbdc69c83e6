/*
 * Stores a note on a device group with subject, description, icon, edit time and user. Unlike
 * DeviceNote, GroupId has no navigation and User carries no JsonIgnore, so a loaded User is
 * serialized with the note.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;

namespace Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities
{
    public class GroupNote : IDatabaseEntity
    {
        public int              Id                  { get; set; }
        
        public string           Description         { get; set; }
        
        public int              GroupId             { get; set; }
        
        public DateTimeOffset   EditDate            { get; set; }
        
        public string           Icon                { get; set; }
        
        public string           Subject             { get; set; }
        
        public int              UserId              { get; set; }

        public virtual          SecurityUser        User                { get; set; }
    }
}

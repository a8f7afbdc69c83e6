/*
 * Stores a note attached to a device: subject, description, icon, last edit time and the UserId it
 * is tied to. DeviceId and UserId back the Device and User navigations at the bottom.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using System.Text.Json.Serialization;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;

namespace Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities
{
    public class DeviceNote : IDatabaseEntity
    {
        public                  int             Id                          { get; set; }
        
        public                  string          Description                 { get; set; }
        
        public                  int             DeviceId                    { get; set; }
        
        /// <summary>
        /// DateTimeOffset keeps the offset along with the edit time, so the stored moment does not
        /// depend on the server's local zone.
        /// </summary>
        public                  DateTimeOffset  EditDate                    { get; set; }
        public                  string          Icon                        { get; set; }
        
        public                  string          Subject                     { get; set; }
        
        public                  int             UserId                      { get; set; }

        /// <summary>
        /// Both navigations carry JsonIgnore, so a serialized note exposes only DeviceId and
        /// UserId, not the loaded device or user.
        /// </summary>
        [JsonIgnore]
        public virtual          Device          Device                      { get; set; }
        
        [JsonIgnore]
        public virtual          SecurityUser    User                        { get; set; }
    }
}

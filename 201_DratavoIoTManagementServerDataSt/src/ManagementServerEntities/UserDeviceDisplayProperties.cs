using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using System.ComponentModel.DataAnnotations;

namespace Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities
{
    /// <summary>
    /// Class to store display properties of a device for a SecurityUser
    /// </summary>
    public class UserDeviceDisplayProperties : IDatabaseEntity
    {
        /// <summary>
        /// Id of the entity.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Unique identification for Device Display Property
        /// Ex. propertycode example IoT.Status
        /// </summary>
        [MaxLength(255)]
        public string PropertyCode { get; set; }

        /// <summary>
        /// User Id
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// User navigation property object
        /// </summary>
        public virtual SecurityUser User { get; set; }
    }
}

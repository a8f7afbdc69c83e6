using System.ComponentModel.DataAnnotations.Schema;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.IoT.ManagementServer.DataStructures.Permissions
{
    /// <summary>
    /// Class to store IOT-Server permissions.
    /// </summary>
    public class RolePermission : IDatabaseEntity
    {
        /// <summary>
        /// Database Id
        /// </summary>
        public int                         Id               { get; set; }

        /// <summary>
        /// Access level to the item type permitted for the assigned user or group.
        /// </summary>
        public FunctionPermissions         AccessLevel      { get; set; }

        /// <summary>
        /// type of permission
        /// </summary>
        public PermissionTypes             PermissionType   { get; set; }

        /// <summary>
        /// Database Id of the associated security role
        /// </summary>
        public int                         RoleId           { get; set; }

        /// <summary>
        /// Navigation property to Permission entity
        /// </summary>
        public virtual Permission          Permission       { get; set; }

        /// <summary>
        /// Security role entity
        /// </summary>
        public virtual SecurityRole        Role             { get; set; }
    }
}

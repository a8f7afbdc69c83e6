using System.ComponentModel.DataAnnotations.Schema;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.IoT.ManagementServer.DataStructures.Permissions
{
    /// <summary>
    /// Class to store IOT-API session permissions.
    /// </summary>
    public class ApiClientPermission : IDatabaseEntity
    {
        /// <summary>
        /// Database Id
        /// </summary>
        public int                Id               { get; set; }

        /// <summary>
        /// Access level to the item type permitted to iot-api permissions.
        /// </summary>
        public FunctionPermissions         AccessLevel      { get; set; }

        /// <summary>
        /// type of permission
        /// </summary>
        public PermissionTypes    PermissionType   { get; set; }

        /// <summary>
        /// Foreign key of the owning API client; the permission applies to that client's sessions
        /// only.
        /// </summary>
        public int                ApiClientId      { get; set; }

        public virtual Permission       Permission       { get; set; }

        public virtual ApiClient        ApiClient        { get; set; }
    }
}

/*
 * Grants an API client an access level for one permission type, linking the client by ID and
 * carrying the Permission and ApiClient objects as well.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.Permissions
{
    public class ApiClientPermission : IDatabaseEntity
    {
        public int Id { get; set; }
        public FunctionPermissions AccessLevel { get; set; }
        public PermissionTypes PermissionType { get; set; }
        public int ApiClientId { get; set; }

        public virtual Permission Permission { get; set; } = null!;
        public virtual ManagementServerEntities.ApiClient ApiClient { get; set; } = null!;
    }
}

/*
 * Grants a security role an access level for one permission type, linking the role by ID and
 * carrying the Permission and Role objects.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.Permissions
{
    public class RolePermission : IDatabaseEntity
    {
        public int Id { get; set; }
        public FunctionPermissions AccessLevel { get; set; }
        public PermissionTypes PermissionType { get; set; }
        public int RoleId { get; set; }

        public virtual Permission Permission { get; set; } = null!;
        public virtual SecurityRole Role { get; set; } = null!;
    }
}

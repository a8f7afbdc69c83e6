namespace Dratavo.Connect.ManagementServer.DataStructures.Permissions
{
    /// <summary>
    /// Lookup row naming one permission type.
    /// </summary>
    public class Permission : IDatabaseEntity
    {
        public PermissionTypes PermissionType { get; set; }
        public int Id { get; set; }
    }
}

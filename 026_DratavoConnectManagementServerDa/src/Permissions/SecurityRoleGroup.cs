/*
 * Assigns a security role to a security group by their IDs, with both objects attached.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.Permissions
{
    public class SecurityRoleGroup : IDatabaseEntity
    {
        public int Id { get; set; }
        public int SecurityRoleId { get; set; }
        public int SecurityGroupId { get; set; }

        public virtual SecurityGroup SecurityGroup { get; set; } = null!;
        public virtual SecurityRole SecurityRole { get; set; } = null!;
    }
}

/*
 * Records a user's membership in a security group by their IDs, with both objects attached.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.Permissions
{
    public class SecurityUserGroup : IDatabaseEntity
    {
        public int Id { get; set; }
        public int SecurityUserId { get; set; }
        public int SecurityGroupId { get; set; }

        public virtual SecurityGroup SecurityGroup { get; set; } = null!;
        public virtual SecurityUser SecurityUser { get; set; } = null!;
    }
}

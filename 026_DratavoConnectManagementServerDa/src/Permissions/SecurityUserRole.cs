/*
 * Assigns a security role directly to a user by their IDs, with both objects attached.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.Permissions
{
    public class SecurityUserRole : IDatabaseEntity
    {
        public int Id { get; set; }
        public int SecurityUserId { get; set; }
        public int SecurityRoleId { get; set; }

        public virtual SecurityRole SecurityRole { get; set; } = null!;
        public virtual SecurityUser SecurityUser { get; set; } = null!;
    }
}

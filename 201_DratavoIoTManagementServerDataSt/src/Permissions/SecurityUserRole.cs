/*
 * Assigns a security role to a security user, one row per user and role pair, with navigations to
 * both ends.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.Permissions
{
    public class SecurityUserRole : IDatabaseEntity
    {
        public int          Id                  { get; set; }

        public int          SecurityUserId      { get; set; }

        public int          SecurityRoleId      { get; set; }

        /// <summary>
        /// Security role entity
        /// </summary>
        public virtual SecurityRole  SecurityRole    { get; set; }

        /// <summary>
        /// Security user entity
        /// </summary>
        public virtual SecurityUser  SecurityUser    { get; set; }
    }
}

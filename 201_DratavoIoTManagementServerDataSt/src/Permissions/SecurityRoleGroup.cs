namespace Dratavo.IoT.ManagementServer.DataStructures.Permissions
{
    /// <summary>
    /// Membership of a security group in a role, so group members inherit the role.
    /// </summary>
    public class SecurityRoleGroup : IDatabaseEntity
    {
        public int                Id                  { get; set; } //The database Id in RoleGroups table

        public int                SecurityRoleId      { get; set; }

        public int                SecurityGroupId     { get; set; }

        /// <summary>
        /// Security group entity
        /// </summary>
        public virtual SecurityGroup SecurityGroup    { get; set; }

        /// <summary>
        /// Navigation property to associated security role
        /// </summary>
        public virtual SecurityRole  SecurityRole     { get; set; }
    }
}

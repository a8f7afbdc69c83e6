/*
 * Links one security user to one security group by id, with navigations to both ends; a user in
 * several groups has one row per group.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.Permissions
{
    public class SecurityUserGroup : IDatabaseEntity
    {
        public int                                      Id                  { get; set; }

        /// <summary>
        /// SecurityUserId and SecurityGroupId are the ids behind the SecurityUser and SecurityGroup
        /// navigations.
        /// </summary>
        public int                                      SecurityUserId      { get; set; }

        public int                                      SecurityGroupId     { get; set; }

        /// <summary>
        /// Security group entity
        /// </summary>
        public virtual SecurityGroup                    SecurityGroup       { get; set; }

        /// <summary>
        /// Security user entity
        /// </summary>
        public virtual SecurityUser                     SecurityUser        { get; set; }
    }
}

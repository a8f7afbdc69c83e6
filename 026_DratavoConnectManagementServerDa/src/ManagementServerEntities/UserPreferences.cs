/*
 * Database entity storing one named preference value, as a string, for a user.
 */
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;

namespace Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities
{
    public class UserPreferences : IDatabaseEntity
    {
        public int Id { get; set; }

        public int UserId { get; set; }

        public string PropertyName { get; set; }

        public string PropertyValue { get; set; }

        public virtual SecurityUser User { get; set; }
    }
}

/*
 * Pairs a user id with role details; the constructor starts with an empty role list and id 0,
 * which Json.NET can overwrite through the private setters.
 */
using Newtonsoft.Json;
using Dratavo.Identity.Resources.Model.RoleDetails;

namespace Dratavo.Identity.Resources.Model.UserRoles
{
    public class UserRoles
    {
        public UserRoles()
        {
            Roles = new List<RoleDetails.RoleDetails>();
            this.UserId = 0;
        }

        [JsonProperty]
        public int UserId { get; private set; }

        [JsonProperty]
        public List<RoleDetails.RoleDetails> Roles { get; private set; }
    }
}

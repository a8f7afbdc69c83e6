/*
 * Reference-id form of UserRoles; it starts with an empty string id and an empty role list, so
 * neither is null before deserialization.
 */
using Newtonsoft.Json;
using Dratavo.Identity.Resources.Model.RoleDetails;

namespace Dratavo.Identity.Resources.Model.UserRoles
{
    public class UserRolesV2
    {
        public UserRolesV2()
        {
            Roles = new List<RoleDetailsV2>();
            UserReferenceId = string.Empty;
        }

        [JsonProperty]
        public string UserReferenceId  { get; private set; }

        [JsonProperty]
        public List<RoleDetailsV2> Roles { get; private set; }
    }
}

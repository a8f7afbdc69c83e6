/*
 * Reference-id form of user role assignments; the role list starts empty, but UserReferenceId
 * stays null until deserialization sets it.
 */
using Newtonsoft.Json;

namespace Dratavo.Identity.Resources.Model.UserRolesApiResponse
{
    public class UserRolesApiResponseV2
    {
        public UserRolesApiResponseV2()
        {
            AssignedRolesReferenceIds = new List<string>();
        }

        [JsonProperty]
        public string UserReferenceId { get; private set; }

        [JsonProperty]
        public List<string> AssignedRolesReferenceIds { get; private set; }
    }
}

/*
 * User id with assigned role ids; the list starts empty, while UserId stays 0 until Json.NET sets
 * it.
 */
using Newtonsoft.Json;

namespace Dratavo.Identity.Resources.Model.UserRolesApiResponse
{
    public class UserRolesApiResponse
    {
        public UserRolesApiResponse()
        {
            AssignedRolesIds = new List<int>();
        }

        [JsonProperty]
        public int UserId { get; private set; }

        [JsonProperty]
        public List<int> AssignedRolesIds { get; private set; }
    }
}

/*
 * Response holding a RolesV2 list, created in the constructor and filled through the private
 * setter marked JsonProperty.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Dratavo.Identity.Resources.Model.Roles;

namespace Dratavo.Identity.Resources.Model.ApplicationRolesApiResponse
{
    public class ApplicationRolesApiResponseV2
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ApplicationRolesApiResponseV2()
        {
            // If incoming JSON has no Roles field, the list stays this empty instance instead of
            // null.
            Roles = new List<RolesV2>();
        }
        /// <summary>
        /// All roles.
        /// </summary>
        [JsonProperty]
        public List<RolesV2> Roles { get; private set; }
    }
}

/*
 * Response holding a list of Roles that starts empty, so a new instance never exposes null.
 */
namespace Dratavo.Identity.Resources.Model.ApplicationRolesApiResponse
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public class ApplicationRolesApiResponse
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ApplicationRolesApiResponse()
        {
            // Roles.Roles names the Roles class in the Roles namespace, not this property.
            Roles = new List<Roles.Roles>();
        }
        /// <summary>
        /// All roles.
        /// </summary>
        [JsonProperty]
        public List<Roles.Roles> Roles { get; private set; }
    }
}

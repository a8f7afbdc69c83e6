namespace Dratavo.Identity.Resources.Model.ApplicationRoles
{
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using RoleDetails;

    /// <summary>
    /// Application roles view model.
    /// </summary>
    public class ApplicationRolesV2
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ApplicationRolesV2()
        {
            // Roles starts empty rather than null; the reference id stays null until set through
            // JSON.
            Roles = new List<RoleDetailsV2>();
        }
        /// <summary>
        /// Application reference id.
        /// </summary>
        [JsonProperty]
        public string ApplicationReferenceId { get; private set; }

        /// <summary>
        /// All roles.
        /// </summary>
        [JsonProperty]
        public List<RoleDetailsV2> Roles { get; private set; }
    }
}

namespace Dratavo.Identity.Resources.Model.RoleDetails
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    /// <summary>
    /// Application roles view model.
    /// </summary>
    public class ApplicationRoles
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ApplicationRoles()
        {
            // Roles starts empty rather than null; the application id stays 0 until set through
            // JSON.
            Roles = new List<RoleDetails>();
        }
        /// <summary>
        /// Application id.
        /// </summary>
        [JsonProperty]
        public int ApplicationId { get; private set; }

        /// <summary>
        /// All roles.
        /// </summary>
        [JsonProperty]
        public List<RoleDetails> Roles { get; private set; }
    }
}

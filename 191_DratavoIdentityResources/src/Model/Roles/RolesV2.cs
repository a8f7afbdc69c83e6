using System;
using Newtonsoft.Json;

namespace Dratavo.Identity.Resources.Model.Roles
{
    /// <summary>
    /// Roles
    /// </summary>
    [Serializable]
    public class RolesV2
    {
        /// <summary>
        /// Constructor
        /// </summary>
        [JsonConstructor]
        internal RolesV2()
        {
        }


        /// <summary>
        /// Role Reference Id
        /// </summary>
        [JsonProperty]
        public string RoleReferenceId { get; private set; }

        /// <summary>
        /// Role Name
        /// </summary>
        [JsonProperty]
        public string RoleName { get; private set; }

        /// <summary>
        /// Message
        /// </summary>
        [JsonProperty]
        public string Message { get; private set; }

        /// <summary>
        /// Status is set only through JSON, since the setter is private.
        /// </summary>
        [JsonProperty]
        public string Status { get; private set; }
    }
}

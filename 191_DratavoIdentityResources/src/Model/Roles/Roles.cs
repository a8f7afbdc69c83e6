/*
 * Adds an integer RoleId to RolesV2; the internal constructor blocks new Roles() from other
 * assemblies, while Json.NET can still call it through JsonConstructor.
 */
using System;
using Newtonsoft.Json;

namespace Dratavo.Identity.Resources.Model.Roles
{
    [Serializable]
    public class Roles: RolesV2
    {
        /// <summary>
        /// Constructor
        /// </summary>
        [JsonConstructor]
        internal Roles()
        {
        }

        /// <summary>
        /// Role Id
        /// </summary>
        [JsonProperty]
        public int RoleId { get; private set; }
    }
}

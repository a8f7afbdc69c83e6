using Newtonsoft.Json;

namespace Dratavo.Identity.Resources.Model.RoleDetails
{
    /// <summary>
    /// Role details
    /// </summary>
    public class RoleDetailsV2
    {
        /// <summary>
        /// Role reference id.
        /// </summary>
        public string RoleReferenceId { get; set; }

        /// <summary>
        /// Role name.
        /// </summary>
        public string RoleName { get; set; }
    }
}

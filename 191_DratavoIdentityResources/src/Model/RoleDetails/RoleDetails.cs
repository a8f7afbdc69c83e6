using Newtonsoft.Json;

namespace Dratavo.Identity.Resources.Model.RoleDetails
{
    /// <summary>
    /// Role details
    /// </summary>
    public class RoleDetails: RoleDetailsV2
    {
        /// <summary>
        /// Role id.
        /// </summary>
        public int RoleId { get; set; }
    }
}

using Dratavo.Identity.Resources.Model.UserDetails;

namespace Dratavo.Identity.Resources.Model.UserApiResponse
{
    /// <summary>
    /// User api response.
    /// </summary>
    public class UserApiResponseV2
    {
        /// <summary>
        /// User details.
        /// </summary>
        public UserDetailsV2 UserDetails { get; set; }
    }
}

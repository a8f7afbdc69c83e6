using Dratavo.Identity.Resources.Model.UserDetails;

namespace Dratavo.Identity.Resources.Model.UserApiResponse
{
    /// <summary>
    /// User api response.
    /// </summary>
    public class UserApiResponse
    {
        /// <summary>
        /// User details.
        /// </summary>
        public UserDetails.UserDetails UserDetails { get; set; }
    }
}

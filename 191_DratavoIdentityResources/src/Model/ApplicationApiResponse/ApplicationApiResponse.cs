using Dratavo.Identity.Resources.Model.ApplicationDetails;

namespace Dratavo.Identity.Resources.Model.ApplicationApiResponse
{
    /// <summary>
    /// Application api response
    /// </summary>
    public class ApplicationApiResponse
    {
        /// <summary>
        /// Application details.
        /// </summary>
        public Identity.Resources.Model.ApplicationDetails.ApplicationDetails ApplicationDetails { get; set; }
    }
}

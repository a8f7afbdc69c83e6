using Dratavo.Identity.Resources.Model.ApplicationDetails;

namespace Dratavo.Identity.Resources.Model.ApplicationApiResponse
{
    /// <summary>
    /// Application api response
    /// </summary>
    public class ApplicationApiResponseV2
    {
        /// <summary>
        /// Application details.
        /// </summary>
        public Identity.Resources.Model.ApplicationDetails.ApplicationDetailsV2 ApplicationDetails { get; set; }
    }
}

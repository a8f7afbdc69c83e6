using System.Diagnostics.CodeAnalysis;

namespace Dratavo.Identity.Resources.Model.ApplicationStatusResponse
{
    /// <summary>
    /// Application status response
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class ApplicationStatusResponse: ApplicationStatusResponseBase
    {
        /// <summary>
        /// Application Id
        /// </summary>
        public int ApplicationId { get; set; }
        /// <summary>
        /// Application update request.
        /// </summary>
        public Identity.Resources.Model.ApplicationUpdateRequest.ApplicationUpdateRequest Request { get; set; }
    }
}

using System.Diagnostics.CodeAnalysis;

namespace Dratavo.Identity.Resources.Model.ApplicationStatusResponse
{
    /// <summary>
    /// Application status response
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class ApplicationStatusResponseV2: ApplicationStatusResponseBase
    {
        /// <summary>
        /// Application Reference Id
        /// </summary>
        public string ApplicationReferenceId { get; set; }
        /// <summary>
        /// Application update request.
        /// </summary>
        public Identity.Resources.Model.ApplicationUpdateRequest.ApplicationUpdateRequestV2 Request { get; set; }
    }
}

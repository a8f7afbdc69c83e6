using System.Diagnostics.CodeAnalysis;

namespace Dratavo.Identity.Resources.Model.DeleteApplicationResponse
{
    /// <summary>
    /// Delete application response
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class DeleteApplicationResponse : DeleteApplicationResponseV2
    {
        /// <summary>
        /// Tenant id
        /// </summary>
        public int TenantId { get; set; }

        /// <summary>
        /// Application Id
        /// </summary>
        public int ApplicationId { get; set; }
    }
}

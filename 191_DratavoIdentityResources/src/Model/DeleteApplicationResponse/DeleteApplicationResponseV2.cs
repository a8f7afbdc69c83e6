using System.Diagnostics.CodeAnalysis;

namespace Dratavo.Identity.Resources.Model.DeleteApplicationResponse
{
    /// <summary>
    /// Delete application response
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class DeleteApplicationResponseV2
    {
        /// <summary>
        /// Tenant reference id
        /// </summary>
        public string TenanatReferenceId { get; set; }

        /// <summary>
        /// Application reference Id
        /// </summary>
        public string ApplicationReferenceId { get; set; }

        /// <summary>
        /// Is deleted
        /// </summary>
        public bool? IsDeleted { get; set; }
    }
}

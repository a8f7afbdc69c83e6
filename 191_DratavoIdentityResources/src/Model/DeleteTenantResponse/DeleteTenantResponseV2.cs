namespace Dratavo.Identity.Resources.Model.DeleteTenantResponse
{
    /// <summary>
    /// Delete tenant response
    /// </summary>
    public class DeleteTenantResponseV2
    {
        /// <summary>
        /// Tenant reference id
        /// </summary>
        public string TenantReferenceId { get; set; }

        /// <summary>
        /// Is deleted
        /// </summary>
        public bool? IsDeleted { get; set; }
    }
}

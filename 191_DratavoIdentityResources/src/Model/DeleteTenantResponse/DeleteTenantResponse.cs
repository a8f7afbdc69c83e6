namespace Dratavo.Identity.Resources.Model.DeleteTenantResponse
{
    /// <summary>
    /// Delete tenant response
    /// </summary>
    public class DeleteTenantResponse : DeleteTenantResponseV2
    {
        /// <summary>
        /// Tenant id
        /// </summary>
        public int TenantId { get; set; }
    }
}

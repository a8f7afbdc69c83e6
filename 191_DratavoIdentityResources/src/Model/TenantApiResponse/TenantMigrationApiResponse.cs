namespace Dratavo.Identity.Resources.Model.TenantApiResponse
{
    /// <summary>
    /// Tenant migration api response object with tenant id and tenant reference id
    /// </summary>
    public class TenantMigrationApiResponse
    {
        /// <summary>
        /// Tenant id.
        /// </summary>
        public int TenantId { get; set; }

        /// <summary>
        /// Tenant reference id.
        /// </summary>
        public string TenantReferenceId { get; set; }
    }
}

namespace Dratavo.Identity.Resources.Model.TenantStatusApiResponse
{
    /// <summary>
    /// Reference-id form of the tenant status, giving the deactivation flag.
    /// </summary>
    public class TenantStatusApiResponseV2
    {
        // Tenant reference id
        public string TenantReferenceId { get; set; }

        //Is Deactivated property
        public bool IsDeactivated { get; set; }
    }
}

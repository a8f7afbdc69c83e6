/*
 * Adds an integer TenantId to the reference id and deactivation flag.
 */
namespace Dratavo.Identity.Resources.Model.TenantStatusApiResponse
{
    public class TenantStatusApiResponse: TenantStatusApiResponseV2
    {
        // tenant id
        public int TenantId { get; set; }
    }
}

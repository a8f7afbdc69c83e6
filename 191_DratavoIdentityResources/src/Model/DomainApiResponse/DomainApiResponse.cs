/*
 * Extends DomainApiResponseV2's reference id and name with an integer DomainId.
 */
namespace Dratavo.Identity.Resources.Model.DomainApiResponse
{
    public class DomainApiResponse: DomainApiResponseV2
    {
        /// <summary>
        /// Domain id
        /// </summary>
        public int DomainId { get; set; }
    }
}

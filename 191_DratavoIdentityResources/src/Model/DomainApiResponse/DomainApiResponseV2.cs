namespace Dratavo.Identity.Resources.Model.DomainApiResponse
{
    /// <summary>
    /// Reference-id form of a domain, giving its reference id and name.
    /// </summary>
    public class DomainApiResponseV2
    {
        /// <summary>
        /// Domain reference id
        /// </summary>
        public string DomainReferenceId { get; set; }

        /// <summary>
        /// Domain name
        /// </summary>
        public string DomainName { get; set; }
    }
}

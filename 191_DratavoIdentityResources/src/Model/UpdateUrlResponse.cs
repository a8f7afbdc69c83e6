namespace Dratavo.Identity.Resources.Model
{
    /// <summary>
    /// Extension stays null until set.
    /// </summary>
    public class UpdateUrlResponse
    {
        /// <summary>
        /// Gets or sets the TenantId.
        /// </summary>
        public int TenantId { get; set; }

        /// <summary>
        /// Gets or sets the extension collection.
        /// </summary>
        public List<ApplicationExtension> Extension { get; set; }
    }
}

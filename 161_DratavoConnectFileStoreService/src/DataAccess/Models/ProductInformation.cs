namespace Dratavo.Connect.FileStoreService.DataAccess.Models
{
    /// <summary>
    /// Product installation record (same table shape as the management server's).
    /// </summary>
    public class ProductInformation
    {
        public int Id { get; set; }
        public string InstallationId { get; set; }
        public string ProductVersion { get; set; }
        public bool EulaAccepted { get; set; }
        public string GitHash { get; set; }
        public string Fqdn { get; set; }
    }
}

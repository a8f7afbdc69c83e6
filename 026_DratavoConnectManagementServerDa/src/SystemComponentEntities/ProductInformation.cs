/*
 * Database row describing the installation: its id, product version, whether the EULA was
 * accepted, the build hash and the host FQDN.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities
{
    public class ProductInformation : IDatabaseEntity
    {
        public int Id { get; set; }

        public string InstallationId { get; set; }
        
        public string ProductVersion { get; set; }
        
        public bool EulaAccepted { get; set; }

        public string GitHash { get; set; }

        public string Fqdn { get; set; }
    }
}

/*
 * Stores one product information record: installation id, product version, an EulaAccepted flag, a
 * git hash and an Fqdn string, under an integer Id.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    public class ProductInformation : IDatabaseEntity
    {

        public int Id
        {
            get; set;
        }

        public string InstallationId
        {
            get; set;
        }

        public string ProductVersion
        {
            get; set;
        }

        public bool EulaAccepted
        {
            get; set;
        }

        public string GitHash
        {
            get; set;
        }

        public string Fqdn
        {
            get; set;
        }

    }

}

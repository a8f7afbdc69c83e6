/*
 * Certificate authority kinds; the default value 0 is Generic_SCEP.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities
{
    public enum CAType
    {
        Generic_SCEP = 0,
        ADCS = 1,
        EJBCA = 2
    }
}

/*
 * Certificate authority kinds: generic SCEP, ADCS and EJBCA, numbered from zero.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities
{
    public enum CAType
    {
        Generic_SCEP,
        ADCS,
        EJBCA
    }
}

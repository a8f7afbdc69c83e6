/*
 * Kind of certification authority; members take implicit values 0 to 6, so reordering changes
 * their numbers.
 */
namespace Dratavo.CertificateManagement.Model
{
    public enum CertificationAuthorityType
    {
        None,
        ADCS,
        Entrust,
        VeriSign,
        GenericScep,
        SymantecPKI,
        EJBCA
    }
}

/*
 * Chooses the enrollment context. The certificate factory picks ContextUser or ContextMachine from
 * its machineContext flag.
 */
namespace Dratavo.Cryptography.CertEnrol
{
    public enum X509CertificateEnrollmentContext
    {
        ContextUser = 0x1,
        ContextMachine = 0x2,
        ContextAdministratorForceMachine = 0x3
    }
}

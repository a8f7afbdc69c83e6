/*
 * Renewal state with explicit values 0 to 5; RenewalAttemptFailedRescheduled (4) and RenewalFailed
 * (5) are separate outcomes.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities
{
    public enum RenewalStatus
    {
        Unknown = 0,
        NotScheduled = 1,
        Scheduled = 2,
        Renewed = 3,
        RenewalAttemptFailedRescheduled = 4,
        RenewalFailed = 5
    }
}

/*
 * Device health and enrollment states numbered from 1; the default value 0 is not a named status.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities
{
    public enum DeviceStatus
    {
        Green = 1,
        Yellow = 2,
        Red = 3,
        OK = 4,
        Pending = 5,
        EnrollmentFailed = 6,
        CertificateExpired = 7,
        Duplicate = 8,
    }
}

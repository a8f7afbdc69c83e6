/*
 * When an enrollment rule fires: when a device is found or when it is enrolled.
 */
namespace Dratavo.IoT.ManagementServer.WebEntities.RuleEntities
{
    public enum EnrollmentRuleTriggerType
    {
        OnDeviceFound,

        OnDeviceEnrolled
    }
}

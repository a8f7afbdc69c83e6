namespace Dratavo.Identity.Resources.Enums
{
    /// <summary>
    /// Enum for Device Compliance Status.
    /// </summary>
    public enum DeviceComplianceStatusEnum
    {
        /// <summary>
        /// The device token deleted
        /// </summary>
        DELETE = 0,

        /// <summary>
        /// The device is compliant
        /// </summary>
        COMPLIANT = 1,

        /// <summary>
        /// The device is non compliant
        /// </summary>
        NONCOMPLIANT = 2
    }
}

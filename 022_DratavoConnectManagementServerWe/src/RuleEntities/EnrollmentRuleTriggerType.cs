namespace Dratavo.Connect.ManagementServer.WebEntities.RuleEntities
{
    /// <summary>
    /// Represents the trigger type enum of an enrollment rule definition.
    /// </summary>
    public enum EnrollmentRuleTriggerType
    {
        /// <summary>
        /// On device found.
        /// </summary>
        OnDeviceFound = 0,

        /// <summary>
        /// On device enrolled.
        /// </summary>
        OnDeviceEnrolled = 1,
        Startup = 2,
    }
}

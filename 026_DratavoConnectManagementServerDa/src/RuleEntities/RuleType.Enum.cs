namespace Dratavo.Connect.ManagementServer.DataStructures.RuleEntities
{
    /// <summary>
    /// The value 1 is skipped; members after Action continue from 3.
    /// </summary>
    public enum RuleType
    {
        Custom = 0,

        // Value 1: action rules saved while their actions were still being set up (read by migration IOT-19071).
        ActionInProgress = 1,

        Action = 2,

        DataCollection,

        Enrollment,

        IndividualAutomation,

        Configuration,

        Compliance,

        UnmanageDevice,
        ApplyNotification = 9,
        CreateDeviceJsonSchemaDefinition = 10,
        EnrolledDevice = 11,
        ExternalSending = 12,
        InMemoryRule = 13,
        InternalSending = 14,
    }
}

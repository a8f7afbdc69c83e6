namespace Dratavo.Connect.ManagementServer.DataStructures.RuleEntities
{
    /// <summary>
    /// The value 1 is skipped; members after Action continue from 3.
    /// </summary>
    public enum RuleType
    {
        Custom = 0,

        Action = 2,

        DataCollection,

        Enrollment,

        IndividualAutomation,

        Configuration,

        Compliance,

        UnmanageDevice
    }
}

/*
 * Rule kinds with explicit values; 1 is unused, so Action starts at 2 after Custom at 0.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.RuleEntities
{
    public enum RuleType
    {
        Custom = 0,
        Action = 2,
        DataCollection = 3,
        Enrollment = 4,
        IndividualAutomation = 5,
        Configuration = 6,
        Compliance = 7
    }
}

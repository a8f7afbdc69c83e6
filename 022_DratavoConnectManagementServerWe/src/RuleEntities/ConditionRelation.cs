/*
 * Logical link between conditions; AND is zero, OR is one.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities.RuleEntities
{
    public enum ConditionRelation
    {
        AND = 0,
        OR = 1,
    }
}

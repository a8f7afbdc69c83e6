/*
 * Joins rule conditions with logical AND or OR.
 */
namespace Dratavo.IoT.ManagementServer.WebEntities.RuleEntities
{
    public enum ConditionRelation
    {
        AND,

        OR
    }
}

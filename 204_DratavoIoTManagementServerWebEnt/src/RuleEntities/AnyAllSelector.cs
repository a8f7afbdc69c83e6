/*
 * Chooses whether a rule needs any or all of its items.
 */
namespace Dratavo.IoT.ManagementServer.WebEntities.RuleEntities
{
    public enum AnyAllSelector
    {
        ANY,

        ALL
    }
}

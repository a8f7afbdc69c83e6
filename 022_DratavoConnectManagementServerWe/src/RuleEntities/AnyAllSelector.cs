/*
 * Choice between any and all, with ANY as zero.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities.RuleEntities
{
    public enum AnyAllSelector
    {
        ANY = 0,
        ALL = 1
    }
}

/*
 * Page filter comparisons stored as short; Equal is zero and later members count upward.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public enum PageFilterOperation : short
    {
        Equal,
        GreaterThan,
        GreaterThanOrEqual,
        LessThan,
        LessThanOrEqual,
        NotEqual,
        Contains
    }
}

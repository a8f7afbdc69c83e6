/*
 * Page filter comparisons, stored as short; Equal is 0 and is the default.
 */
namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public enum PageFilterOperation : short
    {
        Equal,

        GreaterThan,

        GreaterThanOrEqual,

        LessThan,

        LessThanOrEqual,

        NotEqual
    }
}

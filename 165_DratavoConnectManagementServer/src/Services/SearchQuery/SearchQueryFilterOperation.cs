/*
 * Lists the comparison and text-match operators a search filter can apply, and each text test has
 * a negated counterpart.
 */
namespace Dratavo.Connect.ManagementServer.Services.SearchQuery
{
    public enum SearchQueryFilterOperation
    {
        Less,
        Greater,
        LessOrEqual,
        GreaterOrEqual,
        Equal,
        NotEqual,
        Contains,
        NotContains,
        StartsWith,
        NotStartsWith,
        EndsWith,
        NotEndsWith
    }
}

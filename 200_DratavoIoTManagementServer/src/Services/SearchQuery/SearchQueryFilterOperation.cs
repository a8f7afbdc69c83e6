/*
 * Comparison operators for search query filters; each equality and string match operator has a
 * negated counterpart.
 */
namespace Dratavo.IoT.ManagementServer.Services.SearchQuery;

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

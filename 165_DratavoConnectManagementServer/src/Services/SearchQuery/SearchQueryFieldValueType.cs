/*
 * Lists the kinds of value that a search query field can carry.
 */
namespace Dratavo.Connect.ManagementServer.Services.SearchQuery
{
    public enum SearchQueryFieldValueType
    {
        String,
        Number,
        Date,
        DateTime,
        Common,
        List
    }
}

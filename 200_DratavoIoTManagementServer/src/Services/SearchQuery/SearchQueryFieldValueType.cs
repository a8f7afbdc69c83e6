/*
 * Kinds of value a search query field can hold.
 */
namespace Dratavo.IoT.ManagementServer.Services.SearchQuery;

public enum SearchQueryFieldValueType
{
    String,
    Number,
    Date,
    DateTime,
    Common,
    List
}

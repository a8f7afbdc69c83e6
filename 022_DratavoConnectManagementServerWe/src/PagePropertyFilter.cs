/*
 * Immutable value record pairing a property path with a filter value, compared by Equal by
 * default.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public record struct PagePropertyFilter(string[] Path, object Value, PageFilterOperation operation = PageFilterOperation.Equal);
}

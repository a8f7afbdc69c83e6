/*
 * One page filter: a property path compared by Operation against Value, held as text.
 */
namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public interface IPagePropertyFilterModel
    {
        string Path { get; }

        string Value { get; }

        PageFilterOperation Operation { get; }
    }
}

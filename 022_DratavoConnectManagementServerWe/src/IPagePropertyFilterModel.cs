/*
 * Read-only page filter: a property path, single or multiple values, and an operation.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public interface IPagePropertyFilterModel
    {
        string Path { get; }
        string Value { get; }
        string[] Values { get; }
        PageFilterOperation Operation { get; }
    }
}
